using System.Collections.Generic;
using System.Data;
using DatabaseHandlers.DatabaseInterface;
using GarletorUtils.Structs;

namespace DatabaseHandlers
{
    /// <summary>
    /// Runs SQL against the hotel database.
    /// </summary>
    public static class DatabaseHandler
    {
        /// <summary>
        /// The T-SQL bit literal of the value.
        /// </summary>
        public static string SQLBoolean(bool pValue)
        {
            return pValue ? "1" : "0";
        }

        /// <summary>
        /// Runs the SQL with its parameters and returns one table per result set.
        /// </summary>
        public static DataSet doQuery(string pSql, string pArg2, List<DBParam> pParams)
        {
            return query(pSql, CommandType.Text, pParams);
        }

        /// <summary>
        /// A new handle with its own connection, for each caller.
        /// </summary>
        public static IDatabase GetDatabaseHandler()
        {
            return new Database();
        }

        internal static DataSet query(string pSql, CommandType pCommandType, List<DBParam> pParams)
        {
            using (Database database = new Database())
            {
                database.CreateCommand(pSql);
                database.Command.CommandType = pCommandType;
                foreach (DBParam param in pParams)
                {
                    database.AddParameter(param.Name, param.DBType, param.Value);
                }
                return database.ExecuteDataSet();
            }
        }
    }
}
