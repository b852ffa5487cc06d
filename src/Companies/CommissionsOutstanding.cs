/*
 * Builds a spreadsheet of commission expense lines that are still owed to companies for the active
 * venue, then converts it into a Report. GetCommissionsOutstandingReport resets the cell cursor
 * and writes the header row through printCommHeader. getCommDetails then runs the query, writes
 * one row per result and adds each row's tax and amount into running totals kept in fields.
 * printCommTotals writes those totals and clears them. Every step writes at the shared mRow/mCol
 * cursor and leaves mCol at 1 on the next free row, so the order header, details, totals must be
 * kept.
 */
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Data;

using SBase;
using Utils = SBase.Utils;
using TorteBex.ReportConverter;
using GarletorUtils.Structs;
using GarletorUtils;
using SdlUtils;

namespace TorteBex.Companies
{
    public class CommissionsOutstanding
    {
        /// <summary>
        /// mRow and mCol form a 1-based cell cursor that every writer reads and advances.
        /// </summary>
        private int mRow = 1;
        private int mCol = 1;
        private ClosedXML mExcelView;
        /// <summary>
        /// Running totals summed row by row in getCommDetails, then written and reset to zero by
        /// printCommTotals.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;

        /// <summary>
        /// Each call makes a new ClosedXML sheet, so nothing from an earlier call's cells carries
        /// over.
        /// </summary>
        public Report GetCommissionsOutstandingReport()
        {
            mExcelView = new ClosedXML("Commissions Outstanding");

            List<string> lDescriptions = new List<string>();
            // The date in this description is today's date, formatted day/month/year.
            lDescriptions.Add("This report displays a list of all the outstanding commission amounts that are payable to the companies who made bookings on the current date, the " + DateTime.Today.Date.ToString("dd/MM/yyyy") + " and have/will invoice you for their commisions.");
            lDescriptions.Add("This occurs when a company makes a booking (and is entitled to a commission) and the guest pays the account.");
            lDescriptions.Add("Else, when one company makes the booking (and is entitled to the commission) and another company pays the account, this will also show on the report.");

            // Resets the cursor so a second call on the same instance starts again at the top-left
            // cell.
            mRow = 1;
            mCol = 1;

            // Keeps unpaid expense lines of type CommissionPaid that are not cancelled and not on
            // any live invoice, and only where the paying account differs from the agent account.
            // Both accounts map null to -1, so a booking with neither account set compares equal
            // and is left out.
            string lWhereStr = " AND SdTransactions.IsIncome=" + DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ExpenseTypeID=" + (int)ExpenseTypes.CommissionPaid + " AND SdTransactions.CommissionPaid=" + DatabaseHandler.SQLBoolean(false) + " AND (SELECT isnull(Other_AccountID, -1) FROM SdReservations (NOLOCK) WHERE ReservationID = SdTransactions.ReservationID)<>(SELECT isnull(Agent_AccountID, -1) FROM SdReservations (NOLOCK) WHERE ReservationID = SdTransactions.ReservationID) AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.TransactionID NOT IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction (NOLOCK) WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")";

            // The header takes row 1, so the detail rows begin on row 2.
            printCommHeader();

            // The end date is one day before DateTime.MaxValue because getCommDetails calls
            // AddDays(1) on its date part, and that would overflow on DateTime.MaxValue itself.
            // Totals are written only when at least one detail row was written.
            if (getCommDetails(SqlDateTime.MinValue.Value, DateTime.MaxValue.AddDays(-1), lWhereStr, false))
            {
                printCommTotals();
            }
            else
            {
                // With no rows, mRow is still 2, so this message goes directly under the header.
                mExcelView.setCellValue(mRow, 1, "No Values Returned");
            }
            
            // Both date arguments are DateTime.Now, the moment of the call.
            return Converter.ConvertFromExcel(mExcelView, "Commissions Outstanding", lDescriptions, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Builds the SELECT, adds the cancellation filter and the caller's extra conditions, and
        /// writes every result row at the cursor. Returns true only if at least one row was
        /// written.
        /// </summary>
        private bool getCommDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pIsCancelled)
        {
            decimal lAmount = 0;
            int lStartRow = mRow;
            
            // Moves the end to the last second of its day; any time on day D becomes D 23:59:59.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);            

                // The order of the selected columns fixes the lRow indexes read below: 0 company
                // name, 1 id of a non-cancelled invoice, 2 reservation, 3 invoice issue date, 4
                // effective date, 5 created date, 6 arrival, 7 departure, 8 guest name, 9 tax, 10
                // amount, 11 user name. Because of the LEFT JOIN, a line with no reservation has a
                // null Conf_ReservationID and so still passes the final condition.
                string lSql = "SELECT (SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID)" +
                                ", (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices INNER JOIN SxInvoiceTransaction (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
                                ", SdTransactions.ReservationID" +
                                ", (SELECT TOP 1 SdInvoices.IssueDate FROM SdInvoices INNER JOIN SxInvoiceTransaction (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
                                ", SdTransactions.DateEffective" +
                                ", SdTransactions.DateCreated" +
                                ", (SELECT DateArrival FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL)" +
                                ", (SELECT DateDepart " +
                                " FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL)" +
                                ", (SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname" + " + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname)" +
                                " FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID))" +
                                ", (SdTransactions.Tax1), SdTransactions.Amount" +
                                ", (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID ) AS UserName" +
                                ", (SELECT T.ExpenseTypeID from SdTransactions T (NOLOCK) where T.Comm_TransactionID=SdTransactions.TransactionID AND T.Cancel_TransactionID is null) AS ExpenseTypeID" +
                                " FROM SdTransactions (NOLOCK)" +
                                " LEFT OUTER" +
                                " JOIN SdReservations (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID" +
                                " WHERE" +
                                " SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID +
                                " AND SdReservations.Conf_ReservationID IS NULL";

            // pIsCancelled picks cancelled or live lines. The report passes false, and its own
            // where string also requires Cancel_TransactionID IS NULL.
            if (pIsCancelled)
            {
                lSql = lSql + " AND SdTransactions.Cancel_TransactionID IS NOT NULL";
            }
            else
            {
                lSql = lSql + " AND SdTransactions.Cancel_TransactionID IS NULL";
            }
            
            // pWhereStr is added as it stands, so it must begin with " AND". Sorting by account,
            // then creation time, keeps each company's lines together in the order they were
            // captured.
            lSql = lSql + " " + pWhereStr +
                             " ORDER BY SdTransactions.AccountID,SdTransactions.DateCreated";

            try
            {
                DBParam lParam;
                List<DBParam> lSqlParams = new List<DBParam>();

                lParam = new DBParam();
                lParam.Name = "@StartDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pStartDate.Date;
                lSqlParams.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@EndDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pEndDate;
                lSqlParams.Add(lParam);
           
                // Each row fills columns 1 to 12 left to right through mCol++, matching the twelve
                // header columns.
                foreach (DataRow lRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lSqlParams)).Rows)
                {
                    // A missing company name is shown as n/a.
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(lRow[0]) == null ? "n/a" : Utils.SQLObjectGetString(lRow[0]).Trim());
                    // An invoice id of zero or less means there is no live invoice, so the cell is
                    // left blank.
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(lRow[1]) <= 0 ? "" : Convert.ToString(Utils.SQLObjectGetId(lRow[1])));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(lRow[2]));
                    // A date equal to SqlDateTime.MinValue is shown as n/a instead of a date.
                    mExcelView.setCellValue(mRow, mCol++, ((Utils.SQLObjectGetDateTime(lRow[3]) != SqlDateTime.MinValue.Value) ? (object)Utils.SQLObjectGetDateTime(lRow[3]) : ("n/a")));
                    mExcelView.setCellValue(mRow, mCol++, ((Utils.SQLObjectGetDateTime(lRow[4]) != SqlDateTime.MinValue.Value) ? (object)Utils.SQLObjectGetDateTime(lRow[4]) : ("n/a")));
                    mExcelView.setCellValue(mRow, mCol++, ((Utils.SQLObjectGetDateTime(lRow[5]) != SqlDateTime.MinValue.Value) ? (object)Utils.SQLObjectGetDateTime(lRow[5]) : ("n/a")));
                    mExcelView.setCellValue(mRow, mCol++, ((Utils.SQLObjectGetDateTime(lRow[6]) != SqlDateTime.MinValue.Value) ? (object)Utils.SQLObjectGetDateTime(lRow[6]) : ("n/a")));
                    mExcelView.setCellValue(mRow, mCol++, ((Utils.SQLObjectGetDateTime(lRow[7]) != SqlDateTime.MinValue.Value) ? (object)Utils.SQLObjectGetDateTime(lRow[7]) : ("n/a")));
                    // A missing contact name is shown as Guest.
                    mExcelView.setCellValue(mRow, mCol++, (Utils.SQLObjectGetString(lRow[8]) == null ? "Guest" : Utils.SQLObjectGetString(lRow[8]).Trim()));
                    lAmount = Utils.SQLObjectGetDecimal(lRow[9]);
                    // Tax goes in column 10 and amount in column 11, the same columns where
                    // printCommTotals writes their sums.
                    mTotalUnInvTax += lAmount;
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, lAmount);
                    lAmount = Utils.SQLObjectGetDecimal(lRow[10]);
                    mTotalUnInvAmount += lAmount;
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, lAmount);
                    mExcelView.setCellValue(mRow, mCol++, (Utils.SQLObjectGetString(lRow[11]) == null ? "n/a" : Utils.SQLObjectGetString(lRow[11]).Trim()));
                    // Moves to the next row and back to column 1 for the next record.
                    mRow++;
                    mCol = 1;
                }
            }
            catch (Exception exc)
            {
                // Wraps the error with the same message and keeps the original as the inner
                // exception.
                throw new Exception(exc.Message, exc);
            }

            // Whether any rows were written is found by comparing the cursor with the row where
            // this call started.
            if (lStartRow == mRow)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Writes a bold Totals row: the label goes in column 1, and the tax and amount sums go in
        /// columns 10 and 11, under Tax and Amount.
        /// </summary>
        private void printCommTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            // The row advances here and again below, so one empty row is left after the totals.
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);

            // Clears the totals so a later detail block starts from zero.
            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow++;
        }

        /// <summary>
        /// Sets each column's width and number format while writing its title, so the data cells
        /// below show dates and currency in those formats.
        /// </summary>
        private void printCommHeader()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            
            // The first 11 columns get font size 8 and left alignment. Tax and Amount are set to
            // right alignment further down.
            for (int lLoop = 1; lLoop <= 11; lLoop++)
            {
                mExcelView.setColFontSize(lLoop, 8);
                mExcelView.setColAlignment(lLoop, HorizontalAlignment.Left);
            }

            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Company");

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
            // This column also shows the time, since it holds the creation timestamp and not just
            // a date.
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
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setCellValue(mRow, mCol++, "User");

            // Leaves the cursor at row 2, column 1, ready for the detail rows.
            mRow++;
            mCol = 1;
        }
    }
}
