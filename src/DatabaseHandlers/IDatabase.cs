using System;
using System.Data;
using System.Data.Common;

namespace DatabaseHandlers.DatabaseInterface
{
    /// <summary>
    /// An open database connection with one command at a time: CreateCommand, then its parameters,
    /// then ExecuteReader or CreateAdapter. The SQLGet* readers give a default for DBNull.
    /// </summary>
    public interface IDatabase : IDisposable
    {
        void CreateCommand(string pSQL, DbTransaction pTransaction = null);
        void SetCommandTimeout(int pSeconds);
        void SetCommandType(CommandType pType);
        void AddParameter(string pName, DbType pType, object pValue, ParameterDirection pDirection = ParameterDirection.Input);
        DbDataReader ExecuteReader();
        DbDataAdapter CreateAdapter();
        int SQLGetId(DbDataReader pReader, int pOrdinal);
        string SQLGetString(DbDataReader pReader, int pOrdinal);
        DateTime SQLGetDateTime(DbDataReader pReader, int pOrdinal);
    }
}
