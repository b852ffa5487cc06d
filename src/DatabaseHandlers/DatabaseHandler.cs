/*
 * Opens database connections configured in the program's .config and wraps each open connection in
 * a Database object that builds and runs one command at a time. GetDatabaseHandler returns a
 * connection that is already open; the caller owns it and disposes it. On a Database,
 * CreateCommand must come first. Timeout, type and parameters then apply to that command until the
 * next CreateCommand replaces it.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;

namespace DatabaseHandlers
{
    /// <summary>
    /// Opens the databases named in the program's .config: the empty name is the main database
    /// (connection string "Main"), any other name a connection string of that name. The provider is
    /// the connection string's providerName, looked up through DbProviderFactories.
    /// </summary>
    public static class DatabaseHandler
    {
        public const string MainDatabase = "Main";

        public static IDatabase GetDatabaseHandler(string pDatabaseName = "")
        {
            // A null or empty name picks the Main connection string.
            string lName = string.IsNullOrEmpty(pDatabaseName) ? MainDatabase : pDatabaseName;
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings[lName];
            if (lSettings == null)
                throw new ConfigurationErrorsException("No connection string named '" + lName + "' in the program's .config");
            // GetFactory throws when no provider is registered under the providerName.
            DbProviderFactory lFactory = DbProviderFactories.GetFactory(lSettings.ProviderName);
            DbConnection lConnection = lFactory.CreateConnection();
            lConnection.ConnectionString = lSettings.ConnectionString;
            // The connection is opened here, so configuration and login errors surface at this
            // call rather than at the first query.
            lConnection.Open();
            return new Database(lFactory, lConnection);
        }

        /// <summary>The SQL literal of a bit value.</summary>
        public static string SQLBoolean(bool pValue)
        {
            // Gives 1 or 0 for joining into SQL text, as in "WHERE IsActive=" + SQLBoolean(true).
            return pValue ? "1" : "0";
        }
    }

    /// <summary>One open connection and the command being built on it.</summary>
    internal sealed class Database : IDatabase
    {
        private readonly DbProviderFactory mFactory;
        private readonly DbConnection mConnection;
        private DbCommand mCommand;

        public Database(DbProviderFactory pFactory, DbConnection pConnection)
        {
            mFactory = pFactory;
            mConnection = pConnection;
        }

        public void CreateCommand(string pSQL, DbTransaction pTransaction = null)
        {
            // The previous command is disposed, so an adapter returned by an earlier CreateAdapter
            // now holds a disposed command.
            mCommand?.Dispose();
            mCommand = mConnection.CreateCommand();
            mCommand.CommandText = pSQL;
            // A null transaction runs the command outside any transaction.
            mCommand.Transaction = pTransaction;
        }

        /// <summary>
        /// Calling this, SetCommandType or AddParameter before CreateCommand throws
        /// NullReferenceException, because mCommand is still null.
        /// </summary>
        public void SetCommandTimeout(int pSeconds) { mCommand.CommandTimeout = pSeconds; }
        public void SetCommandType(CommandType pType) { mCommand.CommandType = pType; }

        public void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input)
        {
            DbParameter lParameter = mCommand.CreateParameter();
            lParameter.ParameterName = pName;
            lParameter.DbType = pType;
            // A null value is sent as DBNull, so the parameter is passed as SQL NULL.
            lParameter.Value = pValue ?? DBNull.Value;
            lParameter.Direction = pDirection;
            mCommand.Parameters.Add(lParameter);
        }

        public DbDataReader ExecuteReader() { return mCommand.ExecuteReader(); }

        public DbDataAdapter CreateAdapter()
        {
            DbDataAdapter lAdapter = mFactory.CreateDataAdapter();
            // The adapter uses the current command as it stands, parameters included; filling it
            // later runs that command.
            lAdapter.SelectCommand = mCommand;
            return lAdapter;
        }

        /// <summary>
        /// These read the column by ordinal and leave the conversion to the SBase helpers.
        /// </summary>
        public int SQLGetId(DbDataReader pReader, int pOrdinal) { return SBase.Utils.SQLObjectGetId(pReader.GetValue(pOrdinal)); }
        public string SQLGetString(DbDataReader pReader, int pOrdinal) { return SBase.Utils.SQLObjectGetString(pReader.GetValue(pOrdinal)); }
        public DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal) { return SBase.Utils.SQLObjectGetDateTime(pReader.GetValue(pOrdinal)); }

        public void Dispose()
        {
            // The command is disposed first, then the connection it belongs to.
            mCommand?.Dispose();
            mConnection.Dispose();
        }
    }
}
