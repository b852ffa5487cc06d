/*
 * Covers the revenue, transaction and occupancy reports for one day, Day, and the days around it.
 * The constructor seeds two in-house reservations around that day. AddTransaction posts charges,
 * payments and expenses with whatever extra columns a test needs, and AllRooms gives an occupancy
 * filter that matches every room. Most tests place some postings outside the requested range or
 * kind, and the asserted totals must leave them out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorteBex.Key_Statistics;
using TorteBex.Revenue;
using TorteBex.Transactions;
using Xunit;
using static TorteBex.Tests.ReportTexts;

namespace TorteBex.Tests
{
    public class RevenueTransactionTests
    {
        private static readonly DateTime Day = new DateTime(2024, 6, 12);

        public RevenueTransactionTests()
        {
            TestDatabase.Create();
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1, 'Anna', 'Smith')");
            // Reservation 1, on product 4, runs from the day before Day to two days after it;
            // reservation 2, on product 5, leaves the day after Day.
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID)" +
                                 " VALUES (1, 1, 4, @p0, @p1, 2, @p0, 1, 2), (2, 1, 5, @p0, @p2, 1, @p0, 1, 2)", Day.AddDays(-1), Day.AddDays(2), Day.AddDays(1));
        }

        private static void AddTransaction(int pID, string pKind, int pKindID, decimal pAmount, decimal pTax, DateTime pDate, int? pReservationID = 1, int? pAccountID = null,
                                           bool pCashSale = false, string pExtra = "", params object[] pExtraValues)
        {
            TestDatabase.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, AccountID, " + pKind + ", Amount, Tax1, DateEffective, DateCreated, BankDate, VenueID, Comments, IsIncome, IsCashSale, UserID, Quantity" + pExtra +
                                 ") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p6, @p6, 1, 'Item ' || @p0, @p7, @p8, 1, 1" + string.Concat(pExtraValues.Select((v, i) => ", @p" + (9 + i))) + ")",
                                 new object[] { pID, pReservationID, pAccountID, pKindID, pAmount, pTax, pDate, pKind == "ProductID", pCashSale }.Concat(pExtraValues).ToArray());
        }

        /// <summary>
        /// Every numeric filter is -1 and both flags are true. Each call returns a new struct with
        /// its own empty type list, so a test may add to that list.
        /// </summary>
        private static OccupancyGraph.OccGraphStruct AllRooms()
        {
            return new OccupancyGraph.OccGraphStruct { Complimentary = true, Product = true, Room = -1, Nationality = -1, Type = -1, ReservationStatus = -1, ResText1 = -1,
                                                       BusSource = -1, BookedBy = -1, PayResp = -1, ProductTypes = new List<SdlUtils.Structs.TypeStruct>() };
        }

        [Fact]
        public void ByProductType_GivesEachTypesAmountExclTaxTaxAndInclTaxAndTheirTotals()
        {
            AddTransaction(1, "ProductID", 4, 115, 15, Day);
            AddTransaction(2, "ProductID", 7, 57.5m, 7.5m, Day);
            AddTransaction(3, "ProductID", 4, 230, 30, Day.AddDays(1));
            // The venue's year ends in February, so 29 February 2024 lies in the year before.
            AddTransaction(4, "ProductID", 4, 46, 6, new DateTime(2024, 2, 29));

            string[][] lRows = Texts(new ByProductType().ByProductTypeReport(Day));

            // Cell 9 of the Rooms row still reads 115, so neither the next day's 230 nor the 46
            // posted in the previous year is added to it.
            Assert.Equal("R 115.00", lRows.First(r => r[0] == "Rooms")[9]);

            Assert.Equal(new[] { "R 100.00", "R 15.00", "R 115.00" }, lRows.First(r => r[0] == "Rooms").Skip(2).Take(3));
            Assert.Equal(new[] { "R 50.00", "R 7.50", "R 57.50" }, lRows.First(r => r[0] == "Restaurant").Skip(2).Take(3));
            // The totals are 100 + 50 = 150, 15 + 7.5 = 22.5 and 115 + 57.5 = 172.5; the next
            // day's charge is not included.
            Assert.Equal(new[] { "R 150.00", "R 22.50", "R 172.50" }, lRows.First(r => r[0] == "Totals").Skip(2).Take(3));
        }

        [Fact]
        public void ManageDepartment_SplitsIncomeByDepartmentAndListsExpensesAndPayments()
        {
            AddTransaction(1, "ProductID", 4, 115, 15, Day);
            // A cash sale with no reservation, which the report shows under Casual Sales.
            AddTransaction(2, "ProductID", 7, 57.5m, 7.5m, Day, null, null, true);
            AddTransaction(3, "PaymentTypeID", 2, 100, 0, Day);
            AddTransaction(4, "ExpenseTypeID", 2, 10, 0, Day);
            // A consumed POS-tab charge on the room, counted once, and a conference payment made later in its bank date's day.
            AddTransaction(5, "ProductID", 7, 23, 3, Day, 1, null, false, ", PosTabID, ConsumedIndicator", 1, true);
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, DateCreated, VenueID, ReservationStatusID, IsConference)" +
                                 " VALUES (3, 1, 6, @p0, @p0, @p0, 1, 2, 1)", Day);
            // Reservation 3 is a conference. Its payment is effective at 10:00, and the update
            // sets its bank date to midnight of Day.
            AddTransaction(6, "PaymentTypeID", 2, 40, 0, Day.AddHours(10), 3);
            TestDatabase.Execute("UPDATE SdTransactions SET BankDate = @p0 WHERE TransactionID = 6", Day);

            string[][] lRows = Texts(new ManageDepartment().ManageDepartmentReport(Day, Day, true, false));

            Assert.Equal("100.00", lRows.Single(r => r[1] == "Rooms")[3]);
            Assert.Equal("50.00", lRows.Single(r => r[1] == "Casual Sales" && r[2] == "Restaurant")[3]);
            // Income is 100 + 50 + 20 from the POS-tab charge = 170, tax is 15 + 7.5 + 3 = 25.50,
            // and the sum including tax is 195.50.
            Assert.Equal(new[] { "170.00", "25.50", "195.50" }, lRows.Single(r => r[0] == "Total Income").Skip(3));
            Assert.Equal(new[] { "Expenses", "", "Commission", "10.00" }, lRows.Single(r => r[0] == "Expenses").Take(4));
            // Both EFT payments are listed: reservation 1's 100 and the conference's 40.
            Assert.Equal(new[] { "100.00", "40.00" }, lRows.Where(r => r[2] == "EFT").Select(r => r[3]));
        }

        [Fact]
        public void ByProductTypePerDay_PutsEachDaysAmountInItsOwnColumn()
        {
            AddTransaction(1, "ProductID", 4, 115, 15, Day);
            AddTransaction(2, "ProductID", 4, 230, 30, Day.AddDays(1));
            AddTransaction(3, "ProductID", 4, 999, 0, Day.AddDays(2));

            Report lReport = new ByProductTypePerDay().GetPerDayProdTypeReport(Day, Day.AddDays(1), false, false);

            // Day and the next day each get a column, followed by an empty cell and then 115 + 230
            // = 345. The 999 after the range does not appear.
            Assert.Equal(new[] { "Rooms", "R 115.00", "R 230.00", "", "R 345.00" }, Texts(lReport).Single(r => r[0] == "Rooms"));
        }

        [Fact]
        public void CasualSales_ListsTheRangesCashSalesOnly()
        {
            AddTransaction(1, "ProductID", 7, 57.5m, 7.5m, Day, null, null, true);
            AddTransaction(2, "ProductID", 4, 115, 15, Day);
            AddTransaction(3, "ProductID", 7, 20, 0, Day.AddDays(1), null, null, true);

            // Only transaction 1 is a cash sale inside the range: transaction 2 is not a cash sale
            // and transaction 3 falls a day late.
            string[][] lRows = Texts(new CasualSales().GetCasualSalesReport(Day, Day));

            Assert.Equal(new[] { "Breakfast", "Item 1", "R 57.50", "Jane Doe" }, Assert.Single(lRows, r => r[2] != "").Skip(2).Take(4));
            Assert.Equal("R 57.50", lRows.Single(r => r[3] == "Total")[4]);
        }

        [Fact]
        public void GratuitiesReport_ListsThePaidOrTheOutstandingGratuitiesByStaffMember()
        {
            // Transaction 1 is paid on Day and names a terminal, transaction 2 is paid five days
            // later, and transaction 3 is not paid at all. Each names an originating user.
            AddTransaction(1, "ExpenseTypeID", 26, 20, 0, Day, 1, null, false, ", Originator_UserID, TipPaidDate, POSTerminalIds", 2, Day, "Bar 1");
            AddTransaction(2, "ExpenseTypeID", 26, 30, 0, Day, null, null, false, ", Originator_UserID, TipPaidDate", 2, Day.AddDays(5));
            AddTransaction(3, "ExpenseTypeID", 26, 5, 0, Day, null, null, false, ", Originator_UserID", 1);

            string[][] lPaid = Texts(new GratuitiesReport().GetGratuityReport(Day, Day, true));
            string[][] lOutstanding = Texts(new GratuitiesReport().GetGratuityReport(Day, Day, false));

            // After the staff member, the paid row gives reservation 1 and transaction 1.
            Assert.Equal(new[] { "Tom Brown", "1", "1" }, Assert.Single(lPaid, r => r[4] == "Bar 1").Take(3));
            Assert.Equal("R 20.00", lPaid.Single(r => r[4] == "Total Paid")[5]);
            // The outstanding row has no reservation, shown as "n/a", and transaction 3.
            // Transaction 2, paid after the range, is in neither total.
            Assert.Equal(new[] { "Jane Doe", "n/a", "3" }, lOutstanding[0].Take(3));
            Assert.Equal("R 5.00", lOutstanding.Single(r => r[4] == "Total Outstanding")[5]);
        }

        [Fact]
        public void PostedToAccounts_ListsThePosPostingsToAccountsOfTheRange()
        {
            // Tab 1 closes at 22:00 on Day and is tied to external account 1.
            TestDatabase.Execute("INSERT INTO SdPosTabs (PosTabID, Name, Closed_Date, ExternalAccountID) VALUES (1, 'Table 4', @p0, 1)", Day.AddHours(22));
            // Only transaction 1 is posted to an account on Day: transaction 2 goes to a
            // reservation and transaction 3 falls three days later.
            AddTransaction(1, "ProductID", 7, 57.5m, 7.5m, Day, null, 1, false, ", POSTabID, POSTerminalIds", 1, "Bar 1");
            AddTransaction(2, "ProductID", 7, 30, 0, Day, 1, null, false, ", POSReceipt", "R-7");
            AddTransaction(3, "ProductID", 7, 40, 0, Day.AddDays(3), null, 1, false, ", POSReceipt", "R-8");

            string[][] lRows = Texts(new PostedToAccounts().GetPostedToAccountsReport(Day, Day, -1));

            Assert.Equal(new[] { "Bar 1", "Acme Travel", "Item 1", "1", "R 57.50", "Jane Doe", "Table 4" }, Assert.Single(lRows, r => r[2] != "").Skip(2));
            Assert.Equal("R 57.50", lRows.Single(r => r[5] == "Total :")[6]);
        }

        [Fact]
        public void OccupancyGraph_GivesRoomAndBedOccupancyAndAWorkbookWithTwoCharts()
        {
            OccupancyGraph.OccGraphStruct lOccupancy = new OccupancyGraph(Day, Day, AllRooms()).CalcOccupancyGraph(Day.AddDays(-1), Day.AddDays(1), AllRooms());

            Assert.Equal(2, lOccupancy.TotalRooms);
            Assert.Equal(4, lOccupancy.TotalBeds);
            // Reservation 1 fills all three nights from Day - 1 and reservation 2 the first two,
            // giving 5 room nights. Adult nights are 3 × 2 + 2 × 1 = 8, and occupancy is 5 of 2 ×
            // 3 room nights, or 83.33 percent.
            Assert.Equal(5, lOccupancy.RoomNights);
            Assert.Equal(8, lOccupancy.AdultNight);
            Assert.Equal(83.33m, Math.Round(lOccupancy.RoomOcc, 2));

            // With the product option and no single product, only the listed types' rooms count.
            OccupancyGraph.OccGraphStruct lConference = AllRooms();
            // Adding product type 2 alone leaves no rooms to count.
            lConference.ProductTypes.Add(new SdlUtils.Structs.TypeStruct { TypeID = 2 });
            Assert.Equal(0, new OccupancyGraph(Day, Day, lConference).CalcOccupancyGraph(Day.AddDays(-1), Day.AddDays(1), lConference).TotalRooms);

            // The workbook is opened twice: ClosedXML counts the sheets, and the Open XML SDK
            // reaches the chart parts of the single sheet's drawing.
            byte[] lBytes = new OccupancyGraph(Day.AddDays(-1), Day.AddDays(1), AllRooms()).GetBytes();
            using (MemoryStream lStream = new MemoryStream(lBytes))
            using (global::ClosedXML.Excel.XLWorkbook lWorkbook = new global::ClosedXML.Excel.XLWorkbook(lStream))
                Assert.Equal(1, lWorkbook.Worksheets.Count);
            using (DocumentFormat.OpenXml.Packaging.SpreadsheetDocument lDocument = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(new MemoryStream(lBytes), false))
                Assert.Equal(2, lDocument.WorkbookPart.WorksheetParts.Single().DrawingsPart.ChartParts.Count());
        }
    }
}
