using System;
using System.Configuration;
using System.Data.Common;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteBex.Tests
{
    /// <summary>
    /// The tests' database: a fresh file made from schema.sql through the SQL Server stand-in that
    /// App.config names, with venue 1, "Hotel Torte", in it.
    /// </summary>
    public static class TestDatabase
    {
        public static void Create()
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings["Main"];
            File.Delete(lSettings.ConnectionString.Substring("Data Source=".Length));
            foreach (string lStatement in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")).Split(';'))
                if (lStatement.Trim().Length > 0)
                    Execute(lStatement);
            Execute("INSERT INTO GarletorVenues (VenueID, Name, CurrencySymbol, ExportPath) VALUES (1, 'Hotel Torte', 'R', @p0)",
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "export"));
        }

        /// <summary>Runs one statement; @p0, @p1, ... take the values in order.</summary>
        public static void Execute(string pSql, params object[] pValues)
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings["Main"];
            DbProviderFactory lFactory = DbProviderFactories.GetFactory(lSettings.ProviderName);
            using (DbConnection lConnection = lFactory.CreateConnection())
            {
                lConnection.ConnectionString = lSettings.ConnectionString;
                lConnection.Open();
                using (DbCommand lCommand = lConnection.CreateCommand())
                {
                    lCommand.CommandText = pSql;
                    for (int i = 0; i < pValues.Length; i++)
                    {
                        DbParameter lParameter = lCommand.CreateParameter();
                        lParameter.ParameterName = "@p" + i;
                        lParameter.Value = pValues[i] ?? DBNull.Value;
                        lCommand.Parameters.Add(lParameter);
                    }
                    lCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
