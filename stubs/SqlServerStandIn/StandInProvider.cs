// A stand-in for SQL Server, which these machines lack. It is an ADO.NET provider (factory,
// connection, command, data adapter) that keeps the data in an SQLite file through Mono.Data.Sqlite
// and runs the T-SQL that the reports send by rewriting it into SQLite's dialect (TSqlBatch.cs).
// The connection string is "Data Source=path-of-the-file".
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    public sealed class StandInDataAdapter : DbDataAdapter { }

    public sealed class StandInConnection : DbConnection
    {
        static StandInConnection() { TSqlFunctions.Register(); }

        internal readonly SqliteConnection Inner = new SqliteConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        /// <summary>
        /// SqlConnection.ChangeDatabase switches the database of an open connection; here it always
        /// throws.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException("ChangeDatabase"); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInCommand : DbCommand
    {
        // Holds the parameters only; the statements run on commands that TSqlBatch makes.
        private readonly SqliteCommand mParameters = new SqliteCommand();

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return mParameters.Parameters; } }

        /// <summary>
        /// Cancel and Prepare do nothing here, whereas SqlCommand.Cancel tries to stop a running
        /// command and SqlCommand.Prepare prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

        private TSqlBatch Run()
        {
            if (CommandType != CommandType.Text)
                throw new NotSupportedException("CommandType " + CommandType);
            StandInConnection lConnection = (StandInConnection)DbConnection;
            TSqlBatch lBatch = new TSqlBatch(lConnection.Inner, mParameters.Parameters);
            lBatch.Run(CommandText);
            return lBatch;
        }

        /// <summary>
        /// behavior is ignored, so CloseConnection leaves the connection open when the reader
        /// closes, unlike SqlCommand. The whole batch also runs before the reader is returned.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new DataTableReader(Run().Results.ToArray());
        }

        public override int ExecuteNonQuery() { return Run().RowsAffected; }

        public override object ExecuteScalar()
        {
            TSqlBatch lBatch = Run();
            if (lBatch.Results.Count == 0 || lBatch.Results[0].Rows.Count == 0) return null;
            return lBatch.Results[0].Rows[0][0];
        }
    }
}
