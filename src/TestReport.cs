/*
 * Builds a sample birthdays and anniversaries report from contact records in the database.
 * GetTestReport creates the report, builds one table section per query through a shared
 * ReportBuilder, and fills each section with rows from the two private loaders, which query the
 * contacts table over the same window. The birthday loader logs a failure and returns whatever
 * rows it has, while the anniversary loader rethrows, so only the anniversary loader can stop the
 * report from being built.
 */
using SdlUtils;
using GarletorUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace TorteBex
{
    public class TestReport
    {
        /// <summary>
        /// Set once in the constructor and used for every section, column, row and cell this class
        /// makes.
        /// </summary>
        private ReportBuilder mBuilder;
        public TestReport()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Returns a test Birthdays & Anniversaries Report
        /// </summary>
        /// <param name="pStartDate">Stored as the report start date</param>
        /// <param name="pEndate">Stored as the report end date</param>
        /// <returns></returns>
        public Report GetTestReport(DateTime pStartDate, DateTime pEndate)
        {
            // The query window is fixed relative to now, from one day after twelve months ago to
            // one day before a month ahead. The pStartDate and pEndate arguments play no part in
            // choosing rows; they are only stored on the report.
            DateTime tStart = DateTime.Now.AddMonths(-12).AddDays(1);
            DateTime tFinish = DateTime.Now.AddMonths(1).AddDays(-1);

            // No sub-headers are given, and the first description line repeats the query window in
            // dd/MM/yyyy form.
            Report tReport = new Report("Birthdays & Anniversaries Report",
              new List<string>(),
              new List<string>
              {
              "Birthdays & Anniversaries Report from " + tStart.ToString("dd/MM/yyyy") +" to " + tFinish.ToString("dd/MM/yyyy"),
              "This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period.",
              "Only those Birthdays & Anniversaries that have been entered into the system will appear on the list.",
              "The option is given for the report to only show Birthdays, only show Anniversaries or to show both."
              },
              pStartDate,
              pEndate);

            //========================================
            // Add the birthdays table
            //========================================
            Report.Section tBirthdaysTable = mBuilder.NewSection();
            tBirthdaysTable.Columns.Add(mBuilder.NewColumn("First Name"));
            tBirthdaysTable.Columns.Add(mBuilder.NewColumn("Birth Date"));
            // Only the number column is right-aligned; the other headings keep NewColumn's bold,
            // left-aligned defaults.
            tBirthdaysTable.Columns.Add(mBuilder.NewColumn("Age", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.right));
            tBirthdaysTable.Columns.Add(mBuilder.NewColumn("Email Address"));

            // The column order above must match the order in which the loader adds cells to each
            // row: name, date, number, email.
            tBirthdaysTable.Rows.AddRange(loadBirthdays(tStart, tFinish));
            // The same query runs a second time and its rows are nested under the first row. Row
            // is a struct, so the indexer returns a copy, but SubRows is a list reference shared
            // by that copy and the stored row, so the additions reach the row held in the section.
            if (tBirthdaysTable.Rows != null && tBirthdaysTable.Rows.Count > 0) tBirthdaysTable.Rows[0].SubRows.AddRange(loadBirthdays(tStart, tFinish));

            tReport.AddSection(tBirthdaysTable);

            //========================================
            // Add the anniversaries table and page
            //========================================
            Report.Section tAnniversariesTable = mBuilder.NewSection();
            tAnniversariesTable.Columns.Add(mBuilder.NewColumn("First Name"));
            tAnniversariesTable.Columns.Add(mBuilder.NewColumn("Anniversary Date"));
            tAnniversariesTable.Columns.Add(mBuilder.NewColumn("Years", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.right));
            tAnniversariesTable.Columns.Add(mBuilder.NewColumn("Email Address"));

            tAnniversariesTable.Rows.AddRange(loadAnniversaries(tStart, tFinish));
            if (tAnniversariesTable.Rows != null && tAnniversariesTable.Rows.Count > 0) tAnniversariesTable.Rows[0].SubRows.AddRange(loadAnniversaries(tStart, tFinish));

            tReport.AddSection(tAnniversariesTable);
            // The same section goes both into the report body and onto its own page. Because
            // Section holds list references, both places point to the same column and row lists.
            tReport.AddPage("Anniversaries", tAnniversariesTable);

            return tReport;
        }

        #region [Private Helper Methods]
        /// <summary>
        /// Load contacts whose birthday falls in the selected time period
        /// </summary>
        /// <param name="pStartdate">The earliest date of the period</param>
        /// <param name="pEndDate">The latest date of the period</param>
        /// <returns></returns>
        private List<Report.Row> loadBirthdays(DateTime pStartdate, DateTime pEndDate)
        {
            // Filled as rows are read, so if an exception is caught part-way, the rows already
            // read are still returned.
            List<Report.Row> tRet = new List<Report.Row>();
            // The birthday is moved into the year of @Start and into the year after it and kept if
            // either copy lands in the window, so the year of birth is ignored and a window that
            // wraps past the year end is matched as well.
            string tSQL = "SELECT Firstname,Lastname,Birthdate,EmailAddress,ContactID" +
                " FROM " + GarletorCache.GetSharedTableName("SdContacts") +
                    " WHERE Birthdate IS NOT NULL" +
                    " AND (DATEADD(year, DATEDIFF(year, Birthdate, @Start), Birthdate) between @Start and @End" +
                    " OR DATEADD(year, DATEDIFF(year, Birthdate, @Start) + 1, Birthdate) between @Start and @End)";
            try
            {
                // Create sql parameters
                List<GarletorUtils.Structs.DBParam> tSQLParams = new List<GarletorUtils.Structs.DBParam>
                {
                  new GarletorUtils.Structs.DBParam { Name = "@Start", DBType = DbType.DateTime, Value = pStartdate.Date },
                  new GarletorUtils.Structs.DBParam { Name = "@End", DBType = DbType.DateTime, Value = pEndDate.Date }
                };

                // Create sql command
                using (DatabaseHandlers.DatabaseInterface.IDatabase tDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    // Parameters are added after the command is created and before it runs, with
                    // both dates passed with the time of day dropped.
                    tDB.CreateCommand(tSQL);
                    foreach (var p in tSQLParams) { tDB.AddParameter(p.Name, p.DBType, p.Value); }

                    // Run sql command
                    using (DbDataReader tReader = tDB.ExecuteReader())
                    {
                        // Reader columns by position: 0 first name, 1 last name, 2 birth date, 3
                        // email, 4 contact id. The id becomes the row tag with the Contact type,
                        // which NewRow keeps only when the id is positive.
                        while (tReader.Read())
                        {
                            // Create new Report.Row & Cells
                            var tRow = mBuilder.NewRow(tDB.SQLGetId(tReader, 4), Report.EntityTypeEnum.Contact);
                            tRow.Cells.Add(mBuilder.NewCell(tDB.SQLGetString(tReader, 0) + " " + tDB.SQLGetString(tReader, 1)));
                            // The birth date is shown with DateTime's default ToString, which
                            // includes the time of day, unlike the short date used in the
                            // anniversary table.
                            tRow.Cells.Add(mBuilder.NewCell(tDB.SQLGetDateTime(tReader, 2).ToString()));
                            // Age is the difference in calendar years, so someone born thirty
                            // years before the current year shows 30 even if the birthday has not
                            // yet come.
                            tRow.Cells.Add(mBuilder.NewCell((DateTime.Now.Year - tDB.SQLGetDateTime(tReader, 2).Year).ToString(), -1, Report.EntityTypeEnum.None,false,false,"","",0,ReportBuilder.HorizontalAlignment.right));
                            tRow.Cells.Add(mBuilder.NewCell(tDB.SQLGetString(tReader, 3)));
                            // Add row to return table
                            tRet.Add(tRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so the report is still built, with a
                // shorter or empty birthday table.
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Software);
            }

            return tRet;
        }

        /// <summary>
        /// Load contacts whose anniversary falls in the selected time period
        /// </summary>
        /// <param name="pStartdate">The earliest date of the period</param>
        /// <param name="pEndDate">The latest date of the period</param>
        /// <returns></returns>
        private List<Report.Row> loadAnniversaries(DateTime pStartdate, DateTime pEndDate)
        {
            List<Report.Row> tRet = new List<Report.Row>();
            try
            {
                // Besides the four displayed fields, the query returns a red flag, the latest
                // reservation arrival date and a count of active reservations, with the contact id
                // at position 7. Only positions 0 to 3 and 7 are read below. Rows whose
                // anniversary falls in the year of @Start sort before those matched in the
                // following year, and each group sorts by month and day.
                string tSQL = "SELECT Firstname,Lastname,AnniversaryDate,EmailAddress," +
                    GarletorCache.GetSharedTableName("SdContacts") + ".RedFlag," +
                    "(SELECT TOP 1 DateArrival FROM SdReservations WHERE SdReservations.ContactID=" +
                    GarletorCache.GetSharedTableName("SdContacts") + ".ContactID ORDER BY DateArrival Desc)," +
                    "(SELECT COUNT(*) FROM SdReservations WHERE SdReservations.ContactID=" +
                    GarletorCache.GetSharedTableName("SdContacts") + ".ContactID AND SdReservations.IsActive= " +
                    DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")," +
                    "ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") +
                    " WHERE AnniversaryDate IS NOT NULL" +
                  " AND DATEADD(year, DATEDIFF(year,  AnniversaryDate, @Start), AnniversaryDate) BETWEEN @Start AND @End" +
                  " OR DATEADD(year, DATEDIFF(year,  AnniversaryDate, @Start) + 1, AnniversaryDate) BETWEEN @Start AND @End" +
                  " ORDER BY CASE WHEN DATEADD(YEAR, DATEDIFF(YEAR,  AnniversaryDate, @Start), AnniversaryDate) BETWEEN @Start AND @End THEN 1 ELSE 2 END," +
                  " DATEPART(month, AnniversaryDate), DATEPART(day, AnniversaryDate)";

                // Create sql parameters
                List<GarletorUtils.Structs.DBParam> tSQLParams = new List<GarletorUtils.Structs.DBParam>
                {
                    new GarletorUtils.Structs.DBParam { Name = "@Start", DBType = DbType.DateTime, Value = pStartdate.Date },
                    new GarletorUtils.Structs.DBParam { Name = "@End", DBType = DbType.DateTime, Value = pEndDate.Date }
                };

                // Create sql command
                using (DatabaseHandlers.DatabaseInterface.IDatabase tDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    tDB.CreateCommand(tSQL);
                    foreach (var p in tSQLParams) { tDB.AddParameter(p.Name, p.DBType, p.Value); }

                    // Run sql command
                    using (DbDataReader tReader = tDB.ExecuteReader())
                    {
                        while (tReader.Read())
                        {
                            // Create new Report.Row & Cells
                            string vFullName = tDB.SQLGetString(tReader, 0) + " " + tDB.SQLGetString(tReader, 1);
                            DateTime vAnni = tDB.SQLGetDateTime(tReader, 2);
                            // Years is the current year minus the anniversary year, without
                            // checking whether this year's anniversary has passed yet.
                            int vYears = DateTime.Now.Year - vAnni.Year;

                            // The contact id is read from position 7 here, not 4, because of the
                            // extra selected columns.
                            var tRow = mBuilder.NewRow(tDB.SQLGetId(tReader, 7), Report.EntityTypeEnum.Contact);
                            tRow.Cells.Add(mBuilder.NewCell(vFullName));
                            tRow.Cells.Add(mBuilder.NewCell(vAnni.ToShortDateString()));
                            tRow.Cells.Add(mBuilder.NewCell(vYears.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                            tRow.Cells.Add(mBuilder.NewCell(tDB.SQLGetString(tReader, 3)));
                            // Add row to return table
                            tRet.Add(tRow);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike loadBirthdays, errors are wrapped and rethrown, so a failure here ends
                // GetTestReport without a report.
                throw new Exception("Could not load the Anniversaries", ex);
            }
            return tRet;
        }
        #endregion
    }
}
