/*
 * Runs the front-desk reports against a small seeded database and checks the text they render, row
 * by row and cell by cell. Each test inserts contacts, reservations, links and transactions with
 * literal SQL and builds one report. Texts flattens that report into arrays of cell strings, and
 * the asserts find their positions with LINQ and Array.FindIndex. The housekeeping tests share one
 * seeded day from AddHouseKeepingDay. Below measures how far a row lies beneath a heading, so
 * those checks do not depend on how many rows come before the heading.
 */
using System;
using System.Linq;
using TorteBex.FrontDesk;
using Xunit;
using static TorteBex.Tests.ReportTexts;

namespace TorteBex.Tests
{
    public class FrontDeskTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so TestDatabase.Create runs before each one
        /// and no test sees rows that another test inserted.
        /// </summary>
        public FrontDeskTests()
        {
            TestDatabase.Create();
        }

        private static void AddReservation(int pID, int pProductID, DateTime pArrive, DateTime pDepart, int pStatusID, string pRemarks = null)
        {
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, Child1, DateCreated, VenueID, ReservationStatusID, Remarks)" +
                                 " VALUES (@p0, 1, @p1, @p2, @p3, 2, 1, @p2, 1, @p4, @p5)", pID, pProductID, pArrive, pDepart, pStatusID, pRemarks);
        }

        /// <summary>
        /// 2 March: reservation 1 stays over in 101 with two contacts, 2 leaves 102, 4 arrives in 101
        /// and 3 (cancelled) would arrive in 102, which is left free.
        /// </summary>
        private static void AddHouseKeepingDay()
        {
            // Contact 1 has both phone numbers and a ContactText1 value and contact 2 has none, so
            // the phone and note cells show which contact a row belongs to.
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, TelNumberCell, TelNumberHome, ContactText1) VALUES" +
                                 " (1, 'Anna', 'Smith', '082 555 0101', '021 555 0101', 'Vegetarian'), (2, 'Ben', 'Jones', NULL, NULL, NULL)");
            AddReservation(1, 4, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), 2, "Late check-out");
            AddReservation(2, 5, new DateTime(2024, 2, 28), new DateTime(2024, 3, 2), 2);
            AddReservation(3, 5, new DateTime(2024, 3, 2), new DateTime(2024, 3, 4), 5);
            AddReservation(4, 4, new DateTime(2024, 3, 2), new DateTime(2024, 3, 4), 1);
            // Reservation 1 is linked to two contacts and reservation 3 to none, so reservation 1
            // is the one that can produce a second row for contact 2.
            TestDatabase.Execute("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (1, 1), (1, 2), (2, 2), (4, 1)");
        }

        /// <summary>
        /// Returns how many rows below the first row holding pTitle the next row holding pText
        /// lies; for example, a title at row 5 and the text at row 7 give 2.
        /// </summary>
        private static int Below(string[][] pRows, string pTitle, string pText)
        {
            // string[].Contains is LINQ's Contains here, so a cell must equal the text exactly; a
            // longer cell that only includes the text does not match.
            int lTitle = Array.FindIndex(pRows, r => r.Contains(pTitle));
            // Searching from lTitle + 1 skips the title row itself. If the title is absent, lTitle
            // is -1 and the search starts at row 0. If the text is absent, the result is -1 minus
            // lTitle.
            return Array.FindIndex(pRows, lTitle + 1, r => r.Contains(pText)) - lTitle;
        }

        [Fact]
        public void ArrivalsDeparturesCustom_ListsTheArrivalsWithGuestAndPaxAndTotalsThem()
        {
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, TelNumberCell) VALUES (1, 'Anna', 'Smith', '082 555 0101')");
            // Reservation 1 arrives on the report day with one child in Child1 and one in Child2,
            // so its children cell should read 1 + 1 = 2.
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, Child1, Child2, DateCreated, VenueID, ReservationStatusID)" +
                                 " VALUES (1, 1, 4, @p0, @p1, 2, 1, 1, @p0, 1, 1)", new DateTime(2024, 3, 1), new DateTime(2024, 3, 4));
            // Reservation 2 arrived two days earlier and departs on the report day; the last
            // assertion requires that its arrival date appears in no row.
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID)" +
                                 " VALUES (2, 1, 4, @p0, @p1, 3, @p0, 1, 1)", new DateTime(2024, 2, 27), new DateTime(2024, 3, 1));

            Report lReport = new ArrivalsDeparturesCustom().ArrivalsDeparturesCustomReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 1), false, true, false);

            string[][] lRows = Texts(lReport);
            Assert.Equal("Arrivals", lReport.Sections[0].Columns[0].Text);
            string[] lArrival = Assert.Single(lRows, r => r.Contains("Anna Smith"));
            // The adults cell reads 2, and the children cell reads 2 as the sum of Child1 and
            // Child2.
            Assert.Equal(new[] { "01/03/2024", "04/03/2024", "101", "Anna Smith", "082 555 0101", "2", "2" }, lArrival.Take(7));
            // The totals row has its label in cell 4, followed by the two sums. These equal
            // reservation 1's own counts, so reservation 2's three adults are not added.
            Assert.Equal(new[] { "Totals", "2", "2" }, lRows.Single(r => r.Contains("Totals")).Skip(4).Take(3));
            Assert.DoesNotContain(lRows, r => r.Contains("27/02/2024"));
        }

        [Fact]
        public void ArrivalsDeparturesCustom_PutsAnEmptySectionsTotalsUnderItsHeader()
        {
            // No reservations are seeded here. With the last flag set to true, the report must
            // still give two sections, each with its column-header row and its totals row, as the
            // two counts of 2 require.
            Report lReport = new ArrivalsDeparturesCustom().ArrivalsDeparturesCustomReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 1), false, true, true);

            string[][] lRows = Texts(lReport);
            Assert.Equal(2, lRows.Count(r => r.Contains("Mobile") && r.Contains("Adults") && r.Contains("Children")));
            Assert.Equal(2, lRows.Count(r => r.Contains("Totals")));
        }
    
        [Fact]
        public void BookingsAndCancellations_PutsACancelledBookingUnderCancellationsWithItsReason()
        {
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1, 'Anna', 'Smith')");
            TestDatabase.Execute("INSERT INTO GarletorReferals (ReferalID, Name) VALUES (1, 'Website')");
            // Reservation 2 is inactive and has a cancel date and reason, reservation 3 has status
            // 4 instead of 1, and all three share referral 1. The (object) cast gives the
            // conditional a type that null also fits.
            foreach (int lID in new[] { 1, 2, 3 })
                TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID, ReferalID, IsActive, CancelDate, CancelReason)" +
                                     " VALUES (@p0, 1, @p1, @p2, 2, @p1, 1, @p3, 1, @p4, @p5, @p6)", lID, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3),
                                     lID == 3 ? 4 : 1, lID == 2 ? 0 : 1, lID == 2 ? (object)new DateTime(2024, 3, 2) : null, lID == 2 ? "Flight cancelled" : null);

            Report lReport = new BookingsAndCancellations().BookingsAndCancellationsReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), false);

            string[][] lRows = Texts(lReport);
            // The first row with a "Cancellations" cell splits the report: rows before it are
            // bookings and rows from it onward are cancellations. It must not be row 0.
            int lCancellations = Array.FindIndex(lRows, r => r.Contains("Cancellations"));
            Assert.True(lCancellations > 0);
            Assert.Contains(lRows.Skip(lCancellations), r => r.Contains("Flight cancelled"));
            Assert.DoesNotContain(lRows.Take(lCancellations), r => r.Contains("Flight cancelled"));
            // The two "Website" rows above the split are reservations 1 and 3, so status 4 still
            // counts as a booking while the inactive reservation does not.
            Assert.Equal(2, lRows.Take(lCancellations).Count(r => r.Contains("Website")));
        }
    
        [Fact]
        public void CateringForecast_CountsArrivalsDeparturesInHouseVacantRoomsAndMealsPerDay()
        {
            // Over the three report days, room 101 is held by reservation 1 and room 102 by
            // reservation 2 until day two. Reservation 3, with status 5, is left out of every
            // expected count.
            AddReservation(1, 4, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), 1);
            AddReservation(2, 5, new DateTime(2024, 2, 28), new DateTime(2024, 3, 2), 2);
            AddReservation(3, 5, new DateTime(2024, 3, 1), new DateTime(2024, 3, 2), 5);
            // This single product-7 charge is what gives the Breakfast column its 1 on day two.
            TestDatabase.Execute("INSERT INTO SdTransactions (TransactionID, ProductID, Amount, DateEffective, DateCreated, VenueID) VALUES (1, 7, 95, @p0, @p0, 1)", new DateTime(2024, 3, 2));

            Report lReport = new CateringForecast().CateringForecastReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 3));

            Assert.Equal(new[] { "Effective Date", "Arrivals", "Departures", "Inhouse", "Vacant", "Breakfast", "Dinner" }, lReport.Sections[0].Columns.Select(c => c.Text));
            string[][] lRows = Texts(lReport);
            // Day one: reservation 1 arrives, nobody departs, in house reads 1, and no room is
            // vacant because both rooms are taken.
            Assert.Equal(new[] { "1", "0", "1", "0", "0", "0" }, lRows[0].Skip(1));
            // Day two: reservation 2 departs, reservation 1 stays, room 102 falls vacant, and the
            // one charge counts as one breakfast.
            Assert.Equal(new[] { "0", "1", "1", "1", "1", "0" }, lRows[1].Skip(1));
            // Day three: reservation 1 departs and both rooms are vacant.
            Assert.Equal(new[] { "03/03/2024", "0", "1", "0", "2", "0", "0" }, lRows[2]);
            // The totals add each column over the three days (arrivals 1, departures 1 + 1 = 2, in
            // house 1 + 1 = 2, breakfast 1) but leave Vacant blank.
            Assert.Equal(new[] { "Totals", "1", "2", "2", "", "1", "0" }, lRows[3]);
        }

        [Fact]
        public void DetailedHouseKeeping_ListsStayOversArrivalsAndDeparturesWithTheirContactsAndTheFreeRooms()
        {
            AddHouseKeepingDay();

            Report lReport = new DetailedHouseKeeping().DetailedHouseKeepingReport(new DateTime(2024, 3, 2), true, true, true, true, false);

            string[][] lRows = Texts(lReport);
            // Reservation 1 stays over in room 101. Its row holds contact 1's two numbers and
            // ContactText1, then the 2 adults and 1 child set by AddReservation, and ends with a
            // user's name.
            Assert.Equal(new[] { "101", "Sea view", "01/03/2024", "03/03/2024", "Anna Smith", "082 555 0101", "021 555 0101", "Vegetarian", "", "2", "1", "", "Doe Jane" },
                         lRows.First(r => r.Contains("Anna Smith")));
            // Each offset below is the distance that Below counts from a heading cell to the named
            // row. Here contact 2, reservation 1's second link, lies two rows below the first
            // "Room" cell.
            Assert.Equal(2, Below(lRows, "Room", "Ben Jones"));
            Assert.Equal(2, Below(lRows, "Arrivals", "04/03/2024"));
            // The arrival row two below the heading is reservation 4, and its cell 4 names contact
            // 1, its only link.
            Assert.Equal("Anna Smith", lRows[Array.FindIndex(lRows, r => r.Contains("Arrivals")) + 2][4]);
            Assert.Equal(2, Below(lRows, "Departures", "02/03/2024"));
            // The last row is room 102, which is free: reservation 2 has left and cancelled
            // reservation 3 does not take it.
            Assert.Equal(new[] { "102", "Garden" }, lRows.Last().Take(2));
            // Room 101 is occupied, so no row from the "Available Products" heading onward may
            // hold its description.
            Assert.DoesNotContain(lRows.Skip(Array.FindIndex(lRows, r => r.Contains("Available Products"))), r => r.Contains("Sea view"));

            // A reservation with no contacts keeps its own row.
            AddReservation(5, 4, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), 2);
            lRows = Texts(new DetailedHouseKeeping().DetailedHouseKeepingReport(new DateTime(2024, 3, 2), true, true, true, true, false));
            // The length guard keeps short rows from throwing on r[2]. A count of 2 requires
            // reservations 1 and 5 to give one such row each, so reservation 1's contact-2 row
            // does not repeat the room and arrival date.
            Assert.Equal(2, lRows.Count(r => r.Length > 2 && r[0] == "101" && r[2] == "01/03/2024"));
        }

        [Fact]
        public void DetailedHouseKeepingRemarks_AddsTheRemarksOfEachReservation()
        {
            AddHouseKeepingDay();

            Report lReport = new DetailedHouseKeepingRemarks().DetailedHouseKeepingRemarksReport(new DateTime(2024, 3, 2), false, true, false, false, false);

            string[][] lRows = Texts(lReport);
            // Exactly one row names contact 1, so with these flags the arrival of reservation 4,
            // which is also linked to contact 1, gives no row.
            string[] lStayOver = Assert.Single(lRows, r => r.Contains("Anna Smith"));
            // The remarks come last in the row; trailing empty cells are skipped to reach
            // reservation 1's remark.
            Assert.Equal("Late check-out", lStayOver.Last(c => c != ""));
        }

        [Fact]
        public void DetailedHouseKeepingCustom_TagsEachReservationWithItsActivityAndStatus()
        {
            AddHouseKeepingDay();

            Report lReport = new DetailedHouseKeepingCustom().DetailedHouseKeepingCustomReport(new DateTime(2024, 3, 2), true, true, true, true, false);

            string[][] lRows = Texts(lReport);
            // Reservation 1 has status 2, reads "In House" and is a stay-over. Its remark comes
            // before the adult and child counts.
            Assert.Equal(new[] { "Anna Smith", "101", "Sea view", "01/03/2024", "03/03/2024", "Late check-out", "2", "1", "In House", "Stay Overs" }, lRows[0]);
            // Reservation 4 has status 1, reads "Confirmed" and is an arrival.
            Assert.Equal(new[] { "Confirmed", "Arrivals" }, lRows[1].Skip(8));
            Assert.Equal(new[] { "Ben Jones", "102" }, lRows[2].Take(2));
            // Reservation 2 is the departure from room 102.
            Assert.Equal("Departures", lRows[2][9]);
            // Cell 1 of the last row holds the free room's description.
            Assert.Equal("Garden", lRows.Last()[1]);
        }

        [Fact]
        public void HouseKeepingSummarised_PutsEachUsersRoomsUnderThatUsersName()
        {
            AddHouseKeepingDay();

            Report lReport = new HouseKeepingSummarised().HouseKeepingSummarisedReport(new DateTime(2024, 3, 2), true, true, true, true, false);

            // The column headings of section 0 are user names; the two indexes pick out the
            // columns of the users being checked.
            string[] lUsers = lReport.Sections[0].Columns.Select(c => c.Text).ToArray();
            int lTom = Array.IndexOf(lUsers, "Tom Brown"), lJane = Array.IndexOf(lUsers, "Jane Doe");
            string[][] lRows = Texts(lReport);
            // Below gives the offset from the "Stay Overs" heading, and adding the heading's own
            // index turns it into an absolute row. That row's cell in the first user's column must
            // hold the label of room 101.
            Assert.Equal("101 - Sea view", lRows[Below(lRows, "Stay Overs", "101 - Sea view") + Array.FindIndex(lRows, r => r.Contains("Stay Overs"))][lJane]);
            // The same check for departures: the other user's column must hold the label of room
            // 102.
            Assert.Equal("102 - Garden", lRows[Below(lRows, "Departures", "102 - Garden") + Array.FindIndex(lRows, r => r.Contains("Departures"))][lTom]);
            Assert.Equal(new[] { "102", "Garden" }, lRows.Last().Take(2));

            // At a time of day, Tom, whose room only has a departure, keeps his column, and more
            // stay-overs than products are all listed.
            for (int lID = 5; lID <= 7; lID++)
                AddReservation(lID, 4, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), 2);
            lReport = new HouseKeepingSummarised().HouseKeepingSummarisedReport(new DateTime(2024, 3, 2, 10, 0, 0), true, true, true, true, false);

            Assert.Contains("Tom Brown", lReport.Sections[0].Columns.Select(c => c.Text));
            // Reservations 1, 5, 6 and 7 stay over in room 101 and reservation 4 arrives there,
            // which gives five rows with that label.
            Assert.Equal(5, Texts(lReport).Count(r => r.Contains("101 - Sea view")));
        }

        [Fact]
        public void UserTracking_GivesOnePagePerListFilteredByTheEmployee()
        {
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Title, Firstname, Lastname) VALUES (1, 'Mrs', 'Anna', 'Smith')");
            // Reservation 1 is made by user 1 with rate name 1 and account 1; reservation 2 is
            // made by user 2 with neither.
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID, RateNameID, UserID, Other_AccountID)" +
                                 " VALUES (1, 1, 4, @p0, @p1, 2, @p0, 1, 1, 1, 1, 1), (2, 1, 5, @p0, @p1, 1, @p0, 1, 1, NULL, 2, NULL)", new DateTime(2024, 3, 1), new DateTime(2024, 3, 3));
            // Transactions 1 and 3 belong to user 1 and transaction 2 to user 2; transaction 3 has
            // ReservationID 0.
            TestDatabase.Execute("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, AccountID, Comments, Amount, Tax1, DateEffective, DateCreated, VenueID, UserID)" +
                                 " VALUES (1, 1, 7, 1, 'Breakfast', 95, 12.39, @p0, @p0, 1, 1), (2, 2, 7, NULL, 'Breakfast', 50, 6.52, @p0, @p0, 1, 2)," +
                                 " (3, 0, 6, NULL, 'Newspaper', 20, 2.61, @p0, @p0, 1, 1)", new DateTime(2024, 3, 2, 8, 0, 0));

            Report lReport = new UserTracking().UserTrackingReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2), 1, true, true, false, false);

            Assert.Equal(new[] { "New Reservations", "New Transactions" }, lReport.Pages.Select(p => p.Name));
            string[][] lReservations = Texts(lReport.Pages[0].Sections);
            // Reservation 1's row holds its rate name, its account and the creating user.
            // Reservation 2, made by user 2, must be absent.
            Assert.Equal(new[] { "1", "101", "Sea view", "Smith Anna", "01/03/2024", "03/03/2024", "2", "0", "Rack", "Acme Travel", "Guest", "Doe Jane" },
                         Assert.Single(lReservations, r => r[0] == "1"));
            Assert.DoesNotContain(lReservations, r => r[0] == "2");
            string[][] lTransactions = Texts(lReport.Pages[1].Sections);
            // Only one Breakfast row remains, user 1's, so user 2's transaction is filtered out.
            // That row names reservation 1's account and guest.
            string[] lTransaction = Assert.Single(lTransactions, r => r.Contains("Breakfast"));
            Assert.Contains("Acme Travel", lTransaction);
            Assert.Contains("Mrs Smith", lTransaction);
            // A transaction on no reservation names no guest.
            Assert.DoesNotContain("Mrs Smith", Assert.Single(lTransactions, r => r.Contains("Newspaper")));
        }
    }
}
