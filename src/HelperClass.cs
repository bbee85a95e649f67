using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using GarletorUtils.Structs;

namespace TorteBex
{
    /// <summary>
    /// The reports' queries against the hotel database.
    /// </summary>
    public static class HelperClass
    {
        public static DataSet GetDataSet(string pSql, string pArg2)
        {
            return DatabaseHandler.doQuery(pSql, pArg2, new List<DBParam>());
        }

        /// <summary>
        /// One table per result set, empty ones too.
        /// </summary>
        public static DataSet GetDataSet(string pSql, List<DBParam> pParams)
        {
            return DatabaseHandler.doQuery(pSql, "", pParams);
        }

        public static DataSet GetDataSetStoredProcedure(string pProcedureName, List<DBParam> pParams)
        {
            return DatabaseHandler.query(pProcedureName, CommandType.StoredProcedure, pParams);
        }

        /// <summary>
        /// The first table of the data set; null when there is none.
        /// </summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            return pDataSet != null && pDataSet.Tables.Count > 0 ? pDataSet.Tables[0] : null;
        }
    }
}
