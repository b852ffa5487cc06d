/*
 * Builds a Report of contacts whose birthday, anniversary or both recur within a date range, with
 * one section for each kind asked for. Each loader runs its own parameterised query against the
 * shared contacts table and reads it with a data reader. Every record becomes a row linked to the
 * contact, with name, stored date, years and email. yearsOnAnniversary gives the count for the
 * occurrence that falls inside the range. Sections are made through the ReportBuilder created in
 * the constructor; with both flags false the report has no sections.
 */
using DatabaseHandlers;
using DatabaseInterface = DatabaseHandlers.DatabaseInterface;
using SBase;
using TorteBex.ReportConverter;
using GarletorUtils;
using GarletorUtils.Structs;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TorteBex.Contact_And_Accounts
{
    public class BirthdayAnniversary
    {

        /// <summary>
        /// Factory for sections, columns, rows and cells; one instance serves every report built by
        /// this object.
        /// </summary>
        private ReportBuilder mBuilder;

        public BirthdayAnniversary()
        {
            mBuilder = new ReportBuilder();
        }

        public Report BirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary)
        {
            List<string> Explanation = new List<string>();
            Explanation.Add("Birthdays & Anniversaries");
            Explanation.Add("This report generates a list of guests Birthdays & Anniversaries that fall between a user specified time period.");
            Explanation.Add("Only those Birthdays & Anniversaries that have been entered into the system will appear on the list.");
            Explanation.Add("The option is given for the report to only show Birthdays, only show Anniversaries or to show both.");

            // Explanation carries the title and the descriptive lines, and the requested range is
            // passed into the report.
            Report lReturn = new Report("Birthdays & Anniversaries", new List<string>(), Explanation, pStartDate, pEndDate);

            // Sections are added in a fixed order, birthdays first. Each has four columns whose
            // widths and alignment match the four cells the loader adds per row.
            if(pBirthday)
            {
                Report.Section lSection = mBuilder.NewSection();
                lSection.Columns.Add(mBuilder.NewColumn("First Name", true, false, "", "", 0, 0, 200, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Birth Date", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Age", true, false, "", "", 0, 0, 75, ReportBuilder.HorizontalAlignment.center));
                lSection.Columns.Add(mBuilder.NewColumn("Email Address", true, false, "", "", 0, 0, 200, ReportBuilder.HorizontalAlignment.left));

                lSection.Rows.AddRange(loadBirthdays(pStartDate, pEndDate));
                lReturn.AddSection(lSection);
            }
            if(pAnniversary)
            {
                Report.Section lSection = mBuilder.NewSection();
                lSection.Columns.Add(mBuilder.NewColumn("First Name", true, false, "", "", 0, 0, 200, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Anniversary Date", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Years", true, false, "", "", 0, 0, 75, ReportBuilder.HorizontalAlignment.center));
                lSection.Columns.Add(mBuilder.NewColumn("Email Address", true, false, "", "", 0, 0, 200, ReportBuilder.HorizontalAlignment.left));

                lSection.Rows.AddRange(loadAnniversaries(pStartDate, pEndDate));
                lReturn.AddSection(lSection);
            }
            return lReturn;
        }

        /// <summary>
        /// Errors are logged and not rethrown, so a failure yields a birthday section holding
        /// whatever rows were read before it, possibly none.
        /// </summary>
        private List<Report.Row> loadBirthdays(DateTime pStartdate, DateTime pEndDate)
        {
            List<Report.Row> lReturn = new List<Report.Row>();
            // The birthday is moved into the year of @Start, or into the year after it when it falls
            // before @Start there, and kept if that date lies in the range, so the year of
            // Birthdate is ignored and a range that crosses 31 December is matched as well.
            string lSql = "SELECT " +
                                            "Firstname,Lastname,Birthdate,EmailAddress,ContactID " +
                                      "FROM " +
                                            GarletorCache.GetSharedTableName("SdContacts") + 
                                      " WHERE " +
                                      "Birthdate IS NOT NULL AND (DATEADD(year, DATEDIFF(year, Birthdate, @Start), Birthdate) between " +
                                      "@Start and @End OR " +
                                      "DATEADD(year, DATEDIFF(year, Birthdate, @Start) + 1, Birthdate) between @Start and @End)";

            try
            {
                List<DBParam> lParameters = new List<DBParam>();
                lParameters.Add(new DBParam { Name = "@Start", DBType = System.Data.DbType.DateTime, Value = pStartdate.Date });
                // Example: Birthdate 05/01/1990 with @Start 20/12/2024 and @End 10/01/2025.
                // DATEDIFF gives 34, so the first test tries 05/01/2024, which is outside; the
                // second tries 05/01/2025, which is inside, so the contact is listed.
                lParameters.Add(new DBParam { Name = "@End", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });

                HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lParameters));
                // Rows are read through a new database handle, which is disposed together with the
                // reader when the blocks end.
                using (DatabaseInterface.IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler(""))
                {
                    lDatabase.CreateCommand(lSql);

                    // Each parameter is added by name, matching the @Start and @End placeholders
                    // in the SQL.
                    foreach (DBParam lParam in lParameters)
                    {
                        lDatabase.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                    }

                    using (System.Data.Common.DbDataReader lDr = lDatabase.ExecuteReader())
                    {
                        while (lDr.Read())
                        {
                            // The row is tied to the contact ID in reader column 4; cells read 0
                            // first name, 1 last name, 2 birth date and 3 email. The query has no
                            // ORDER BY, so rows come in the order the database returns them.
                            Report.Row lRow = mBuilder.NewRow(lDatabase.SQLGetId(lDr,4), Report.EntityTypeEnum.Contact, false, false, "", "", 0, 30);
                            lRow.Cells.Add(mBuilder.NewCell(lDatabase.SQLGetString(lDr, 0) + " " + lDatabase.SQLGetString(lDr, 1), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            lRow.Cells.Add(mBuilder.NewCell(lDatabase.SQLGetDateTime(lDr, 2).ToShortDateString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            // Age is the one reached on the birthday that falls in the range.
                            lRow.Cells.Add(mBuilder.NewCell(yearsOnAnniversary(lDatabase.SQLGetDateTime(lDr, 2), pStartdate).ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));
                            lRow.Cells.Add(mBuilder.NewCell(lDatabase.SQLGetString(lDr, 3), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                            lReturn.Add(lRow);

                        }
                    }
                }

            }
            catch(Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Error);

            }
            return lReturn;
        }

        /// <summary>
        /// Unlike loadBirthdays, failures here are wrapped and thrown, so the whole report call
        /// fails.
        /// </summary>
        private List<Report.Row> loadAnniversaries(DateTime pStartdate, DateTime pEndDate)
        {
            List<Report.Row> lReturn = new List<Report.Row>();

            try
            {
                // Each anniversary is moved into the year of @Start and into the year after it and
                // kept if either copy lands in the range, which handles ranges that cross a year
                // end. Note that AND binds tighter than OR, so the null check only guards the
                // first test. Rows falling in the start year sort first, then by month and day.
                // The RedFlag, last arrival and reservation count columns are selected but never
                // read.
                string lSql = "SELECT " +
                                "Firstname,Lastname,AnniversaryDate,EmailAddress," + GarletorCache.GetSharedTableName("SdContacts") + ".RedFlag," +
                                "(SELECT TOP 1 DateArrival FROM SdReservations WHERE SdReservations.ContactID=" + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID ORDER BY DateArrival Desc)," +
                                "(SELECT COUNT(*) FROM SdReservations WHERE SdReservations.ContactID=" + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID AND SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) + ")," +
                                "ContactID " +
                              "FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WHERE " +
                              "AnniversaryDate IS NOT NULL AND " +
                              "DATEADD(year, DATEDIFF(year,  AnniversaryDate, @Start), " +
                              "AnniversaryDate) BETWEEN " +
                              "@Start AND @End " +
                              "OR DATEADD(year, DATEDIFF(year,  AnniversaryDate, @Start) + 1, AnniversaryDate) BETWEEN @Start AND @End " +
                              "ORDER BY CASE WHEN " +
                              "DATEADD(YEAR, DATEDIFF(YEAR,  AnniversaryDate, @Start), AnniversaryDate) " +
                              "BETWEEN " +
                              "@Start AND @End THEN 1 ELSE 2 END, DATEPART(month, AnniversaryDate), DATEPART(day, AnniversaryDate)";

                // Example: for the range 20/12/2024 to 10/01/2025, an anniversary on 28 December
                // lands in 2024 and sorts into group 1. One on 3 January lands only in 2025 and
                // sorts into group 2, so December rows come first.
                List<DBParam> lParameters = new List<DBParam>();
                lParameters.Add(new DBParam { Name = "@Start", DBType = System.Data.DbType.DateTime, Value = pStartdate.Date });
                // Only the date part is sent; BETWEEN includes the end date itself.
                lParameters.Add(new DBParam { Name = "@End", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date });

                using (DatabaseInterface.IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler(""))
                {
                    lDatabase.CreateCommand(lSql);
                    foreach (DBParam lParam in lParameters)
                    {
                        lDatabase.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                    }

                    using (System.Data.Common.DbDataReader lDr = lDatabase.ExecuteReader())
                    {
                        while (lDr.Read())
                        {
                            string lName = lDatabase.SQLGetString(lDr, 0) + " " + lDatabase.SQLGetString(lDr, 1);
                            DateTime lAnniversaryDate = lDatabase.SQLGetDateTime(lDr, 2);
                            // Years are counted to the anniversary that falls in the range.
                            int lYears = yearsOnAnniversary(lAnniversaryDate, pStartdate);

                            // The row is tied to the contact ID in reader column 7, the last
                            // selected column; the cells carry EntityTypeEnum.None.
                            Report.Row lRow = mBuilder.NewRow(lDatabase.SQLGetId(lDr, 7), Report.EntityTypeEnum.Contact, false, false, "", "", 0, 30);
                            lRow.Cells.Add(mBuilder.NewCell( lName, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            lRow.Cells.Add(mBuilder.NewCell( lAnniversaryDate.ToShortDateString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                            lRow.Cells.Add(mBuilder.NewCell( lYears.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));
                            lRow.Cells.Add(mBuilder.NewCell( lDatabase.SQLGetString(lDr, 3), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                            lReturn.Add(lRow);

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not load the Anniversaries", ex);
            }

            return lReturn;
        }

        /// <summary>
        /// Years from pDate to its first anniversary on or after pStart, the one the range lists.
        /// </summary>
        private static int yearsOnAnniversary(DateTime pDate, DateTime pStart)
        {
            // Example: pDate 05/01/1990 and pStart 20/12/2024 give lYears 34, and 05/01/2024 is
            // before the start, so the result is 35, the count on 05/01/2025. With pDate
            // 28/12/1990, 28/12/2024 is not before the start, so the result stays 34.
            int lYears = pStart.Year - pDate.Year;
            // Comparing with pStart.Date ignores the time of day, so an anniversary on the start
            // date itself counts in that year. AddYears moves a 29 February date to 28 February in
            // a non-leap year.
            return pDate.AddYears(lYears) < pStart.Date ? lYears + 1 : lYears;
        }
    }
}
