/*
 * Runs SQL text or stored procedures through a database handler and returns the results as
 * DataSets, with a helper that pulls out the first table. Each query method gets a handler, builds
 * a command, sets its timeout to 0, adds any parameters as inputs, and fills a new DataSet through
 * an adapter. The adapter and handler are disposed when their using blocks end.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SdlUtils.Structs;
using GarletorUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace TorteBex
{
    public class HelperClass
    {
        /// <summary>
        /// Returns the first table, or a new empty table when the DataSet is null or has none, so
        /// callers never receive null.
        /// </summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null)
                return new DataTable();
            if (pDataSet.Tables.Count <= 0)
                return new DataTable();
            else
                return pDataSet.Tables[0];
        }
        public static DataSet GetDataSet2(string pSQLstr, List<DBParam> pParameters)
        {
            DataSet dsDataSet = new DataSet();
            try
            {
                using (IDatabase loDataBase = DatabaseHandler.GetDatabaseHandler(""))
                {
                    loDataBase.CreateCommand(pSQLstr, null);
                    loDataBase.SetCommandTimeout(0);

                    // A null list throws here and the catch below rewraps it; an empty list adds
                    // nothing.
                    foreach (DBParam loParameter in pParameters)
                    {
                        // Every parameter goes in as Input, so no output values are read back.
                        loDataBase.AddParameter(loParameter.Name, loParameter.DBType, loParameter.Value, ParameterDirection.Input);
                    }

                    using (DbDataAdapter loAdapter = loDataBase.CreateAdapter())
                    {
                        // Fill makes one table per result set, and GetDataSetTable returns only
                        // the first of them.
                        loAdapter.Fill(dsDataSet);
                    }
                }

            }
            catch (Exception ThrownException)
            {
                // The new exception keeps the message, and its inner exception keeps the original
                // type and stack trace.
                throw new Exception(ThrownException.Message, ThrownException);
            }
            return dsDataSet;
        }
        public static DataSet GetDataSet1(string pSQLstr, string pSharedDBName)
        {
            try
            {
                DataSet dsDataSet = new DataSet();
                // No parameters are bound here, so pSQLstr must be complete SQL text.
                using (IDatabase loDataBase = DatabaseHandler.GetDatabaseHandler(pSharedDBName))
                {
                    loDataBase.CreateCommand(pSQLstr, null);
                    loDataBase.SetCommandTimeout(0);
                    using (DbDataAdapter loAdapter = loDataBase.CreateAdapter())
                    {
                        loAdapter.Fill(dsDataSet);
                    }
                }
                return dsDataSet;
            }
            catch (Exception ThrownException)
            {
                throw new Exception(ThrownException.Message, ThrownException);
            }
        }
        public static DataSet GetDataSetStoredProcedure2(string pName, List<DBParam> pParameters)
        {
            try
            {
                DataSet dsDataSet;
                using (IDatabase loDataBase = DatabaseHandler.GetDatabaseHandler(""))
                {
                    loDataBase.CreateCommand(pName, null);
                    loDataBase.SetCommandTimeout(0);
                    // This makes pName run as a procedure name rather than as SQL text.
                    loDataBase.SetCommandType(CommandType.StoredProcedure);
                    foreach (DBParam loParameter in pParameters)
                    {
                        loDataBase.AddParameter(loParameter.Name, loParameter.DBType, loParameter.Value, ParameterDirection.Input);
                    }
                    using (DbDataAdapter loAdapter = loDataBase.CreateAdapter())
                    {
                        dsDataSet = new DataSet();
                        loAdapter.Fill(dsDataSet);
                    }
                }
                return dsDataSet;
            }
            catch (ApplicationException ThrownException)
            {
                // Only ApplicationException is rewrapped; any other exception propagates
                // unchanged.
                throw new Exception(ThrownException.Message, ThrownException);
            }
        }
    }
}
