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
    }
}
