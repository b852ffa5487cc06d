/*
 * Lists transactions posted to accounts from POS receipts or tabs, created in a date range and
 * optionally by one user, and ends with an amount total before converting the sheet to a Report.
 * The single method writes a nine-column header in row 1. It then runs one parameterised query
 * ordered by creation date, writes one row per result and adds the total row beneath.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using GarletorUtils;
using DatabaseHandlers;
using SBase;
using GarletorUtils.Structs;
using SdlUtils.Enums;

namespace TorteBex.Transactions
{
    public class PostedToAccounts
    {
        //Member Data******************************************************************
        private ClosedXML mExcelView;
        /// <summary>
        /// Cursors start at row 1, column 1; the header moves mCol on to 10.
        /// </summary>
        private int mCol = 1,
                    mRow = 1;
        //Member Data******************************************************************
        //Function:         GetPostedToAccountsReport () 
        //Parameters:       pStartDate, pEndDate - Start and End Dates, pUser - User
        //Return Values:    List of Transactions posted to Accounts
        //Description:      This method will generate a report containing all transactions that I have 
        //                  processed between user specced dates
        public Report GetPostedToAccountsReport(DateTime pStartDate, DateTime pEndDate, int pUserID)
        {
            // A new sheet for each call.
            mExcelView = new ClosedXML("Posted to Accounts");

            List<string> reportdescription = new List<string>() { "Transactions posted to Accounts for a user defined period." };

            // For ClosedXml
            // Column 1
            mExcelView.setColFormat(mCol, "dd/MM/yyyy mm:HH"); 
            // Columns are set up left to right; each mCol++ after a header cell moves to the next
            // column.
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Date Created");
            // Column 2
            mExcelView.setColFormat(mCol, "dd/MM/yyyy mm:HH"); 
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Date Closed");
            // Column 3
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Terminal");
             // Column 4
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setCellValue(mRow, mCol++, "Account Name");
            // Column 5
            mExcelView.setColWidth(mCol, 30);
            mExcelView.setCellValue(mRow, mCol++, "Product");
            // Column 6
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Quantity");
            // Column 7
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");
            // Column 8
            mExcelView.setColWidth(mCol, 26);
            mExcelView.setCellValue(mRow, mCol++, "User");
            // Column 9
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColWidth(mCol, 26);
            mExcelView.setCellValue(mRow, mCol++, "Table Number");

            mExcelView.setRowFontBold(mRow);
           
            // Result columns by index are: 0 created date, 1 tab close date or else created date,
            // 2 terminals, 3 account name from the shared accounts table, 4 comments (shown as
            // Product), 5 quantity, 6 amount, 7 user full name, 8 tab name or else receipt (shown
            // as Table Number). Rows must be uncancelled. They must be either account postings
            // without a reservation that come from a receipt or a tab, or tabs with an external
            // account and no external reservation.
            string SQLStatement =
                "SELECT T.DateCreated," +
                "ISNULL((SELECT P.Closed_Date FROM SdPosTabs P (NOLOCK) WHERE P.PosTabID = T.POSTabID),T.DateCreated)," +//GNX-356/GEN-5082: Show close date of the tab if the transaction belongs to a tab otherwise show created date
                " T.POSTerminalIds," +
                " (SELECT A.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = T.AccountID)," +
                " T.Comments,T.Quantity,T.Amount,(SELECT ISNULL(U.FirstName,'') + ' ' + ISNULL(U.LastName,'') FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = ISNULL(T.Originator_UserID, T.UserID))," +
                " ISNULL((SELECT P.Name FROM SdPosTabs P (NOLOCK) WHERE P.PosTabID = T.POSTabID),T.POSReceipt) FROM SdTransactions T WITH (NOLOCK) " +
                " WHERE T.Cancel_TransactionID IS NULL AND ((T.AccountID IS NOT NULL AND T.ReservationID IS NULL AND (T.POSReceipt IS NOT NULL OR T.POSTabID IS NOT NULL)) " +
                " OR (T.POSTabID IS NOT NULL AND T.POSTabID IN (SELECT P.POSTabID FROM SdPosTabs P WITH (NOLOCK) WHERE P.POSTabID=T.POSTabID AND P.ExternalAccountID IS NOT NULL AND P.ExternalReservationID IS NULL)))" +
                " AND T.DateCreated >= @StartDate" +
                " AND T.DateCreated <= @EndDate";

            // Zero or a negative ID means all users. Otherwise it matches the originator, or the
            // user when there is no originator, which is the same person the User column shows.
            if (pUserID > 0)
            {
                SQLStatement += " AND ISNULL(T.Originator_UserID, T.UserID) = " + pUserID.ToString();
            }

            // Appended after the optional user filter so it stays at the end of the statement.
            SQLStatement += " ORDER BY T.DateCreated";

            List<DBParam> dbParams = new List<DBParam>();
            DBParam dbParam;

            //StartDate
            dbParam = new DBParam { DBType = DbType.DateTime, Name = "@StartDate", Value = pStartDate };
            dbParams.Add(dbParam);

            //EndDate
            dbParam = new DBParam { DBType = DbType.DateTime, Name = "@EndDate", Value = pEndDate };
            dbParams.Add(dbParam);

            DataTable data = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(SQLStatement, dbParams));

            decimal totalAmount = 0;

            foreach(DataRow row in data.Rows)
            {
                mRow++;
                mCol = 1;
                // A per-cell format shows both dates with seconds.
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(row[0]));//Date Created
                mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(row[1]));//Date Closed
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[2]));
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[3]));
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[4]));
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(row[5]));//Quantity
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(row[6]));//amount
                // The amount written in column 7 is also added to the total.
                totalAmount += Utils.SQLObjectGetDecimal(row[6]);
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[7]));
                mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[8]));
            }

            // After nine columns mCol is 10, whether rows were read or only the header was
            // written. So 10 − 3 = 7 puts the total under Amount and the label in column 6. The
            // total row sits directly below the last data row; with no data it is row 2 and holds
            // 0.
            mCol -= 3;
            mRow++;
            mExcelView.setCellValue(mRow, mCol, totalAmount);
            mExcelView.setCellValue(mRow, mCol - 1, "Total :");
            mExcelView.setRowFontBold(mRow);
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Posted to Accounts", reportdescription, pStartDate, pEndDate); 
        }
    }
}
