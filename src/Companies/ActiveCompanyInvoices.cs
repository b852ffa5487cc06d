/*
 * Builds a two-column spreadsheet of the item lines on uncancelled invoices issued in a date range
 * to accounts outside the Company and CompanyInvoice account types, then converts it to a Report.
 * Generate sets the column formats and writes a header block, then hands the sheet to
 * getInvTransactions. That method runs one query and appends each invoice as a heading, its item
 * rows and a total row. Both methods share mExcelView and the mRow/mCol cursor, so
 * getInvTransactions must run after Generate has reset them and written the header. The finished
 * sheet is converted and kept in Report.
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
    public class ActiveCompanyInvoices
    {
        /// <summary>
        /// Write cursor shared by Generate and getInvTransactions. Rows and columns are 1-based,
        /// and each write step advances the cursor so the next invoice continues below the last
        /// one.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Recreated on every Generate call, so a second call starts a fresh sheet rather than
        /// appending to the old one.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>The sheet that Generate filled, as a Report.</summary>
        public Report Report { get; private set; }

        /// <summary>
        /// pByEffective picks IssueDate (true) or DateCreated (false) for the range test.
        /// getInvTransactions either returns true or throws, so the result is true whenever
        /// Generate returns normally.
        /// </summary>
        public bool Generate(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            bool lReturn = false;

            mExcelView = new ClosedXML("DetailedActiveAccountInvoices");
            mRow = 1;
            mCol = 1;
            // Column 1 holds labels and item text in Excel text format ("@"); column 2 holds
            // amounts in the currency format, right aligned. Amount cells written later pick up
            // these column settings.
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 40);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Name);
            mRow++;
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            // The "/" in these custom formats is the current culture's date separator, so the
            // printed separator follows the machine's culture.
            mExcelView.setCellValue(mRow, mCol, "Active Company Invoices: " + pStartDate.Date.ToString("dd/MM/yyyy") + " to " + pEndDate.Date.ToString("dd/MM/yyyy"));
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Generated on " + DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss") + "");
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "");
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "This report lists all details contained on all invoices issued to all companies between a user defined time period. Invoices are listed in ascending order of Invoice number.");
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "The report may be produced by Effective or Creation date.");
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "Effective date is the date the invoice becomes effective and is normally the same as the capture date (i.e. the date the invoice was created), but may be changed to reflect a more accurate date.");
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "The capture date may not be changed and is the date the invoice was created.");
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "The report indicates each item that was on each of these invoices as well as their amounts and the total for each individual invoice.");
            mRow++;
            // mRow is now 11: venue name at row 1, blank row 2, title, generation time, blank row
            // 5, then five explanation rows, so the first invoice starts at row 11.
            string lAccountFilter = "";
            string lJoinStr = "";

            // Joins the shared accounts table and the account types so the filter can test each
            // invoice's account type. The IS NOT NULL test then drops invoices that the outer join
            // kept without an account.
            lJoinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) ON " +
                                            "" + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
                                                " LEFT OUTER JOIN GarletorAccountTypes (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            // Only invoices linked to an account are included, and the Company and CompanyInvoice
            // account types are left out.
            lAccountFilter = " AND SdInvoices.AccountID IS NOT NULL  AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)SdlAccountTypes.Company + " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)SdlAccountTypes.CompanyInvoice;
            // false selects uncancelled invoices and also adds a test that drops cancelled
            // invoice-transaction links.
            lReturn = getInvTransactions(pStartDate, pEndDate, lAccountFilter, lJoinStr, false, pByEffective);
            // The explanation list is empty because the explanation text is already written into
            // the sheet rows.
            Report = ReportConverter.Converter.ConvertFromExcel(mExcelView, "Active Company Invoices", new List<string>(), pStartDate, pEndDate);

            return lReturn;
        }

        /// <summary>
        /// pWhereStr is appended after the date test and must start with " AND". pJoinStr is
        /// inserted right after the SdInvoices join so its tables can be used in the WHERE clause.
        /// </summary>
        private bool getInvTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr, string pJoinStr, bool pIsCancelled, bool pByEffective)
        {
            bool lReturn = false;
            decimal lAmount = 0;
            int lLastInvoiceID = 0;
            int lInvoiceID = 0;
            decimal lInvTotal = 0;
            string lWhere = "";
            if (pByEffective == true)
            {
                lWhere = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else
            {
                lWhere = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }

            try
            {
                // Reader columns read below: 0 invoice ID, 1 invoice comments, 2 creation date, 3
                // creator name, 7 item comments, 8 amount. Ordering by InvoiceID first keeps each
                // invoice's lines together, which the grouping loop depends on.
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
                // The end bound is moved to the last second of the end day, so 31/03 becomes 31/03
                // 23:59:59 and the whole end day is included.
                lParameters.Add(new DBParam { Name = "@EndDate", DBType = System.Data.DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });

                DataTable lDt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSQL, lParameters));
                foreach (DataRow lDr in lDt.Rows)
                {
                    // Control-break grouping: a new invoice ID closes the previous invoice with
                    // its total and opens a new heading. An lLastInvoiceID of 0 means no invoice
                    // has been written yet.
                    lInvoiceID = SBase.Utils.SQLObjectGetId(lDr[0]);

                    if (lInvoiceID != lLastInvoiceID)
                    {
                        if (lLastInvoiceID != 0)
                        {
                            // Writes the finished invoice's Total row followed by one blank row,
                            // then resets lInvTotal for the next invoice.
                            mCol = 1;
                            mExcelView.setRowFontBold(mRow);

                            mExcelView.setCellValue(mRow, mCol, "Total");
                            mCol++;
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
                        // Second heading line: invoice comments, creation date and creator name.
                        mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(lDr[1]).Trim() + " - Generated on : " + SBase.Utils.SQLObjectGetDateTime(lDr[2]).ToString("dd/MM/yyyy") + " - By: " + (SBase.Utils.SQLObjectGetString(lDr[3]).Trim()));
                        mCol = 1;
                        mRow++;
                    }

                    mCol = 1;

                    // One row per invoice line. Example: invoice 101 with lines of 50.00 and 25.50
                    // gives two heading rows, two item rows, then a Total row of 75.50 and a blank
                    // row.
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(lDr[7]).Trim());
                    mCol++;
                    lAmount = SBase.Utils.SQLObjectGetDecimal(lDr[8]);

                    mExcelView.setCellValue(mRow, mCol, lAmount);
                    mCol++;
                    lInvTotal += SBase.Utils.SQLObjectGetDecimal(lDr[8]);

                    mRow++;
                    lLastInvoiceID = lInvoiceID;
                }

                // Closes the last invoice, which no later ID change can trigger. When the query
                // returned no rows, nothing is written.
                if (lLastInvoiceID != 0)
                {
                    mCol = 1;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, mCol, "Total");
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, lInvTotal);
                    mCol++;
                    lInvTotal = 0;
                    mRow++;
                    mRow++;
                }

                lReturn = true;
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception, so
                // every failure reaches the caller.
                throw new Exception(ex.Message, ex);
            }
            return lReturn;
        }
    }
}
