using System;
using System.Linq;
using TorteBex.FrontDesk;
using Xunit;

namespace TorteBex.Tests
{
    public class FrontDeskTests
    {
        public FrontDeskTests()
        {
            TestDatabase.Create();
        }

        private static string[][] Texts(Report pReport)
        {
            return pReport.Sections.SelectMany(s => s.Rows).Select(r => r.Cells.Select(c => c.Text).ToArray()).ToArray();
        }

        [Fact]
        public void ArrivalsDeparturesCustom_ListsTheArrivalsWithGuestAndPaxAndTotalsThem()
        {
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, TelNumberCell) VALUES (1, 'Anna', 'Smith', '082 555 0101')");
            TestDatabase.Execute("INSERT INTO GarletorProducts (ProductID, Name) VALUES (4, '101')");
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, Child1, Child2, DateCreated, VenueID, ReservationStatusID)" +
                                 " VALUES (1, 1, 4, @p0, @p1, 2, 1, 1, @p0, 1, 1)", new DateTime(2024, 3, 1), new DateTime(2024, 3, 4));
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID)" +
                                 " VALUES (2, 1, 4, @p0, @p1, 3, @p0, 1, 1)", new DateTime(2024, 2, 27), new DateTime(2024, 3, 1));

            Report lReport = new ArrivalsDeparturesCustom().ArrivalsDeparturesCustomReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 1), false, true, false);

            string[][] lRows = Texts(lReport);
            Assert.Equal("Arrivals", lReport.Sections[0].Columns[0].Text);
            string[] lArrival = Assert.Single(lRows, r => r.Contains("Anna Smith"));
            Assert.Equal(new[] { "01/03/2024", "04/03/2024", "101", "Anna Smith", "082 555 0101", "2", "2" }, lArrival.Take(7));
            Assert.Equal(new[] { "Totals", "2", "2" }, lRows.Single(r => r.Contains("Totals")).Skip(4).Take(3));
            Assert.DoesNotContain(lRows, r => r.Contains("27/02/2024"));
        }

        [Fact]
        public void ArrivalsDeparturesCustom_PutsAnEmptySectionsTotalsUnderItsHeader()
        {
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
            foreach (int lID in new[] { 1, 2, 3 })
                TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, DateArrival, DateDepart, Adults, DateCreated, VenueID, ReservationStatusID, ReferalID, IsActive, CancelDate, CancelReason)" +
                                     " VALUES (@p0, 1, @p1, @p2, 2, @p1, 1, @p3, 1, @p4, @p5, @p6)", lID, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3),
                                     lID == 3 ? 4 : 1, lID == 2 ? 0 : 1, lID == 2 ? (object)new DateTime(2024, 3, 2) : null, lID == 2 ? "Flight cancelled" : null);

            Report lReport = new BookingsAndCancellations().BookingsAndCancellationsReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), false);

            string[][] lRows = Texts(lReport);
            int lCancellations = Array.FindIndex(lRows, r => r.Contains("Cancellations"));
            Assert.True(lCancellations > 0);
            Assert.Contains(lRows.Skip(lCancellations), r => r.Contains("Flight cancelled"));
            Assert.DoesNotContain(lRows.Take(lCancellations), r => r.Contains("Flight cancelled"));
            Assert.Equal(2, lRows.Take(lCancellations).Count(r => r.Contains("Website")));
        }
    }
}
