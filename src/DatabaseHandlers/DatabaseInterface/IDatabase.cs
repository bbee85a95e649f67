using System;
using System.Data;
using System.Data.Common;

namespace DatabaseHandlers.DatabaseInterface
{
    /// <summary>
    /// One open connection to the hotel database and the command being built on it.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSql);
        void AddParameter(string pName, DbType pType, object pValue);
        DbDataReader ExecuteReader();

        /// <summary>
        /// The column as an id; -1 for NULL.
        /// </summary>
        int SQLGetId(DbDataReader pReader, int pIndex);
        string SQLGetString(DbDataReader pReader, int pIndex);
        DateTime SQLGetDateTime(DbDataReader pReader, int pIndex);
        decimal SQLGetDecimal(DbDataReader pReader, int pIndex);
    }
}
