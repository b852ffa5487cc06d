using System;
using System.Collections.Generic;
using System.Data;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils
{
    public static class SdhDebtor
    {
        /// <summary>
        /// Each debtor's balance at the end of pDate, from the active venue's transactions that are
        /// not reversed: charges add to it, payments and (with pInclExpenses) expenses take from it.
        /// A transaction on an invoice that is not cancelled and was created by the end of pDate is
        /// aged from the invoice's creation date, any other from its effective date: under 30 days
        /// current, then 30, 60, 90 and 120 days. A debtor is an account, or with pInclGuests a reservation without one.
        /// pExcludeDeposits leaves out payments whose payment type is a deposit, and without
        /// pInclRetainCredit debtors in credit are left out.
        /// </summary>
        public static List<DebtorAgeing> GetDebtorAgeingAnalysis(bool pInclGuests, DateTime pDate, bool pInclExpenses, bool pExcludeDeposits, bool pInclRetainCredit)
        {
            string lAccounts = GarletorCache.GetSharedTableName("SdAccounts"), lContacts = GarletorCache.GetSharedTableName("SdContacts");
            DataTable lTable = GarletorCache.Load(
                "SELECT T.AccountID, T.ReservationID, T.Amount, T.PaymentTypeID, T.ExpenseTypeID, T.DateEffective," +
                " (SELECT MIN(I.DateCreated) FROM SxInvoiceTransaction X INNER JOIN SdInvoices I ON I.InvoiceID = X.InvoiceID" +
                " WHERE X.TransactionID = T.TransactionID AND X.IsCancelled = 0 AND I.IsCancelled = 0 AND I.DateCreated < @DateEnd)," +
                " (SELECT P.IsDeposit FROM GarletorPaymentTypes P WHERE P.PaymentTypeID = T.PaymentTypeID)," +
                " A.Name, C.Firstname + ' ' + C.Lastname" +
                " FROM SdTransactions T LEFT OUTER JOIN " + lAccounts + " A ON A.AccountID = T.AccountID" +
                " LEFT OUTER JOIN SdReservations R ON R.ReservationID = T.ReservationID LEFT OUTER JOIN " + lContacts + " C ON C.ContactID = R.ContactID" +
                " WHERE T.VenueID = @VenueID AND T.Cancel_TransactionID IS NULL AND T.DateEffective < @DateEnd",
                new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = GarletorCache.ActiveVenue.VenueID },
                new DBParam { Name = "@DateEnd", DBType = DbType.DateTime, Value = pDate.Date.AddDays(1) });

            Dictionary<string, DebtorAgeing> lDebtors = new Dictionary<string, DebtorAgeing>();
            foreach (DataRow lRow in lTable.Rows)
            {
                int lAccountID = Utils.SQLObjectGetId(lRow[0]), lReservationID = Utils.SQLObjectGetId(lRow[1]);
                bool lIsPayment = Utils.SQLObjectGetId(lRow[3]) > 0, lIsExpense = Utils.SQLObjectGetId(lRow[4]) > 0;
                if ((lAccountID <= 0 && (!pInclGuests || lReservationID <= 0)) || (lIsExpense && !pInclExpenses) ||
                    (lIsPayment && pExcludeDeposits && Utils.SQLGetObjectBoolean(lRow[7])))
                    continue;

                string lKey = lAccountID > 0 ? "A" + lAccountID : "R" + lReservationID;
                DebtorAgeing lDebtor;
                if (!lDebtors.TryGetValue(lKey, out lDebtor))
                    lDebtor = new DebtorAgeing { accountID = lAccountID > 0 ? lAccountID : -1, reservationID = lReservationID,
                                                 debtorName = Utils.SQLObjectGetString(lRow[lAccountID > 0 ? 8 : 9]) };

                decimal lAmount = (lIsPayment || lIsExpense ? -1 : 1) * Utils.SQLObjectGetDecimal(lRow[2]);
                DateTime lAgedFrom = lRow[6] == DBNull.Value ? Utils.SQLObjectGetDateTime(lRow[5]) : Utils.SQLObjectGetDateTime(lRow[6]);
                int lDays = (pDate.Date - lAgedFrom.Date).Days;
                if (lDays < 30) lDebtor.current += lAmount;
                else if (lDays < 60) lDebtor.days30 += lAmount;
                else if (lDays < 90) lDebtor.days60 += lAmount;
                else if (lDays < 120) lDebtor.days90 += lAmount;
                else lDebtor.days120 += lAmount;
                lDebtor.balance += lAmount;
                lDebtors[lKey] = lDebtor;
            }

            List<DebtorAgeing> lResult = new List<DebtorAgeing>();
            foreach (DebtorAgeing lDebtor in lDebtors.Values)
                if (pInclRetainCredit || lDebtor.balance >= 0)
                    lResult.Add(lDebtor);
            lResult.Sort((a, b) => string.Compare(a.debtorName, b.debtorName, StringComparison.CurrentCultureIgnoreCase));
            return lResult;
        }
    }
}
