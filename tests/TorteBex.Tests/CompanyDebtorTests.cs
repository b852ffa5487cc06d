/*
 * Checks the company, commission and debtor reports against a fresh test database that each test
 * fills through two helpers. AddTransaction writes one ledger row and AddInvoice then links rows
 * to an invoice, so the transactions must exist first. Most tests turn the report into rows of
 * cell texts with Texts and pick rows by their first cell. The expected account names Acme Travel
 * and Bolt Tours for accounts 1 and 2, and the user name in the cancellation line, come from the
 * data that TestDatabase.Create seeds, not from these inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarletorUtils;
using GarletorUtils.Structs;
using TorteBex.Companies;
using TorteBex.Debtors;
using Xunit;
using static TorteBex.Tests.ReportTexts;

namespace TorteBex.Tests
{
    public class CompanyDebtorTests
    {
        /// <summary>
        /// As-at or end date shared by most tests; charges dated after it must not count, as the
        /// GetDebtorAgeingAnalysis test checks with a charge one day later.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 6, 30);

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a rebuilt database
        /// holding contact 1 and reservation 1, which runs from 10 to 12 May 2024 and was created
        /// on its arrival day.
        /// </summary>
        public CompanyDebtorTests()
        {
            TestDatabase.Create();
            TestDatabase.Execute("INSERT INTO SdContacts (ContactID, Firstname, Lastname) VALUES (1, 'Anna', 'Smith')");
            TestDatabase.Execute("INSERT INTO SdReservations (ReservationID, ContactID, ProductID, DateArrival, DateDepart, DateCreated, VenueID, ReservationStatusID, Agent_AccountID)" +
                                 " VALUES (1, 1, 4, @p0, @p1, @p0, 1, 4, 1)", new DateTime(2024, 5, 10), new DateTime(2024, 5, 12));
        }

        /// <summary>A transaction of the kind the named column gives (ProductID, PaymentTypeID or ExpenseTypeID).</summary>
        private static void AddTransaction(int pID, int? pAccountID, int? pReservationID, string pKind, int pKindID, decimal pAmount, DateTime pDate,
                                           string pComments = "", bool pCommissionPaid = false, int? pCancelID = null)
        {
            // The kind column name is joined into the SQL text, while every value goes in as a
            // parameter. The effective, created and bank dates all take pDate, and IsIncome is
            // true only for ProductID rows.
            TestDatabase.Execute("INSERT INTO SdTransactions (TransactionID, AccountID, ReservationID, " + pKind + ", Amount, Tax1, DateEffective, DateCreated, BankDate, VenueID," +
                                 " Comments, IsIncome, CommissionPaid, Cancel_TransactionID, UserID) VALUES (@p0, @p1, @p2, @p3, @p4, 0, @p5, @p5, @p5, 1, @p6, @p7, @p8, @p9, 1)",
                                 pID, pAccountID, pReservationID, pKindID, pAmount, pDate, pComments, pKind == "ProductID", pCommissionPaid, pCancelID);
        }

        /// <summary>
        /// A cancelled invoice gets a cancel date one day after creation, cancelling user 2 and the
        /// reason "Wrong account". Uncancelled invoices leave all three null.
        /// </summary>
        private static void AddInvoice(int pInvoiceID, int pAccountID, DateTime pCreated, bool pCancelled, params int[] pTransactionIDs)
        {
            TestDatabase.Execute("INSERT INTO SdInvoices (InvoiceID, AccountID, Comments, DateCreated, IssueDate, UserID, IsCancelled, CancelDate, Cancel_UserID, CancelReason)" +
                                 " VALUES (@p0, @p1, 'June stay', @p2, @p2, 1, @p3, @p4, 2, @p5)", pInvoiceID, pAccountID, pCreated, pCancelled,
                                 pCancelled ? (object)pCreated.AddDays(1) : null, pCancelled ? "Wrong account" : null);
            // Each link copies its Amount from the stored transaction, so a transaction ID with no
            // row adds no link.
            foreach (int lID in pTransactionIDs)
                TestDatabase.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) SELECT @p0, TransactionID, Amount, @p1 FROM SdTransactions WHERE TransactionID = @p2",
                                     pInvoiceID, pCancelled, lID);
        }

        [Fact]
        public void AgentRates_ListsEachAgentsCommissionPerNamedRate()
        {
            // The second rate row is for account 2 with rate name 9, and the single expected row
            // shows it is not listed. Only account 1's 12.5 under "Rack" is.
            TestDatabase.Execute("INSERT INTO GarletorAccountRates (AccountID, RateNameID, Commission) VALUES (1, 1, 12.5), (2, 9, 5)");

            string[][] lRows = Texts(new AgentRates().GetAgentRatesReport());

            Assert.Equal(new[] { "Acme Travel", "Rack", "12.5" }, Assert.Single(lRows));
        }

        [Fact]
        public void ActiveCompanyInvoices_HandsOnEachInvoicesLinesAndTotal()
        {
            // Invoice 1 gathers charges 1 and 2, so its total is 100 + 50 = 150. Invoice 2 belongs
            // to account 3, which the report must leave out.
            AddTransaction(1, 1, 1, "ProductID", 4, 100, new DateTime(2024, 6, 2), "Room 101");
            AddTransaction(2, 1, 1, "ProductID", 7, 50, new DateTime(2024, 6, 2), "Breakfast");
            AddTransaction(3, 3, null, "ProductID", 4, 80, new DateTime(2024, 6, 2), "Group room");
            AddInvoice(1, 1, new DateTime(2024, 6, 3), false, 1, 2);
            AddInvoice(2, 3, new DateTime(2024, 6, 3), false, 3);

            ActiveCompanyInvoices lInvoices = new ActiveCompanyInvoices();
            Assert.True(lInvoices.Generate(new DateTime(2024, 6, 1), Day, true));

            string[][] lRows = Texts(lInvoices.Report);
            Assert.Contains(lRows, r => r[0] == "Invoice No. 1");
            Assert.Contains(lRows, r => r[0] == "Breakfast" && r[1] == "R 50.00");
            Assert.Equal("R 150.00", lRows.Single(r => r[0] == "Total")[1]);
            Assert.DoesNotContain(lRows, r => r[0] == "Invoice No. 2");
        }

        [Fact]
        public void CancelledCompanyInvoices_GivesTheCancellationByCancelDate()
        {
            AddTransaction(1, 1, 1, "ProductID", 4, 100, new DateTime(2024, 6, 2), "Room 101");
            AddInvoice(1, 1, new DateTime(2024, 6, 3), true, 1);

            // The range starts on 4 June, the cancel date, rather than on 3 June, the creation
            // date. The invoice must still be found, so the report filters on the cancellation
            // date.
            string[][] lRows = Texts(new CancelledCompanyInvoices().GetCancelledCompanyInvoicesReport(new DateTime(2024, 6, 4), Day, 3));

            Assert.Contains(lRows, r => r[0] == "Cancelled on : 04/06/2024 - By: Tom Brown - Reason: Wrong account");
            Assert.Equal("R 100.00", lRows.Single(r => r[0] == "Room 101")[1]);
        }

        [Fact]
        public void CommissionsOutstanding_ListsAnUnpaidCommissionUntilItIsPaid()
        {
            AddTransaction(1, 1, 1, "ExpenseTypeID", 2, 30, new DateTime(2024, 5, 12));

            Assert.Contains(Texts(new CommissionsOutstanding().GetCommissionsOutstandingReport()), r => r[0] == "Acme Travel");
            // Marking every commission as paid must remove account 1 from the report on the next
            // run.
            TestDatabase.Execute("UPDATE SdTransactions SET CommissionPaid = 1");
            Assert.DoesNotContain(Texts(new CommissionsOutstanding().GetCommissionsOutstandingReport()), r => r[0] == "Acme Travel");
        }

        [Fact]
        public void CommissionsPaid_ListsAPaidCommissionAndTotalsIt()
        {
            // Only transaction 1 is flagged as paid. Column 8 is expected to carry the reservation
            // guest's name, and the Totals row's column 10 holds only the paid 30.
            AddTransaction(1, 1, 1, "ExpenseTypeID", 2, 30, new DateTime(2024, 5, 12), "", true);
            AddTransaction(2, 2, 1, "ExpenseTypeID", 2, 20, new DateTime(2024, 5, 12));

            string[][] lRows = Texts(new CommissionsPaid().GetCommissionsPaidReport());

            Assert.Equal("Anna Smith", lRows.Single(r => r[0] == "Acme Travel")[8]);
            Assert.DoesNotContain(lRows, r => r[0] == "Bolt Tours");
            Assert.Equal("R 30.00", lRows.Single(r => r[0] == "Totals")[10]);
        }

        [Fact]
        public void PaymentsReceivedFromCompanies_GroupsTheRangesPaymentsByPaymentType()
        {
            // Only payment 1 qualifies: payment 2 lies after the range end and payment 3 belongs
            // to account 3. The expected first section header for payment type 2 is "EFT", and no
            // "Cash" group may appear.
            AddTransaction(1, 1, null, "PaymentTypeID", 2, 500, new DateTime(2024, 6, 10), "Invoice 1");
            AddTransaction(2, 1, null, "PaymentTypeID", 2, 70, new DateTime(2024, 7, 10), "Too late");
            AddTransaction(3, 3, null, "PaymentTypeID", 1, 90, new DateTime(2024, 6, 10), "Own group");

            Report lReport = new PaymentsReceivedFromCompanies().GetCompaniesPaymentsReceivedReport(false, new DateTime(2024, 6, 1), Day, new List<SdlUtils.Structs.TypeStruct>());

            Assert.Equal("EFT", lReport.Sections[0].Columns[0].Text);
            string[][] lRows = Texts(lReport);
            Assert.Contains(lRows, r => r.Contains("Invoice 1") && r.Contains("R 500.00"));
            Assert.DoesNotContain(lRows, r => r.Contains("Too late") || r.Contains("Own group") || r.Contains("Cash"));
            Assert.Equal("R 500.00", lRows.Single(r => r.Contains("Grand Total"))[6]);
        }

        [Fact]
        public void AgedAnalysis_AgesAnInvoiceFromItsCreationDate()
        {
            // The 200 charge is invoiced on 16 May and aged on 30 June, so it lands in the fourth
            // amount column. The 50 payment of 20 June lands in the fifth, giving a balance of 200
            // - 50 = 150.
            AddTransaction(1, 1, 1, "ProductID", 4, 200, new DateTime(2024, 5, 12));
            AddInvoice(1, 1, new DateTime(2024, 5, 16), false, 1);
            AddTransaction(2, 1, null, "PaymentTypeID", 2, 50, new DateTime(2024, 6, 20));
            // A charge with no account but with reservation 1 is listed under the guest as "Anna
            // Smith (1)", in the fifth column.
            AddTransaction(3, null, 1, "ProductID", 7, 40, new DateTime(2024, 6, 1));

            string[][] lRows = Texts(new AgedAnalysis().AgedAnalysisReport(Day, false, false, false, true, false, false));

            Assert.Equal(new[] { "Acme Travel", "R 0.00", "R 0.00", "R 0.00", "R 200.00", "-R 50.00", "R 150.00" }, lRows.Single(r => r[0] == "Acme Travel"));
            Assert.Equal(new[] { "Anna Smith (1)", "R 0.00", "R 0.00", "R 0.00", "R 0.00", "R 40.00", "R 40.00" }, lRows.Single(r => r[0].StartsWith("Anna")));
            // The last row totals both debtors: fifth column -50 + 40 = -10, balance 200 - 10 =
            // 190.
            Assert.Equal(new[] { "R 0.00", "R 0.00", "R 0.00", "R 200.00", "-R 10.00", "R 190.00" }, lRows.Last().Skip(1));

            // On the as-at date the charge was on no invoice yet, so its effective date ages it.
            TestDatabase.Execute("INSERT INTO SdAccounts (AccountID, Name, AccountTypeID) VALUES (4, 'Juniper Travel', 3)");
            // Charged on 10 June and invoiced on 20 August; as at 1 August it is aged from 10
            // June, which still falls in the fourth column.
            AddTransaction(4, 4, null, "ProductID", 4, 400, new DateTime(2024, 6, 10));
            AddInvoice(2, 4, new DateTime(2024, 8, 20), false, 4);
            lRows = Texts(new AgedAnalysis().AgedAnalysisReport(new DateTime(2024, 8, 1), false, false, false, true, false, false));
            Assert.Equal(new[] { "Juniper Travel", "R 0.00", "R 0.00", "R 0.00", "R 400.00", "R 0.00", "R 400.00" }, lRows.Single(r => r[0] == "Juniper Travel"));
        }

        [Fact]
        public void CreditBalances_ListsOnlyTheDebtorsInCredit()
        {
            // Account 2 nets 100 - 180 = -80 and is listed. Account 1 owes 200 and is left out.
            AddTransaction(1, 1, null, "ProductID", 4, 200, new DateTime(2024, 6, 12));
            AddTransaction(2, 2, null, "ProductID", 4, 100, new DateTime(2024, 6, 12));
            AddTransaction(3, 2, null, "PaymentTypeID", 2, 180, new DateTime(2024, 6, 20));

            string[][] lRows = Texts(new CreditBalances().CreditBalancesReport(Day));

            Assert.Equal("-R 80.00", lRows.Single(r => r[0] == "Bolt Tours")[6]);
            Assert.DoesNotContain(lRows, r => r[0] == "Acme Travel");
        }

        [Fact]
        public void AgedAnalysisAndCreditBalances_WithNoDebtorsGiveTheirHeaderAndNilTotals()
        {
            // With no transactions the report still ends with a totals row of six nil amounts.
            Assert.Equal(Enumerable.Repeat("R 0.00", 6), Texts(new AgedAnalysis().AgedAnalysisReport(Day, false, false, false, true, false, false)).Last().Skip(1));
            Assert.Equal("Debtor Name", new CreditBalances().CreditBalancesReport(Day).Sections[0].Columns[0].Text);
        }

        [Fact]
        public void GetDebtorAgeingAnalysis_HonoursTheExpenseDepositAndRetainedCreditFlags()
        {
            // Worked through for account 1 at Day: 100 charge, 30 payment of type 3, and 10
            // expense. Transaction 4 carries a cancel link and the 5 charge is dated after Day, so
            // neither counts. Transaction 7 belongs to a reservation only.
            AddTransaction(1, 1, null, "ProductID", 4, 100, new DateTime(2024, 6, 12));
            AddTransaction(2, 1, null, "ExpenseTypeID", 2, 10, new DateTime(2024, 6, 12));
            AddTransaction(3, 1, null, "PaymentTypeID", 3, 30, new DateTime(2024, 6, 12));
            AddTransaction(4, 1, null, "ProductID", 4, 999, new DateTime(2024, 6, 12), "Reversed", false, 5);
            AddTransaction(5, 2, null, "PaymentTypeID", 2, 60, new DateTime(2024, 6, 12));
            AddTransaction(6, 1, null, "ProductID", 4, 5, Day.AddDays(1));
            AddTransaction(7, null, 1, "ProductID", 7, 40, new DateTime(2024, 6, 1));

            Func<bool, bool, bool, List<DebtorAgeing>> lAgeing = (pExpenses, pExcludeDeposits, pRetainCredit) => SdhDebtor.GetDebtorAgeingAnalysis(false, Day, pExpenses, pExcludeDeposits, pRetainCredit);
            // Default flags give 100 - 30 = 70. Including expenses gives 100 - 30 - 10 = 60.
            // Setting the exclude-deposits flag drops the type 3 payment, giving 100.
            Assert.Equal(70m, lAgeing(false, false, true).Single(d => d.accountID == 1).balance);
            Assert.Equal(60m, lAgeing(true, false, true).Single(d => d.accountID == 1).balance);
            Assert.Equal(100m, lAgeing(false, true, true).Single(d => d.accountID == 1).balance);
            // Account 2's -60 credit appears only when the last flag retains credit balances.
            // Reservation-only charges never appear in this list.
            Assert.Equal(-60m, lAgeing(false, false, true).Single(d => d.accountID == 2).balance);
            Assert.DoesNotContain(lAgeing(false, false, false), d => d.accountID == 2);
            Assert.DoesNotContain(lAgeing(false, false, true), d => d.reservationID == 1);
        }

        [Fact]
        public void AllUninvoicedTransactions_ListsChargesThatAreOnNoInvoice()
        {
            // Only transaction 1 is linked to invoice 1, so only the breakfast charge stays
            // uninvoiced. Its product name is expected as "Breakfast - Buffet".
            AddTransaction(1, 1, 1, "ProductID", 4, 100, new DateTime(2024, 6, 2), "On invoice");
            AddTransaction(2, 1, 1, "ProductID", 7, 50, new DateTime(2024, 6, 2), "Not invoiced");
            AddInvoice(1, 1, new DateTime(2024, 6, 3), false, 1);

            string[][] lRows = Texts(new AllUninvoicedTransactions().AllUninvoicedTransactionsReport(new DateTime(2024, 6, 1), Day, true, false, false));

            Assert.Contains(lRows, r => r.Contains("Not invoiced") && r.Contains("Breakfast - Buffet"));
            Assert.DoesNotContain(lRows, r => r.Contains("On invoice"));
        }
    }
}
