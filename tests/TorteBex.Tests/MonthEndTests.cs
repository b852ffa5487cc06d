/*
 * Checks the month-end, accounting-export, cashup and staff reports against fixed postings for two
 * closed months. The constructor seeds one reservation, month ends 5 and 6, and GL codes that map
 * product 4, levy 1, payment type 2 and expense type 2 to accounts. AddMonth posts each test's
 * transactions through AddTransaction. AddCancelledAfterClose adds later month ends whose postings
 * were cancelled on either side of a close, and the tests check where those postings land. The
 * cashup, settings and activity-log tests build their input in memory or with a single insert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GarletorUtils;
using GarletorUtils.DayEndAnalysisClass;
using TorteBex.Accounting_Close_and_Post;
using TorteBex.Cashup;
using TorteBex.Month_End;
using TorteBex.Other;
using TorteBex.SystemReports;
using Xunit;
using static TorteBex.Tests.ReportTexts;

namespace TorteBex.Tests
{
    public class MonthEndTests
    {
        /// <summary>
        /// Month end 6's date; the cashup and activity-log tests reuse it as their day.
        /// </summary>
        private static readonly DateTime MonthEnd = new DateTime(2024, 6, 30);

        public MonthEndTests()
        {
            TestDatabase.Create();
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1, 'Anna', 'Smith')");
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID)" +
                                 " VALUES (1, 1, 4, @p0, @p1, 2, @p0, 1, 4)", new DateTime(2024, 6, 10), new DateTime(2024, 6, 12));
            TestDatabase.Execute("INSERT INTO GarletorMonthEnds (MonthEndID, MonthEndDate) VALUES (5, @p0), (6, @p1)", new DateTime(2024, 5, 31), MonthEnd);
            TestDatabase.Execute("INSERT INTO GarletorLevies (LevyID, Name) VALUES (1, 'Tourism levy')");
            TestDatabase.Execute("INSERT INTO GarletorGLCodes (GLAccount, GLAccountDescription, ProductID, LevyID, PaymentTypeID, ExpenseTypeID) VALUES" +
                                 " ('1000', 'Room revenue', 4, NULL, NULL, NULL), ('1100', 'Levies', NULL, 1, NULL, NULL), ('8400', 'Bank', NULL, NULL, 2, NULL), ('5000', 'Commission', NULL, NULL, NULL, 2)");
        }

        /// <summary>
        /// pKind is joined into the SQL as a column name, so it must name a column of
        /// SdTransactions, such as ProductID or LevyID. IsIncome is true only for ProductID. Every
        /// posting gets the same effective day, 15 in Tax1Perc, user 1 and quantity 1.
        /// </summary>
        private static void AddTransaction(int pID, string pKind, int pKindID, decimal pAmount, decimal pTax, int pMonthEndID, string pComments,
                                           int? pCancelID = null, DateTime? pDateChanged = null)
        {
            TestDatabase.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, " + pKind + ", Amount, Tax1, Tax1Perc, DateEffective, DateCreated, VenueID, Comments, IsIncome," +
                                 " UserID, Quantity, MonthEndID, Cancel_TransactionID, DateChanged) VALUES (@p0, 1, 1, @p1, @p2, @p3, 15, @p4, @p4, 1, @p5, @p6, 1, 1, @p7, @p8, @p9)",
                                 pID, pKindID, pAmount, pTax, new DateTime(2024, 6, 11), pComments, pKind == "ProductID", pMonthEndID, pCancelID, pDateChanged);
        }

        private static void AddMonth()
        {
            // Month end 6 holds a 115 charge with 15 tax, a levy of 10, an expense of 20 and a
            // payment of 145.
            AddTransaction(1, "ProductID", 4, 115, 15, 6, "Room 101");
            AddTransaction(2, "LevyID", 1, 10, 0, 6, "Levy");
            AddTransaction(3, "ExpenseTypeID", 2, 20, 0, 6, "Agent commission");
            AddTransaction(4, "PaymentTypeID", 2, 145, 0, 6, "EFT payment");
            // Month end 5 holds a 999 charge and a 30 levy that transaction 60 cancelled, with a
            // change date after month end 5's date.
            AddTransaction(5, "ProductID", 4, 999, 0, 5, "May stay");
            AddTransaction(6, "LevyID", 1, 30, 0, 5, "May levy", 60, new DateTime(2024, 6, 15));
        }

        /// <summary>Month end 11's charge and payment cancelled after it closed, and a charge of month end 12 cancelled before its close.</summary>
        private static void AddCancelledAfterClose()
        {
            TestDatabase.Execute("INSERT INTO GarletorMonthEnds (MonthEndID, MonthEndDate) VALUES (11, @p0), (12, @p1)", new DateTime(2025, 3, 31), new DateTime(2025, 4, 30));
            AddTransaction(11, "ProductID", 4, 172.50m, 0, 11, "March stay", 70, new DateTime(2025, 4, 8));
            AddTransaction(12, "PaymentTypeID", 2, 236.50m, 0, 11, "Card payment", 71, new DateTime(2025, 4, 8));
            AddTransaction(13, "ProductID", 4, 99m, 0, 12, "April stay", 72, new DateTime(2025, 4, 4));
        }

        [Fact]
        public void ViewSelected_ShowsTheMonthEndsPostingsPerGLCodeWithTheirTotals()
        {
            AddMonth();

            string[][] lRows = Texts(new ViewSelected().ViewSelectedReport(6, true, false, 0));

            // The 1000 row gives the count 1, the amount excluding tax (115 - 15 = 100), the tax
            // 15 and the total 115.
            Assert.Equal(new[] { "1000", "Room revenue", "1", "R 100.00", "R 15.00", "R 115.00" }, lRows.Single(r => r[1] == "1000").Skip(1).Take(6));
            Assert.Equal("R 10.00", lRows.Single(r => r[5] == "Total Levies")[6]);
            Assert.Equal("R 145.00", lRows.Single(r => r[1] == "8400")[6]);
            // Month end 5's cancelled levy shows up in month end 6 as -30, since its change date
            // falls within that month.
            Assert.Equal("-R 30.00", lRows.Single(r => r[5] == "Total Corrections/Reversals")[6]);
            Assert.Equal("R 260.00", lRows.Single(r => r[5] == "Month End Total")[6]);
        }

        [Fact]
        public void ViewSelected_NamesTheLevyOfAReversalInTheDetail()
        {
            AddMonth();

            string[][] lRows = Texts(new ViewSelected().ViewSelectedReport(6, false, false, 5));

            // The detail row names the reversed levy from GarletorLevies in cell 6 and shows its
            // negated amount in cell 12.
            string[] lReversal = Assert.Single(lRows, r => r[7] == "May levy");
            Assert.Equal("Tourism levy", lReversal[6]);
            Assert.Equal("-R 30.00", lReversal[12]);

            AddCancelledAfterClose();
            // Month end 11's charge and payment, cancelled by 70 and 71 after it closed, still
            // show their positive amounts. They are matched through the cancel ID in cell 16.
            Report lMarch = new ViewSelected().ViewSelectedReport(11, false, false, 0);
            Assert.Equal(new[] { "R 172.50", "R 236.50" }, Texts(lMarch).Where(r => r[16] == "70" || r[16] == "71").Select(r => r[12]));
            // Exactly two rows in the month's sections have a red first cell. The style's HTML
            // colour string is parsed with ColorTranslator and compared by ARGB value.
            Assert.Equal(2, lMarch.Sections.SelectMany(x => x.Rows).Count(r => System.Drawing.ColorTranslator.FromHtml(r.Cells[0].Style.FontColor).ToArgb() == System.Drawing.Color.Red.ToArgb()));
            string[][] lApril = Texts(new ViewSelected().ViewSelectedReport(12, false, false, 0));
            // Month end 12 carries the same two postings as negative amounts, payment first.
            // Charge 13, cancelled before its own close, is left out.
            Assert.Equal(new[] { "-R 236.50", "-R 172.50" }, lApril.Where(r => r[16] == "70" || r[16] == "71").Select(r => r[12]));
            Assert.DoesNotContain(lApril, r => r[7] == "April stay");
        }

        [Fact]
        public void IncomeAnalysis_GivesEachFoliosIncomeAndThePreviousMonthsAdjustments()
        {
            AddMonth();

            string[][] lRows = Texts(new IncomeAnalysis().IncomeAnalysisReport(6));

            // The first row is month end 6's folio: the 115 charge, an empty cell, the 20 expense
            // and the 10 levy.
            Assert.Equal(new[] { "R 115.00", "", "R 20.00", "R 10.00" }, lRows[0].Skip(6).Take(4));
            // The cancelled levy shows -30 in cell 10 of its own row, while month end 5's 999
            // charge appears nowhere.
            Assert.Equal("-R 30.00", lRows.Single(r => r[5] == "May levy")[10]);
            Assert.DoesNotContain(lRows, r => r.Contains("R 999.00"));
        }

        [Fact]
        public void ExportToPastel_WritesThePostingsPerGLCodeAndZipsThem()
        {
            AddMonth();

            // The constructor alone writes the CSV files to the venue's export path; they are read
            // before DownloadZipFile is called.
            ExportToPastel lExport = new ExportToPastel(6, true, false, 0);

            string lFolder = GarletorCache.ActiveVenue.ExportPath;
            // Each line holds the month-end date, the account, its description and the amount
            // including tax.
            Assert.Equal(new[] { "2024-06-30,1000,Room revenue,115.00" }, File.ReadAllLines(Path.Combine(lFolder, "MonthEnd6_Charges.csv")));
            // The -30 levy reversal lands on account 1100.
            Assert.Equal(new[] { "2024-06-30,1100,Levies,-30.00" }, File.ReadAllLines(Path.Combine(lFolder, "MonthEnd6_Reversals.csv")));
            // The archive must hold exactly the files in the export folder, compared as sorted
            // names.
            using (ZipArchive lZip = new ZipArchive(new MemoryStream(lExport.DownloadZipFile())))
                Assert.Equal(Directory.GetFiles(lFolder).Select(Path.GetFileName).OrderBy(n => n), lZip.Entries.Select(e => e.Name).OrderBy(n => n));

            AddCancelledAfterClose();
            new ExportToPastel(11, true, false, 0);
            // Month end 11 still exports the full 172.50 charge, even though that charge was
            // cancelled after the close.
            Assert.Equal(new[] { "2025-03-31,1000,Room revenue,172.50" }, File.ReadAllLines(Path.Combine(lFolder, "MonthEnd11_Charges.csv")));
        }

        [Fact]
        public void ExportDetailAndSummary_GiveThePeriodClosedOffAndTheExportsRows()
        {
            TestDatabase.Execute("INSERT INTO GarletorAccountingExports (ExportID, ClosedDate) VALUES (1, @p0), (2, @p1)", new DateTime(2024, 5, 31, 23, 59, 59), new DateTime(2024, 6, 30, 23, 59, 59));
            AccountingSummaryExportPrintingData lData = new AccountingSummaryExportPrintingData();
            AccountingSummaryExportRow lItem = new AccountingSummaryExportRow { Debtor = "Acme Travel", GLCode = "1000", TotalCredit = "115.00" };
            lItem.Tag.Description = "Acme";
            lData.itemData.Rows.Add(lItem);
            lData.SubItemData.Add(new List<AccountingSummaryExportRow> { new AccountingSummaryExportRow { Folio = "1", InclTax = "115.00", SubRowDropDownName = "Acme" },
                                                                         new AccountingSummaryExportRow { Folio = "2", SubRowDropDownName = "Other" } });
            // The expected period starts on the day after export 1's closed date and ends at
            // export 2's. Both ends use DateTime's default formatting, so the text follows the
            // current culture.
            string lPeriod = "Period Closed Off : " + new DateTime(2024, 6, 1) + " to " + new DateTime(2024, 6, 30, 23, 59, 59);

            // Both reports are built from the same data and must pass the same checks.
            foreach (Report lReport in new[] { new ExportDetail().doExportDetailPrint(2, lData), new ExportSummary().doExportSummaryPrint(2, lData) })
            {
                Assert.Equal(lPeriod, lReport.SubHeaders[0]);
                string[][] lRows = Texts(lReport);
                Assert.Equal(new[] { "Acme Travel", "1000" }, lRows[0].Take(2));
                // Folio 1 shares the item's Tag.Description and has an InclTax; folio 2 has
                // neither and must not be printed.
                Assert.EndsWith("115.00", lRows.Single(r => r[3] == "1")[9]);
                Assert.DoesNotContain(lRows, r => r[3] == "2");
            }
        }

        [Fact]
        public void CashupManagementSummary_TotalsTheUsersCashups()
        {
            List<CashupManagement.ManagementUsersData> lCashups = new List<CashupManagement.ManagementUsersData>
            {
                new CashupManagement.ManagementUsersData { CashupNumberID = 11, UserID = 1, User = "Jane Doe", CashupDate = MonthEnd, Sales = 100, Posting = 20, Cash = 80, Expenses = 5 },
                new CashupManagement.ManagementUsersData { CashupNumberID = 12, UserID = 2, User = "Tom Brown", CashupDate = MonthEnd, Sales = 50, Cash = 50, Expenses = 10 }
            };

            string[][] lRows = Texts(new CashupManagementSummaryReport().GetCashupManagementSummaryReport(lCashups));

            Assert.Contains(lRows, r => r[1] == "Tom Brown");
            // Total sales is the 100 + 50 in sales plus the 20 posting, giving 170. Expenses sum
            // to 5 + 10 = 15 and cash to 80 + 50 = 130.
            Assert.Equal("R 170.00", lRows.Single(r => r[0] == "Total Sales")[1]);
            Assert.Equal("R 15.00", lRows.Single(r => r[0] == "Total Expenses")[1]);
            Assert.Equal("R 130.00", lRows.Single(r => r[0] == "Total Cash")[1]);
        }

        [Fact]
        public void EmployeeSettings_SaysYesOnlyForTheSecuritiesGranted()
        {
            string[][] lRows = Texts(new EmployeeSettingsReport().GetEmployeeReport(1, new List<int> { 2 }));

            // User 1 is granted security 2 only, so that row says Yes; security 1 is still listed,
            // with No.
            Assert.Equal(new[] { new[] { "No", "1", "Reservations", "Make bookings" }, new[] { "Yes", "2", "Month end", "Close the month" } }, lRows);
        }

        [Fact]
        public void EmployeeActivityLog_ListsTheActivitiesOfTheRangeAndCategory()
        {
            // Entry 2 has category 3 and entry 3 lies three days before the range, so only entry 1
            // matches both the day and category 1.
            TestDatabase.Execute("INSERT INTO GarletorActivityLog (ActivityID, UserID, ActionDate, Category, Tag, Description) VALUES" +
                                 " (1, 1, @p0, 1, 7, 'Booked room 101'), (2, 2, @p0, 3, 0, 'Posted breakfast'), (3, 1, @p1, 1, 8, 'Too early')", MonthEnd.AddHours(10), MonthEnd.AddDays(-3));

            string[][] lRows = Texts(new EmployeeActivityLog().EmployeeActivityLogReport(MonthEnd, MonthEnd, "", true, 1));

            // The single row with a description shows tag 7, and category 1 is rendered as
            // "Reservation".
            Assert.Equal(new[] { "Jane Doe", "30/06/2024 10:00:00", "7", "Reservation", "Booked room 101" }, lRows.Single(r => r[4] != ""));
        }
    }
}
