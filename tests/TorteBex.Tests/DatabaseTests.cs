/*
 * Checks the database helper and several front-desk reports against a freshly created test
 * database. Two helpers insert contacts, with a generated email address, and reservations, whose
 * creation date is their arrival date. Each test fills only the rows it needs and then reads cell
 * texts from the report's sections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarletorUtils.Structs;
using TorteBex.Contact_And_Accounts;
using TorteBex.FrontDesk;
using Xunit;

namespace TorteBex.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            TestDatabase.Create();
        }

        private static void AddContact(int pID, string pFirst, string pLast, DateTime? pBirth, DateTime? pAnniversary)
        {
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname, Birthdate, AnniversaryDate, EmailAddress) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                                 pID, pFirst, pLast, pBirth, pAnniversary, pFirst.ToLower() + "@example.com");
        }

        private static void AddReservation(int pID, int pContactID, DateTime pArrive, DateTime pDepart, int pAdults, int pChildren, int? pGroupID, string pGroupName, int pProductID = 0)
        {
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, Adults, Child1, Group_ReservationID, GroupName, DateCreated, VenueID)" +
                                 " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p3, 1)",
                                 pID, pContactID, pProductID, pArrive, pDepart, pAdults, pChildren, pGroupID, pGroupName);
        }

        [Fact]
        public void HelperClass_RunsSqlWithParameters_AndTreatsBadSqlAsTheCodeSays()
        {
            AddContact(1, "Anna", "Smith", new DateTime(1980, 3, 10), null);
            AddContact(2, "Ben", "Jones", new DateTime(1975, 8, 1), null);
            // The parameter name given here must match the @Start placeholder in the SQL passed to
            // GetDataSet2.
            var lParameters = new List<DBParam> { new DBParam { Name = "@Start", DBType = DbType.DateTime, Value = new DateTime(1980, 1, 1) } };

            DataTable lTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2("SELECT Firstname + ' ' + Lastname FROM SdContacts WHERE Birthdate >= @Start", lParameters));
            // Only Anna's 1980 birthdate is on or after 1 January 1980, so one row comes back.
            Assert.Equal("Anna Smith", Assert.Single(lTable.Rows.Cast<DataRow>())[0]);
            Assert.Equal(2, HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT TOP 5 ContactID FROM SdContacts (NOLOCK)", "")).Rows.Count);

            // Assert.Throws needs the exact type, so both query methods are expected to raise a
            // plain Exception for bad SQL. GetDataSetTable of null gives an empty table, not an
            // error.
            Assert.Throws<Exception>(() => HelperClass.GetDataSet2("SELECT FROM WHERE", lParameters));
            Assert.Empty(HelperClass.GetDataSetTable(null).Rows);
            Assert.Throws<Exception>(() => HelperClass.GetDataSet1("SELECT Nothing FROM NoSuchTable", ""));
        }

        [Fact]
        public void BirthdayAnniversary_ListsOnlyTheDatesInTheRange()
        {
            AddContact(1, "Anna", "Smith", new DateTime(1981, 3, 1), new DateTime(2001, 3, 20));
            AddContact(2, "Ben", "Jones", new DateTime(1980, 5, 10), new DateTime(2001, 7, 1));
            AddContact(3, "Cara", "Brown", new DateTime(1980, 1, 5), new DateTime(2001, 1, 11));

            // A birthday on the range's first day counts although 2024 is a leap year and 1981 is not.
            Report lReport = new BirthdayAnniversary().BirthdayAnniversaryReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), true, true);

            // Both flags are set, so there are two sections: birthdays first, anniversaries
            // second.
            Assert.Equal(2, lReport.Sections.Count);
            Report.Row lBirthday = Assert.Single(lReport.Sections[0].Rows);
            // The age is worked out for the range year: 2024 - 1981 = 43. The anniversary count
            // below is 2024 - 2001 = 23.
            Assert.Equal(new[] { "Anna Smith", "43" }, new[] { lBirthday.Cells[0].Text, lBirthday.Cells[2].Text });
            Assert.Equal(Report.EntityTypeEnum.Contact, lBirthday.EntityEnum);
            // Each row is tagged with its contact ID and entity type so it can lead to the
            // contact.
            Assert.Equal(1, lBirthday.Tag);
            Report.Row lAnniversary = Assert.Single(lReport.Sections[1].Rows);
            // The anniversary row shows the original date, not its 2024 date.
            Assert.Equal(new DateTime(2001, 3, 20).ToShortDateString(), lAnniversary.Cells[1].Text);
            Assert.Equal("23", lAnniversary.Cells[2].Text);

            // A range over the year end finds the January birthday, and not the anniversary on the day after it.
            lReport = new BirthdayAnniversary().BirthdayAnniversaryReport(new DateTime(2024, 12, 15), new DateTime(2025, 1, 10), true, true);

            Assert.Equal("Cara Brown", Assert.Single(lReport.Sections[0].Rows).Cells[0].Text);
            // Cara's anniversary on 11 January is one day past the 10 January end, so none is
            // listed.
            Assert.Empty(lReport.Sections[1].Rows);
        }

        [Fact]
        public void TestReport_ListsTheBirthdaysAndAnniversariesOfItsWindow()
        {
            // Anna's birthday is today and her anniversary is five days ahead. Ben has only an
            // anniversary, two months ahead, and Cara has neither date.
            AddContact(1, "Anna", "Smith", DateTime.Today.AddYears(-30), DateTime.Today.AddDays(5).AddYears(-10));
            AddContact(2, "Ben", "Jones", null, DateTime.Today.AddMonths(2).AddYears(-10));
            AddContact(3, "Cara", "Brown", null, null);

            Report lReport = new TestReport().GetTestReport(DateTime.Today, DateTime.Today);

            // The window runs from a year back to a month ahead, so today's birthday and last year's
            // anniversary two months on are in it.
            Assert.Equal("Anna Smith", Assert.Single(lReport.Sections[0].Rows).Cells[0].Text);
            Assert.Equal(new[] { "Anna Smith", "Ben Jones" }, lReport.Sections[1].Rows.Select(r => r.Cells[0].Text).OrderBy(t => t));
            // The report carries one page, named "Anniversaries".
            Assert.Equal("Anniversaries", Assert.Single(lReport.Pages).Name);
        }

        [Fact]
        public void GuestOnlineComments_ListsTheCommentsOfTheRangeWithGuestAndRoom()
        {
            AddContact(1, "Anna", "Smith", null, null);
            // Reservation 10 uses product 4, which the report shows as "101 - Sea view" from the
            // seeded data.
            AddReservation(10, 1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), 2, 0, null, null, 4);
            TestDatabase.Execute("INSERT INTO GuestOnlineComments (DateCreated, ContactID, ReservationID, Comments) VALUES (@p0, 1, 10, 'Lovely stay')", new DateTime(2024, 3, 2, 9, 30, 0));
            // Created in April, outside the March range, so it must not be listed.
            TestDatabase.Execute("INSERT INTO GuestOnlineComments (DateCreated, ContactID, ReservationID, Comments) VALUES (@p0, 1, 10, 'Too late')", new DateTime(2024, 4, 2));

            Report lReport = new GuestOnlineComments().GuestOnlineCommentsReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

            string[] lTexts = lReport.Sections.SelectMany(s => s.Rows).SelectMany(r => r.Cells).Select(c => c.Text).ToArray();
            Assert.Contains("Anna Smith", lTexts);
            Assert.Contains("101 - Sea view", lTexts);
            Assert.Contains("Lovely stay", lTexts);
            Assert.DoesNotContain("Too late", lTexts);

            // The Created Date column is text, so its dates are written as text, not as serial numbers.
            DateTime lLate = new DateTime(2025, 4, 10, 21, 40, 0), lEarly = new DateTime(2025, 4, 9, 8, 15, 0);
            TestDatabase.Execute("INSERT INTO GuestOnlineComments (DateCreated, ContactID, ReservationID, Comments) VALUES (@p0, 1, 10, 'Late'), (@p1, 1, 10, 'Early')", lLate, lEarly);
            lReport = new GuestOnlineComments().GuestOnlineCommentsReport(new DateTime(2025, 4, 9), new DateTime(2025, 4, 11));
            // The filter skips blank rows and column-header rows by the fifth cell. The later
            // comment is expected first, so rows run newest first.
            Assert.Equal(new[] { lLate.ToString(), lEarly.ToString() }, lReport.Sections.SelectMany(s => s.Rows).Where(r => r.Cells[4].Text.Length > 0 && r.Cells[4].Text != "Comments").Select(r => r.Cells[0].Text));
        }

        [Fact]
        public void GroupPaxList_GivesEachDaysPaxAndRoomNightsPerGroup()
        {
            // Contact 0 is used because this report needs no guest. The departure day is not a
            // night, so reservation 1 counts on 1 and 2 March and reservation 2 only on 2 March.
            AddReservation(1, 0, new DateTime(2024, 3, 1), new DateTime(2024, 3, 3), 2, 1, 1, "Choir");
            AddReservation(2, 0, new DateTime(2024, 3, 2), new DateTime(2024, 3, 3), 1, 0, 1, "Choir");
            AddReservation(3, 0, new DateTime(2024, 3, 1), new DateTime(2024, 3, 2), 2, 0, null, null);

            Report lReport = new GroupPaxList().GroupPaxListReport(new DateTime(2024, 3, 1), new DateTime(2024, 3, 3));

            string[][] lRows = lReport.Sections[0].Rows.Select(r => r.Cells.Select(c => c.Text).ToArray()).ToArray();
            // On 1 March the Choir has 2 + 1 = 3 pax in 1 room. The next row repeats 3 and 1 with
            // no group name, so the ungrouped reservation 3 adds nothing.
            Assert.Equal(new[] { "01/03/2024", "Choir", "3", "1" }, lRows[0]);
            Assert.Equal(new[] { "01/03/2024", "", "3", "1" }, lRows[1]);
            // On 2 March reservations 1 and 2 give 3 + 1 = 4 pax in 2 rooms. The totals row sums
            // the days: 3 + 4 = 7 pax and 1 + 2 = 3 rooms.
            Assert.Equal(new[] { "02/03/2024", "Choir", "4", "2" }, lRows[3]);
            Assert.Equal(new[] { "", "Totals :", "7", "3" }, lRows.Last());
        }
    }
}
