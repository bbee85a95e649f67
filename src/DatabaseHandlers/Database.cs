/*
 * Wraps one ADO.NET connection chosen through App.config. The constructor opens the connection
 * straight away. Each query then follows the same order: CreateCommand sets the single current
 * command, AddParameter adds to that command, and ExecuteReader or ExecuteDataSet runs it. The
 * SQLGet methods read one column of the current reader row through the Utils converters.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using SBase;

namespace DatabaseHandlers
{
    /// <summary>
    /// A connection to the hotel database, opened through ADO.NET with the provider and connection
    /// string of the "HotelDatabase" entry in the host program's App.config.
    /// </summary>
    public class Database : IDatabase
    {
        private const string CONNECTION_NAME = "HotelDatabase";
        private DbProviderFactory mFactory;
        private DbConnection mConnection;

        public Database()
        {
            // A missing HotelDatabase entry gives null here, so the next line throws.
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[CONNECTION_NAME];
            mFactory = DbProviderFactories.GetFactory(settings.ProviderName);
            mConnection = mFactory.CreateConnection();
            mConnection.ConnectionString = settings.ConnectionString;
            mConnection.Open();
        }

        /// <summary>
        /// Only one command is current; calling CreateCommand again replaces it. AddParameter or
        /// Execute before any CreateCommand throws.
        /// </summary>
        internal DbCommand Command { get; private set; }

        public void CreateCommand(string pSql)
        {
            Command = mConnection.CreateCommand();
            Command.CommandText = pSql;
        }

        public void AddParameter(string pName, DbType pType, object pValue)
        {
            DbParameter parameter = Command.CreateParameter();
            parameter.ParameterName = pName;
            parameter.DbType = pType;
            // Null becomes DBNull so that the provider sends a database NULL.
            parameter.Value = pValue ?? DBNull.Value;
            Command.Parameters.Add(parameter);
        }

        public DbDataReader ExecuteReader()
        {
            return Command.ExecuteReader();
        }

        /// <summary>
        /// Every result set of the command, each as a table.
        /// </summary>
        internal DataSet ExecuteDataSet()
        {
            DataSet dataSet = new DataSet();
            using (DbDataAdapter adapter = mFactory.CreateDataAdapter())
            {
                adapter.SelectCommand = Command;
                // The connection is already open, so Fill leaves it open, and one table is added
                // per result set.
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        public int SQLGetId(DbDataReader pReader, int pIndex)
        {
            return Utils.SQLObjectGetId(pReader[pIndex]);
        }

        public string SQLGetString(DbDataReader pReader, int pIndex)
        {
            return Utils.SQLObjectGetString(pReader[pIndex]);
        }

        public DateTime SQLGetDateTime(DbDataReader pReader, int pIndex)
        {
            return Utils.SQLObjectGetDateTime(pReader[pIndex]);
        }

        public decimal SQLGetDecimal(DbDataReader pReader, int pIndex)
        {
            return Utils.SQLObjectGetDecimal(pReader[pIndex]);
        }

        /// <summary>
        /// Disposes the last command, if there is one, and then the connection.
        /// </summary>
        public void Dispose()
        {
            if (Command != null)
            {
                Command.Dispose();
            }
            mConnection.Dispose();
        }
    }
}
