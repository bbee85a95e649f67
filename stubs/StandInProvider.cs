// STAND-IN for the SQL Server ADO.NET provider: the factory, connection, command and data adapter
// that DbProviderFactories hands out when App.config registers "SqlServerStandIn". Commands go to
// StandInServer, which runs no SQL.
using System;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    public class StandInConnection : DbConnection
    {
        private ConnectionState mState = ConnectionState.Closed;

        public override string ConnectionString { get; set; }
        /// <summary>
        /// Always empty in this stub, whereas SqlConnection gives the database named in the
        /// connection string.
        /// </summary>
        public override string Database { get { return ""; } }
        public override string DataSource { get { return ""; } }
        public override string ServerVersion { get { return ""; } }
        public override ConnectionState State { get { return mState; } }

        /// <summary>
        /// Only the state changes and no server is reached, unlike SqlConnection, which connects
        /// and can fail.
        /// </summary>
        public override void Open() { mState = ConnectionState.Open; }
        public override void Close() { mState = ConnectionState.Closed; }
        /// <summary>
        /// The database name is ignored in this stub, unlike SqlConnection, which switches to that
        /// database.
        /// </summary>
        public override void ChangeDatabase(string pDatabaseName) { }

        protected override DbTransaction BeginDbTransaction(IsolationLevel pIsolationLevel)
        {
            throw new NotSupportedException("The stand-in has no transactions.");
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }
    }

    public class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection mParameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return mParameters; } }

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior pBehavior)
        {
            return StandInServer.Execute(this);
        }

        public override int ExecuteNonQuery()
        {
            using (DbDataReader reader = StandInServer.Execute(this))
            {
                return reader.RecordsAffected;
            }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = StandInServer.Execute(this))
            {
                return reader.Read() ? reader[0] : null;
            }
        }
    }

    public class StandInDataAdapter : DbDataAdapter
    {
    }
}
