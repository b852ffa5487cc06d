/*
 * Builds a spreadsheet of the item lines on cancelled invoices for accounts outside the Company
 * and CompanyInvoice account types, selected by effective, creation or cancellation date, and
 * converts it to a Report. GetCancelledCompanyInvoicesReport creates the sheet and the account
 * filter, then getInvTransactions runs one query. That method writes each invoice as a heading,
 * its item rows and a total. The two methods share mExcelView and the mRow/mCol cursor. Unlike the
 * active report, the sheet has no header rows; its explanation goes to the converter instead.
 */
using DatabaseHandlers;
using SBase;
using GarletorUtils;
using GarletorUtils.Structs;
using SdlUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace TorteBex.Companies
{
    public class CancelledCompanyInvoices
    {
        /// <summary>
        /// The values match the pDateFilter argument: 1 tests IssueDate, 2 DateCreated and 3
        /// CancelDate.
        /// </summary>
        private enum DateFilter
        {
            Effective = 1,
            Created = 2,
            Cancelled = 3
        }
        private int mCol = 1;
        /// <summary>
        /// Row and column cursor shared with getInvTransactions; reset to row 1 on each report
        /// call.
        /// </summary>
        private int mRow = 1;
        private ClosedXML mExcelView;

        public Report GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
        {
            // The sheet name includes the date range, and a new sheet is made on every call.
            mExcelView = new ClosedXML("Detailed Cancelled Account Invoices: " + pStartDate.Date.ToString("dd/MM/yyyy") + " to " + pEndDate.Date.ToString("dd/MM/yyyy"));
            mRow = 1;
            List<string> lStringValues = new List<string> { "This report generates a detailed list of all cancelled invoices created where either the effective date, the cancelled date or the created date falls in between the user specified time period, for all patron and employee accounts only." };
            string lAccountFilter = "";
            string lJoinStr = "";

            lJoinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) ON " +
                                            "" + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                                                " LEFT OUTER JOIN GarletorAccountTypes (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            // The filter is the same as in the active report: invoices must have an account,
            // excluding the Company and CompanyInvoice account types.
            lAccountFilter = " AND SdInvoices.AccountID IS NOT NULL  AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)SdlAccountTypes.Company + " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)SdlAccountTypes.CompanyInvoice;
            // true selects cancelled invoices and leaves out the test on cancelled
            // invoice-transaction links, so every line the cancelled invoice carried is listed.
            this.getInvTransactions(pStartDate, pEndDate, lAccountFilter, lJoinStr, true, pDateFilter);
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Detailed Cancelled Account Invoices", lStringValues, pStartDate, pEndDate);
        }

        /// <summary>
        /// pDateFilter must be one of the DateFilter values for a date test to be built. It also
        /// decides whether cancellation details are written under each invoice heading.
        /// </summary>
        private void getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled, int pDateFilter)
        {
            decimal lAmount = 0;
            int lLastInvoiceID = 0;
            int lInvoiceID = 0;
            decimal lInvTotal = 0;
            string lWhere = "";
            if (pDateFilter == (int)DateFilter.Effective)
            {
                lWhere = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else if (pDateFilter == (int)DateFilter.Created)
            {
                lWhere = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }
            else if (pDateFilter == (int)DateFilter.Cancelled)
            {
                lWhere = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";
            }

            try
            {
                // Reader columns: 0 invoice ID, 1 comments, 2 creation date, 3 creator, 4 cancel
                // date, 5 canceller, 6 reason, 7 item comments, 8 amount. Both name subqueries are
                // aliased UserName, so the code reads them by position.
                string lSQL = "SELECT " +
                            "SdInvoices.InvoiceID, SdInvoices.Comments, SdInvoices.DateCreated,  " +
                            "(SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, " +
                            "SdInvoices.CancelDate,  " +
                            "(SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName, " +
                            "SdInvoices.CancelReason,  " +
                            "SdTransactions.Comments, SxInvoiceTransaction.Amount " +
                        "FROM " +
                            "SdTransactions INNER JOIN SxInvoiceTransaction (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                                "INNER JOIN " +
                            "SdInvoices (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID" + pJoinStr + " WHERE SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelled) +
                             " AND " + lWhere + pWhereStr +
                            (pIsCancelled ? "" : " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false)) +
                            " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, " +
                            "SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";
                List<DBParam> lParameters = new List<DBParam>();
                lParameters.Add(new DBParam { Name = "@StartDate", DBType = System.Data.DbType.DateTime, Value = pStartDate.Date });
                // The end bound is the last second of the end day, so 15/06 becomes 15/06
                // 23:59:59.
                lParameters.Add(new DBParam { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });

                DataTable lDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParameters));
                foreach (DataRow lDr in lDt.Rows)
                {
                    lInvoiceID = SBase.Utils.SQLObjectGetId(lDr[0]);

                    // Rows arrive sorted by InvoiceID, so a change of ID marks the end of one
                    // invoice. An lLastInvoiceID of 0 means none has been written yet.
                    if (lInvoiceID != lLastInvoiceID)
                    {
                        if (lLastInvoiceID != 0)
                        {
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);

                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol++;
                            // Column 2 is given right alignment and currency format here because
                            // this class sets no column formats before writing.
                            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, lInvTotal);
                            mCol++;
                            lInvTotal = 0;
                            mRow++;
                            mRow++;
                        }
                        mCol = 1;
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setRowFontSize(mRow, 9);
                        mExcelView.setCellValue(mRow, mCol, "Invoice No. " + lInvoiceID.ToString());
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(lDr[1]).Trim() + " - Generated on : " + SBase.Utils.SQLObjectGetDateTime(lDr[2]).ToString("dd/MM/yyyy") + " - By: " + (SBase.Utils.SQLObjectGetString(lDr[3]).Trim()));
                        mCol = 1;
                        mRow++;

                        // This extra heading line appears only with the cancellation-date filter
                        // and shows the cancel date, the canceller's name and the reason.
                        if (pDateFilter == (int)DateFilter.Cancelled)
                        {
                            mCol = 1;
                            mExcelView.setCellValue(mRow, mCol, "Cancelled on : " + SBase.Utils.SQLObjectGetDateTime(lDr[4]).ToString("dd/MM/yyyy") + " - By: " + (SBase.Utils.SQLObjectGetString(lDr[5]).Trim()) +
                                                            " - Reason: " + (SBase.Utils.SQLObjectGetString(lDr[6]).Trim()));
                            mRow++;
                        }
                    }
                    // Example: an invoice with lines of 100.00 and -20.00 gives the heading rows,
                    // two item rows, then a Total of 80.00 and a blank row.
                    mCol = 1;

                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(lDr[7]).Trim());
                    mCol++;
                    lAmount = SBase.Utils.SQLObjectGetDecimal(lDr[8]);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, lAmount);
                    mCol++;
                    lInvTotal += SBase.Utils.SQLObjectGetDecimal(lDr[8]);

                    mRow++;
                    lLastInvoiceID = lInvoiceID;
                }

                // Writes the total of the last invoice, which no later ID change triggers. Nothing
                // is written when the query returned no rows.
                if (lLastInvoiceID != 0)
                {
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, lInvTotal);
                    mCol++;
                    lInvTotal = 0;
                    mRow++;
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the original message and keeps the original exception as inner, so
                // the caller receives any failure.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
