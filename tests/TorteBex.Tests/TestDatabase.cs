/*
 * Rebuilds the test database from nothing and reads report rows back as plain strings. Create
 * deletes the file named by the "Main" connection string, runs each statement of schema.sql, then
 * seeds one venue and fixed look-up rows, all through Execute. The assembly attribute runs tests
 * one at a time, since they all share this one file and Create wipes it. ReportTexts flattens a
 * report's sections into rows of cell texts that tests can compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Data.Common;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorteBex.Tests
{
    /// <summary>
    /// The tests' database: a fresh file made from schema.sql through the SQL Server stand-in that
    /// App.config names, with venue 1, "Hotel Torte", and the look-ups in it.
    /// </summary>
    public static class TestDatabase
    {
        public static void Create()
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings["Main"];
            // The path is whatever follows "Data Source=", so the connection string must start
            // with exactly that prefix and hold nothing after the path; File.Delete does nothing
            // when the file is absent.
            File.Delete(lSettings.ConnectionString.Substring("Data Source=".Length));
            // Splitting on every ';' means schema.sql must hold no semicolon inside a literal or
            // comment; blank pieces, such as the one after the last ';', are skipped.
            foreach (string lStatement in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")).Split(';'))
                if (lStatement.Trim().Length > 0)
                    Execute(lStatement);
            // The export directory goes in as @p0 rather than spliced into the SQL text, so any
            // quote in the path cannot break the statement.
            Execute("INSERT INTO GarletorVenues (VenueID, Name, CurrencySymbol, ExportPath) VALUES (1, 'Hotel Torte', 'R', @p0)",
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "export"));
            // The look-ups GarletorCache loads once per process, the same in every test.
            Execute("INSERT INTO GarletorProductTypes (ProductTypeID, ProductTypeType, Name, MaxPax) VALUES (1, 1, 'Rooms', 2), (2, 2, 'Conference', 50), (3, 3, 'Restaurant', 0)");
            // Products 4 and 5 are rooms (type 1) with Responsible_UserID 1 and 2, matching the
            // SdUsers rows below, and product 7 points at meal category 1.
            Execute("INSERT INTO GarletorProducts (ProductID, Name, Description, ProductTypeID, Responsible_UserID, DispSequence, MealCategoryID)" +
                    " VALUES (4, '101', 'Sea view', 1, 1, 1, NULL), (5, '102', 'Garden', 1, 2, 2, NULL), (6, 'Hall', 'Main hall', 2, NULL, 3, NULL), (7, 'Breakfast', 'Buffet', 3, NULL, 4, 1)");
            Execute("INSERT INTO SdUsers (UserID, Firstname, Lastname) VALUES (1, 'Jane', 'Doe'), (2, 'Tom', 'Brown')");
            Execute("INSERT INTO GarletorMealCategories (MealCategoryID, Description) VALUES (1, 'Breakfast'), (2, 'Dinner')");
            Execute("INSERT INTO GarletorRateNames (RateNameID, Name) VALUES (1, 'Rack')");
            Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (1, 'Acme Travel', 3), (2, 'Bolt Tours', 4), (3, 'Hotel Group', 2)");
            Execute("INSERT INTO GarletorPaymentTypes (PaymentTypeID, Name, IsDeposit) VALUES (1, 'Cash', 0), (2, 'EFT', 0), (3, 'Deposit', 1)");
            Execute("INSERT INTO GarletorExpenseTypes (ExpenseTypeID, Name) VALUES (2, 'Commission'), (26, 'Gratuity')");
            Execute("INSERT INTO GarletorAppSecurities (AppSecurityID, Name, Description) VALUES (1, 'Reservations', 'Make bookings'), (2, 'Month end', 'Close the month')");
            Execute("INSERT INTO GarletorReservationStatuses (ReservationStatusID, Description) VALUES (1, 'Confirmed'), (2, 'In House')");
        }

        /// <summary>Runs one statement; @p0, @p1, ... take the values in order.</summary>
        public static void Execute(string pSql, params object[] pValues)
        {
            ConnectionStringSettings lSettings = ConfigurationManager.ConnectionStrings["Main"];
            // Each call opens and disposes its own connection, so nothing such as a transaction
            // carries over between statements.
            DbProviderFactory lFactory = DbProviderFactories.GetFactory(lSettings.ProviderName);
            using (DbConnection lConnection = lFactory.CreateConnection())
            {
                lConnection.ConnectionString = lSettings.ConnectionString;
                lConnection.Open();
                using (DbCommand lCommand = lConnection.CreateCommand())
                {
                    lCommand.CommandText = pSql;
                    // Parameters are bound by position: Execute(sql, a, b) binds a to @p0 and b to
                    // @p1.
                    for (int i = 0; i < pValues.Length; i++)
                    {
                        DbParameter lParameter = lCommand.CreateParameter();
                        lParameter.ParameterName = "@p" + i;
                        // A null value becomes DBNull.Value, because ADO.NET sends SQL NULL only
                        // for DBNull.Value.
                        lParameter.Value = pValues[i] ?? DBNull.Value;
                        lCommand.Parameters.Add(lParameter);
                    }
                    lCommand.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>The cells' texts of a report's rows, row by row.</summary>
    public static class ReportTexts
    {
        public static string[][] Texts(Report pReport)
        {
            return Texts(pReport.Sections);
        }

        public static string[][] Texts(IEnumerable<Report.Section> pSections)
        {
            // Rows of all sections are joined in order, so two sections of 2 and 3 rows give 5
            // arrays, each holding that row's cell texts.
            return pSections.SelectMany(s => s.Rows).Select(r => r.Cells.Select(c => c.Text).ToArray()).ToArray();
        }
    }
}
