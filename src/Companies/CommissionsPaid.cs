/*
 * Builds a spreadsheet of every paid commission and commission write-off transaction for the
 * active venue and converts it into a Report. GetCommissionsPaidReport resets the shared row and
 * column cursor and writes the header row through printCommHeader. It then hands a SQL filter to
 * getCommDetails, which queries the transactions and writes one sheet row for each, adding its tax
 * and amount into two running totals. printCommTotals writes those totals below the data and
 * clears them. It is called only when getCommDetails reports that rows were written; otherwise a
 * single "No Values Returned" cell is written in the first column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using GarletorUtils;
using GarletorUtils.Structs;

namespace TorteBex.Companies
{
    /// <summary>
    /// This class is used to view and get the Commissions Paid or Written Off report that can be printed.
    /// </summary>
    public class CommissionsPaid
    {
        //the class handler for ClosedXML excel
        private ClosedXML mExcelView;
        /// <summary>
        /// Running total of the Amount column. getCommDetails adds each data row's amount to it,
        /// and printCommTotals writes it to the sheet and then clears it.
        /// </summary>
        private decimal mTotalUnInvAmount;
        /// <summary>
        /// Running total of the Tax column, filled from each transaction's Tax1 value and kept the
        /// same way as the amount total.
        /// </summary>
        private decimal mTotalUnInvTax;

        /// <summary>
        /// this method is used to add the transactions that refer to commissions paid by a company or a commission paid/payment write off
        /// </summary>
        /// <returns></returns>
        public Report GetCommissionsPaidReport()
        {
            // Create an Excel application object
            mExcelView = new ClosedXML("Commissions Paid or Written Off");

            // Explanatory lines passed with the sheet to the report converter. The first line
            // embeds today's date as the cut-off of the listing.
            List<string> notes = new List<string>();
            notes.Add("This report displays all paid or written off commission transactions up until the "+DateTime.Today.Date.ToString("dd/MM/yyyy"));
            notes.Add("The company that was owed the commission and invoiced you for the amount, has been paid by you using the commission management system in Semper.");
            notes.Add("Total Commission paid off can be viewed on the report, as well as the amounts paid to each company and the guest details.");
            // The cursor fields keep their values between calls, so they are reset here to make a
            // repeated call on the same instance start writing at the top-left cell again.
            mRow = 1;
            mCol = 1;
            // Each condition begins with AND because getCommDetails appends this text after its
            // own WHERE conditions. The two expense types are grouped in brackets so the OR does
            // not escape the surrounding ANDs.
            string whStr = " AND (SdTransactions.ExpenseTypeID = " + ((int) ExpenseTypes.CommissionPaid);
            whStr += " OR SdTransactions.ExpenseTypeID = " + ((int) ExpenseTypes.PaymentCommissionWriteOff) + ")";
            //only the transactions whose commission has been paid
            whStr += " AND SdTransactions.CommissionPaid = " + DatabaseHandler.SQLBoolean(true);
            // The header must be written first. It moves mRow down to row 2, where getCommDetails
            // starts writing data rows.
            printCommHeader();
            // The range runs from the earliest SQL datetime to one day before DateTime.MaxValue.
            // The day is taken off because getCommDetails adds a day to the end date before
            // subtracting a second, and adding a day to DateTime.MaxValue would throw
            // ArgumentOutOfRangeException.
            if (getCommDetails(SqlDateTime.MinValue.Value, DateTime.MaxValue.AddDays(-1), whStr, false))
                printCommTotals();
            else
                mExcelView.setCellValue(mRow, 1, "No Values Returned");
            // The report has no user-chosen period, so the current time is passed as both range
            // values.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Commissions Paid or Written Off", notes, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Add the commission totals to the report
        /// </summary>
        private void printCommTotals()
        {
            // Totals go on the row directly after the last data row, with a bold Totals label in
            // the first column.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            // Column 10 is Tax and column 11 is Amount, matching the header order, so the two sums
            // line up under their columns.
            mCol = 10;
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // mRow advances after the amount cell, and the later increment adds a blank row,
            // leaving the cursor two rows below the totals.
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);
            // Clearing the sums lets a later report on the same instance start its totals from
            // zero.
            mTotalUnInvAmount = mTotalUnInvTax = 0;
            mCol = 1;
            mRow += 1;
        }

        /// <summary>
        /// Adds the headers to the report page.
        /// </summary>
        private void printCommHeader()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            // Columns 1 to 11 get font size 8 and left alignment as defaults. The Tax and Amount
            // columns are switched to right alignment further down.
            for (int index = 1; index <= 11; ++index)
            {
                mExcelView.setColFontSize(index, 8);
                mExcelView.setColAlignment(index, HorizontalAlignment.Left);
            }
            mExcelView.setRowFontBold(mRow);
            // Each column's width and format are set next to its heading. The headings run left to
            // right in the order getCommDetails writes values: company, invoice number, folio,
            // five date columns, guest, tax, amount and user.
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow,mCol++, "Company");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Inv. Number");
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Inv. Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");
            mExcelView.setColWidth(mCol, 17);
            // Capture Date keeps the time of day because it holds the transaction's creation
            // timestamp.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // Tax and Amount use the handler's currency format, so the decimal values written
            // later display as money.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            mExcelView.setColWidth(mCol, 22);
            mExcelView.setCellValue(mRow, mCol++, "User");
            // The cursor is left at column 1 of the first data row.
            mRow = mRow + 1;
            mCol = 1;
        }

        /// <summary>
        /// Shared write cursor. Every method writes at mRow and mCol and then moves them on, so the
        /// order of calls decides where each block lands.
        /// </summary>
        int mRow = 1, mCol = 1;

        /// <summary>
        /// get the commission transactions in the selected date range
        /// </summary>
        /// <param name="pStartDate">start date</param>
        /// <param name="pEndDate">end date</param>
        /// <param name="pWhereStr">the where string to execute to get the results</param>
        /// <param name="pIsCancelled">bool if the details are for cancelled show differently</param>
        /// <returns>indicating if data was found</returns>
        private bool getCommDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pIsCancelled)
        {
            decimal amount = 0;
            // Remembering the starting row lets the method report whether any data row was written
            // without counting rows separately.
            int startRow = mRow;
            // Moves the end to the last second of its day. For example, an end date at 10:15
            // becomes 23:59:59 on that same day.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            // Most columns come from scalar subqueries, so a missing company, invoice, reservation
            // or user yields NULL for that column rather than dropping the transaction. The column
            // order fixes the row[n] indexes read below: 0 company name, 1 invoice number, 2
            // folio, 3 invoice issue date, 4 effective date, 5 creation date, 6 arrival, 7
            // departure, 8 guest name, 9 tax, 10 amount, 11 user name.
            string sqlString = "SELECT (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts");
            sqlString += " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID), ";
            // Only invoice links that are not cancelled count. TOP 1 keeps the subquery to a
            // single value if several such links exist.
            sqlString += "(SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction (NOLOCK) ON ";
            sqlString += "SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=";
            sqlString += DatabaseHandler.SQLBoolean(false) + "), ";
            sqlString += "SdTransactions.ReservationID, (SELECT TOP 1 SdInvoices.IssueDate FROM SdInvoices INNER JOIN SxInvoiceTransaction (NOLOCK) ON ";
            sqlString += "SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=";
            sqlString += DatabaseHandler.SQLBoolean(false) + "), SdTransactions.DateEffective, SdTransactions.DateCreated, (SELECT DateArrival ";
            sqlString += "FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID ";
            sqlString += "AND SdTransactions.ReservationID IS NOT NULL), (SELECT DateDepart  FROM SdReservations (NOLOCK) ";
            sqlString += "WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), ";
            // The guest name is the first and last name of the reservation's contact. It is NULL
            // when the transaction has no reservation, because the inner ContactID lookup then
            // finds nothing.
            sqlString += "(SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM ";
            sqlString += GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = ";
            sqlString += "(SELECT SdReservations.ContactID FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID)), ";
            sqlString += "(SdTransactions.Tax1), SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers (NOLOCK) ";
            sqlString += "WHERE SdUsers.UserID = SdTransactions.UserID ) AS UserName, (SELECT T.ExpenseTypeID from SdTransactions T (NOLOCK) where T.Comm_TransactionID=SdTransactions.TransactionID AND T.Cancel_TransactionID is null) AS ExpenseTypeID ";

            // SdReservations is outer-joined, so a transaction with no reservation has a NULL
            // Conf_ReservationID and still passes the IS NULL test. A transaction with a
            // reservation passes only when that column is NULL.
            sqlString += "FROM SdTransactions (NOLOCK) LEFT OUTER JOIN SdReservations (NOLOCK) ON SdTransactions.ReservationID = ";
            sqlString += "SdReservations.ReservationID WHERE  SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID+" AND SdReservations.Conf_ReservationID IS NULL";
            // pIsCancelled chooses between transactions that have a cancelling transaction
            // recorded and those that do not. The report in this class passes false.
            if (pIsCancelled)
                sqlString += " AND SdTransactions.Cancel_TransactionID IS NOT NULL";
            else
                sqlString += " AND SdTransactions.Cancel_TransactionID IS NULL";
            // pWhereStr is appended after the fixed conditions, so it must start with AND.
            // Ordering by account and then by creation time groups each company's rows together in
            // capture order.
            sqlString += " " + pWhereStr + " ORDER BY SdTransactions.AccountID,SdTransactions.DateCreated";


            try
            {
                //create the parameters to substitute
                List<DBParam> parameters = new List<DBParam>();
                DBParam startDateParam = new DBParam();
                startDateParam.Name = "@StartDate";
                startDateParam.DBType = DbType.DateTime;
                // The start value is reduced to its date, while the end keeps the end-of-day time
                // set above.
                startDateParam.Value = pStartDate.Date;
                parameters.Add(startDateParam);
                DBParam endDateParam = new DBParam();
                endDateParam.Name = "@EndDate";
                endDateParam.DBType = DbType.DateTime;
                endDateParam.Value = pEndDate;
                parameters.Add(endDateParam);

                // Each result row becomes one sheet row. mCol walks across the twelve columns and
                // is reset to 1 after each row.
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlString, parameters)).Rows)
                {
                    //sort data into seperate columns in the table in the order they
                    //will appear in the report
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[0]) == null ? "n/a" : SBase.Utils.SQLObjectGetString(row[0]).Trim());
                    // An invoice number of zero or less is left blank rather than printed.
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(row[1]) <= 0 ? "" : Convert.ToString(SBase.Utils.SQLObjectGetId(row[1])));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(row[2]));
                    // The cast to object is needed because the conditional mixes a string and a
                    // DateTime. A date equal to SqlDateTime.MinValue is shown as n/a, and the same
                    // rule applies to the four date columns that follow.
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[3]) == SqlDateTime.MinValue.Value ? "n/a" : (object)SBase.Utils.SQLObjectGetDateTime(row[3]));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[4]) == SqlDateTime.MinValue.Value ? "n/a" : (object)SBase.Utils.SQLObjectGetDateTime(row[4]));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[5]) == SqlDateTime.MinValue.Value ? "n/a" : (object)SBase.Utils.SQLObjectGetDateTime(row[5]));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[6]) == SqlDateTime.MinValue.Value ? "n/a" : (object)SBase.Utils.SQLObjectGetDateTime(row[6]));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[7]) == SqlDateTime.MinValue.Value ? "n/a" : (object)SBase.Utils.SQLObjectGetDateTime(row[7]));
                    // Without a contact name, the guest column reads Guest.
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[8]) == null ? "Guest" : SBase.Utils.SQLObjectGetString(row[8]).Trim());
                    // Tax and amount are written as decimals and also added to the class totals
                    // that printCommTotals writes later. For example, tax values of 15 and 7.50
                    // give a Tax total of 22.50.
                    amount = SBase.Utils.SQLObjectGetDecimal(row[9]);
                    mTotalUnInvTax += amount;
                    mExcelView.setCellValue(mRow, mCol++, amount);
                    amount = SBase.Utils.SQLObjectGetDecimal(row[10]);
                    mTotalUnInvAmount += amount;
                    mExcelView.setCellValue(mRow, mCol++, amount);
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[11]) == null ? "n/a" : SBase.Utils.SQLObjectGetString(row[11]).Trim());
                    mRow++;
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown with the same message, and the original is kept as the
                // inner exception.
                throw new Exception(ex.Message, ex);
            }

            //check if there were any values returned
            return startRow != mRow;
        }
    }
}
