/*
 * Lists transactions that no current invoice covers, on one worksheet, and converts the sheet into
 * a Report. There are up to three sections: charges, expenses and payments.
 * AllUninvoicedTransactionsReport creates the worksheet and hands off to printUninvoicedTrans. For
 * each selected section that method writes headers through printUninvoicedHeader and fills rows
 * through UninvoicedTransactions. It then ends the section with printUninvoicedTotals or a "No
 * Values Returned" line. The sections differ only in a sub-select that names the product, expense
 * or payment type and a filter on the matching ID column. The row and column cursors and the two
 * running totals are fields shared by all these methods, and each call leaves them where the next
 * one starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SBase;
using System.Data.SqlTypes;
using DatabaseHandlers;
using GarletorUtils;
using TorteBex.ReportConverter;
using GarletorUtils.Structs;

namespace TorteBex.Debtors
{
    public class AllUninvoicedTransactions
    {
        #region Variables
        /// <summary>
        /// Worksheet that a single report call builds; every section is written into it.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Cursor into the worksheet, 1-based. Each helper treats mRow as the first free row and
        /// leaves it on the next free row.
        /// </summary>
        int mCol, mRow;
        /// <summary>
        /// Tax and amount sums for the current section. UninvoicedTransactions adds to them and
        /// printUninvoicedTotals writes and zeroes them, so every section starts from zero.
        /// </summary>
        decimal mTotalUnInvTax, mTotalUnInvAmount;
        #endregion

        #region Public Methods
        //function to process all uninvoiced transactions
        public Report AllUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            string reportTitle;
            List<string> infoList = new List<string>();

            //string of report filename
            reportTitle = "All Uninvoiced Transactions";

            //report description
            infoList.Add("All Uninvoiced Transactions");
            infoList.Add("This report generates a list of all uninvoiced transactions or any transactions that havent been allocated to a company yet, where the effective date of the transaction falls between a user specified time period.");
            infoList.Add("User is given the option to display charges, expenses or payments, if not all. Transactions recorded on a debtor account as well as reservation transactions are listed.");
            infoList.Add("All transactions are sorted in order of the transactions effective date.");

            mExcelView = new ClosedXML("All Uninvoiced Transactions");

            // Start at the top-left cell; each section is appended below the previous one.
            mRow = 1; mCol = 1;

            printUninvoicedTrans(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
            return Converter.ConvertFromExcel(mExcelView, reportTitle, infoList, pStartDate, pEndDate);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Runs the same query once per selected section, always in the order charges, expenses,
        /// payments. A section whose flag is false writes nothing, so with all three false the
        /// sheet stays empty.
        /// </summary>
        void printUninvoicedTrans(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            // joinString stays empty in every section, so no join text is added to the query.
            string selectString = "";
            string whereString = "";
            string joinString = "";
            string orderString = "";
            string typeString = "";

            // Shared by every section: only transactions tied to an account or a reservation.
            whereString = " AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL) ";
            orderString = " ORDER BY SdTransactions.DateEffective";

            //product type transactions
            if (pCharges)
            {
                // Ends in a comma because the query places it between the guest column and the
                // comments column. It must yield exactly one column, which is read back as column
                // 6.
                selectString = "(SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                // Limits this section to transactions that carry a product.
                typeString = " AND SdTransactions.ProductID IS NOT NULL ";
                printUninvoicedHeader("Charges");

                // Passing false as the last argument means a transaction counts as invoiced only
                // through a link to a non-cancelled invoice.
                if (UninvoicedTransactions(pStartDate, pEndDate, selectString, whereString + typeString, joinString, orderString, false))
                    printUninvoicedTotals();
                else
                {
                    // An empty section gets a message line plus a blank line, which is two rows
                    // just like a totals block.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            //expense type transactions
            if (pExpenses)
            {
                // The expense type name fills column 6 for this section, in the same position as
                // the product name.
                selectString = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                typeString = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";

                printUninvoicedHeader("Expenses");

                if (UninvoicedTransactions(pStartDate, pEndDate, selectString, whereString + typeString, joinString, orderString, false))
                    printUninvoicedTotals();
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            //payment type transactions
            if (pPayments)
            {
                // The payment type name fills column 6 for this section.
                selectString = "(SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                typeString = " AND SdTransactions.PaymentTypeID IS NOT NULL ";

                printUninvoicedHeader("Payments");

                if (UninvoicedTransactions(pStartDate, pEndDate, selectString, whereString + typeString, joinString, orderString, false))
                    printUninvoicedTotals();
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }
        }

        //function to print header of uninvoiced transactions
        void printUninvoicedHeader(string pString)
        {
            // The section title goes bold on the current row, and the column headers go bold on
            // the row below.
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pString);

            // Sets font size 8 and left alignment on all 12 report columns; Tax and Amount are
            // switched to right alignment further down. The settings are reapplied for every
            // section.
            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, HorizontalAlignment.Left);
            }

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            // Column formats: date for effective, arrival and departure; date and time for
            // capture; "0" for the folio number; "@" (text) for the name columns; currency for Tax
            // and Amount.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            // The seventh header is the section name, because that column holds the product,
            // expense or payment type.
            mExcelView.setCellValue(mRow, mCol++, pString);
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");
            // Leaves mRow on the first data row and mCol at 1, which is where
            // UninvoicedTransactions starts writing.
            mRow++;
            mCol = 1;
        }

        //function to get uninvoiced transactions
        bool UninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            // Writes one row per returned transaction starting at mRow, adds tax and amount into
            // the section totals, and returns whether any row was written.
            decimal amount = 0.0m;
            // Saved so the return value can tell whether any rows were added.
            int lStartRow = mRow;
            string query;

            //build the query
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // pEndDate was just moved to 23:59:59 of its own day, so any time of day passed in is
            // dropped and the whole end day passes the <= @EndDate test. Result columns are read
            // by position: 0 effective, 1 created, 2 reservation ID, 3 arrival, 4 departure, 5
            // guest, 6 the section's type name from pSelectStr, 7 comments, 8 account name, 9 tax,
            // 10 amount, 11 user. A transaction is excluded when SxInvoiceTransaction lists it
            // with IsCancelled equal to pIsCancelledInv, when it belongs to another venue than
            // GarletorCache.ActiveVenue, or when Cancel_TransactionID is set.
            query = 
                @"SELECT 
                    SdTransactions.DateEffective, 
                    SdTransactions.DateCreated, 
                    SdTransactions.ReservationID, 
                    (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), 
                    (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), 
                    (SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") +
                    @".Lastname) FROM " + GarletorCache.GetSharedTableName("SdContacts") + 
                    @" WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + 
                    @".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +
                    pSelectStr + 
                    @" SdTransactions.Comments, (SELECT " + 
                    GarletorCache.GetSharedTableName("SdAccounts") + 
                    @".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + 
                    @" WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + 
                    @".AccountID = SdTransactions.AccountID) AS AccountName, 
                    (SdTransactions.Tax1), SdTransactions.Amount, 
                    (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName
                    FROM SdTransactions WITH (NOLOCK) " +
                    pJoinStr + " WHERE SdTransactions.TransactionID NOT IN " +
                    "( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) " +
                                                    "WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) " +
                    " AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID 
                    + " AND SdTransactions.Cancel_TransactionID IS NULL" //do not show any cancelled transactions
                    + getDateString() 
                    + pWhereStr + pOrderStr;

            try
            {
                DBParam param;
                List<DBParam> paramList = new List<DBParam>();

                // The start is truncated to midnight and the end is the adjusted end of day. Both
                // are bound as DateTime parameters for the predicates that getDateString adds.
                param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                param.Value = pStartDate.Date;
                paramList.Add(param);

                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate;
                paramList.Add(param);

                DataSet ds = HelperClass.GetDataSet2(query, paramList);

                // When GetDataSet2 returns null nothing is written and the method returns false.
                if (ds != null)
                {
                    //we only have one table in the data set
                    DataTable dt = HelperClass.GetDataSetTable(ds);

                    //loop through the data and fill the spread with data
                    foreach (DataRow lRow in dt.Rows)
                    {
                        //dates
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[0]).ToString(""));
                        // Dates are written as text via ToString(""), which for DateTime gives the
                        // general date and time form.
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[1]).ToString(""));
                        //reservation id or account (folio id)
                        mExcelView.setCellValue(mRow, mCol++, (SBase.Utils.SQLObjectGetId(lRow[2]) > 0) ? SBase.Utils.SQLObjectGetId(lRow[2]).ToString() : "");

                        //arrival and departure dates
                        if ((SBase.Utils.SQLObjectGetDateTime(lRow[3]) > SqlDateTime.MinValue))
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[3]).ToString(""));
                        else
                            mCol += 1;
                        // Arrival and departure cells are left blank unless the value is later
                        // than SqlDateTime.MinValue. mCol still advances in that case so later
                        // values stay in their columns.
                        if ((SBase.Utils.SQLObjectGetDateTime(lRow[4]) > SqlDateTime.MinValue))
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(lRow[4]).ToString(""));
                        else
                            mCol += 1;

                        //guest
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRow[5]).Trim());
                        //product/expense/paynment (accommodation, telephone, Visa)
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRow[6]).Trim());
                        //description (comments)
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRow[7]).Trim());
                        //account name if a company account
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRow[8]).Trim());
                        //tax amount
                        amount = SBase.Utils.SQLObjectGetDecimal(lRow[9]);
                        // The tax goes both into the cell and into the section sum that
                        // printUninvoicedTotals prints.
                        mTotalUnInvTax = mTotalUnInvTax + amount;
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        //transaction amount
                        amount = SBase.Utils.SQLObjectGetDecimal(lRow[10]);
                        // The amount likewise goes into the cell and into the section sum.
                        mTotalUnInvAmount = mTotalUnInvAmount + amount;
                        mExcelView.setCellValue(mRow, mCol++, amount);
                        //username
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(lRow[11]).Trim());

                        mRow++;
                        // The column cursor goes back to 1 for the next transaction row.
                        mCol = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is thrown again as a new Exception with the same message and the
                // original as inner exception.
                throw new System.Exception(ex.Message, ex);
            }
            // An unchanged row cursor means the query returned no rows.
            if (lStartRow == mRow)
                return false;
            else
                return true;
        }

        //function to return date string
        string getDateString()
        {
            // Both bounds are inclusive. These predicates depend on the @StartDate and @EndDate
            // parameters that UninvoicedTransactions binds.
            return " AND SdTransactions.DateEffective >= @StartDate " +
                                " AND SdTransactions.DateEffective <= @EndDate ";
        }
        //function to print total of uninvoiced transactions
        void printUninvoicedTotals()
        {
            // Totals row: "Totals" in column 1, the tax sum in column 10 and the amount sum in
            // column 11, under the Tax and Amount headers.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);
            // Zeroing here keeps the next section's totals separate from this one's.
            mTotalUnInvAmount = mTotalUnInvTax = 0;
            mCol = 1;
            // Leaves one blank row before the next section.
            mRow++;
        }
        #endregion
    }
}
