/*
 * Builds the month-end posting report as a spreadsheet and returns it as a report viewer. The
 * sheet uses either a detailed layout with one row per transaction, or a summarised layout grouped
 * by GL code that can also be split by account. ViewSelectedReport finds the month-end date,
 * writes the header rows, then calls the section builders the filter selects: charges, levies,
 * expenses, receipts, supplier payments and reversals. Each builder queries SdTransactions using
 * WHERE text from a GarletorPastelExport built for that month end, writes its rows below a shared
 * row cursor, adds a bold subtotal row and adds that subtotal to a running grand total. Because
 * the cursor, the layout flags and the total live in fields, the header must be written before any
 * section runs, and the sections must finish before the grand total row. Separate helpers read
 * month-end dates, the previous month end and closing balances from GarletorMonthEnds and
 * SdTransactions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SBase;
using System.Drawing;
using System.Windows.Forms;
using GarletorUtils;
using GarletorUtils.Enums;
using GarletorUtils.Structs;

namespace TorteBex.Month_End
{
    /// <summary>
    /// Keeps the sheet cursor, the layout flags and the running total in fields, so an instance
    /// builds one report per call. ViewSelectedReport resets the cursor, the total, the export
    /// helper and the workbook at the start of each run.
    /// </summary>
    public class ViewSelected
    {
        /// <summary>
        /// Grand total of the section subtotals. ViewSelectedReport sets it to zero, and every
        /// section builder adds its own subtotal just before it returns.
        /// </summary>
        decimal mTotal;
        /// <summary>
        /// Period number within the financial year, written into the first column of every
        /// summarised row. It is recomputed from the month-end date on each report run.
        /// </summary>
        int mPeriod = 1;
        /// <summary>
        /// Supplies the WHERE text for each transaction category. It is rebuilt per report run, and
        /// calculateClosingBalance also replaces it.
        /// </summary>
        GarletorPastelExport mExport;
        /// <summary>
        /// Optional description line. It is written only when not empty, in both layouts.
        /// </summary>
        string mDescription = "";
        DateTime mMonthEndDate;

        //Export to Excel
        ClosedXML mExcelView;
        /// <summary>
        /// Column and row cursor into the sheet. mRow holds the last row used, and each write is
        /// preceded by an increment, so every section continues directly below whatever was written
        /// before it.
        /// </summary>
        int mCol;
        int mRow;

        MonthEndFilter mMonthEndFilter;
        /// <summary>
        /// Either flag selects the summarised layout. The builders test them together as
        /// "mSummarised || mGroupAccounts".
        /// </summary>
        bool mSummarised;
        /// <summary>
        /// Adds the Account column and splits the summarised rows by SdTransactions.AccountID.
        /// </summary>
        bool mGroupAccounts;

        /// <summary>
        /// A pMonthEndID of zero or less marks an estimated month end, which ignores
        /// pMonthEndFilter and runs every section. pSummarise or pGroupAccounts selects the
        /// summarised layout, and pGroupAccounts also adds the Account column. pMonthEndFilter is
        /// compared with the MonthEndFilter values. A value that matches none of them still writes
        /// the header and the grand total row, but no sections. Any failure inside the try is
        /// rethrown as "Could not run posting report", with the original exception as its inner
        /// exception.
        /// </summary>
        public TorteBex.Report ViewSelectedReport(int pMonthEndID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter)
        {
            // Main title passed to the report converter. The extra title lines travel separately
            // in lTitles.
            string tTitle = "Month End";

            // Header lines for the report viewer. Only the summarised branch fills this list; the
            // detailed branch writes its titles into the sheet instead.
            List<string> lTitles = new List<string>();

            // This runs before the try, so a failed date lookup escapes as getMonthEndDate's own
            // "Could not get Month End Date" exception and is not wrapped in the posting-report
            // message.
            mMonthEndDate = getMonthEndDate(pMonthEndID);
            Boolean isEstimatedMonthEnd = (pMonthEndID <= 0);
            // These must be set before any section builder runs, because the builders read the
            // fields, not the parameters.
            mSummarised = pSummarise;
            mGroupAccounts = pGroupAccounts;

            try
            {
                // Row 1 is left empty. The first increment below makes row 2 the first row
                // written.
                mRow = 1;
                mCol = 1;

                // Reset so that a second call on the same instance does not carry the previous
                // grand total forward.
                mTotal = 0;
                // The export helper is built for this month end and date. Every section's WHERE
                // clause comes from it, so it must exist before any builder runs.
                mExport = new GarletorPastelExport(pMonthEndID, mMonthEndDate, false);

                // Workbook name made from "Month End", the ID and the month-end date as full month
                // name and four-digit year.
                mExcelView = new ClosedXML("Month End " + pMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy"));

                // Counts months from the month after YearEnd, which the code treats as a month
                // number. With YearEnd 2: March gives 3 - 2 = 1, February gives 2 + 12 - 2 = 12,
                // January gives 1 + 12 - 2 = 11. With YearEnd 12, January gives 1 + 12 - 12 = 1.
                if (mMonthEndDate.Month <= GarletorCache.ActiveVenue.YearEnd)
                {
                    mPeriod = mMonthEndDate.Month + 12 - GarletorCache.ActiveVenue.YearEnd;
                }
                else
                {
                    mPeriod = mMonthEndDate.Month - GarletorCache.ActiveVenue.YearEnd;
                }

                // Summarised layout. Titles go to lTitles, and the sheet holds one header row with
                // eight columns, or nine when accounts are grouped.
                if (mSummarised || mGroupAccounts)
                {
                    // Row 2 is styled bold at size 8, but this branch writes no text to it.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 8);
                    // The title names the layout: Account Summary when rows are split by account,
                    // Full Summary otherwise.
                    if (pGroupAccounts)
                        lTitles.Add("Accounting system posting report - Summarised by GL code – Account Summary");
                    else
                        lTitles.Add("Accounting system posting report - Summarised by GL code – Full Summary");
                    // Second title line, giving the month-end ID and its month and year.
                    lTitles.Add("Using Month End " + pMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy"));

                    if (!String.IsNullOrEmpty(mDescription))
                    {
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, mDescription);
                    }

                    // Header row. mCol++ after each header makes the header order define the
                    // column numbers that the row writers and the subtotal rows rely on.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    // Column 1 holds the period number, so it is left-aligned like the text
                    // columns beside it.
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Posting Month");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "GL Code");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "GL Description");
                    // The Account column is inserted as column 4 only when grouping. This pushes
                    // Quantity, the three amounts and Tax % one column to the right, which is why
                    // the subtotals use columns 7 and 8 when grouping and 6 and 7 otherwise.
                    if (pGroupAccounts)
                    {
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setCellValue(mRow, mCol++, "Account");
                    }

                    // Quantity is column 4, or 5 when grouping. The summarised queries fill it
                    // with a COUNT of rows whose Quantity is not null.
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Quantity");
                    mExcelView.setColWidth(mCol, 20);
                    // The currency format is set on the whole column, so the amount cells written
                    // later by the section builders pick it up.
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount less Tax");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Amount including Tax");
                    // Tax % shows one decimal, so a rate of 15 appears as 15.0. No width is set
                    // for this column.
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Tax %");
                    // Returns the cursor to column 1 so the first data row starts at the left
                    // edge.
                    mCol = 1;
                }
                else
                {
                    // Detailed layout. The title lines and the 27-column header are written
                    // straight into the sheet.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 8);
                    // First title row: the month-end ID with its month and year, bold at size 8.
                    mExcelView.setCellValue(mRow, mCol, "Month End " + pMonthEndID.ToString() + " - " + mMonthEndDate.ToString("MMMM yyyy") + " ");

                    mRow++;
                    mExcelView.setRowFontSize(mRow, 8);
                    mExcelView.setRowFontBold(mRow);
                    // The "Generated on" line prints the month-end date as day/month/year.
                    mExcelView.setCellValue(mRow, mCol, "Generated on " + mMonthEndDate.ToString("dd/MM/yyyy"));

                    // Blank row between the title lines and the description or header.
                    mRow++;
                    if (!String.IsNullOrEmpty(mDescription))
                    {
                        mRow++;
                        mExcelView.setCellValue(mRow, mCol, mDescription);
                    }

                    // The detailed header fixes the column numbers the builders write to: Folio 1,
                    // Invoice # 2, Bank Date 5, GL Code 6, Account 11, Tax 12, Amount 13, Cancel
                    // LinkID 17, and tax rate and amount pairs in 18 to 27.
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 8);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setCellValue(mRow, mCol++, "Invoice #");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Created");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Effective Date");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Bank Date");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "GL Code");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Product Code");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setCellValue(mRow, mCol++, "Description");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Guest");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Group");
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setCellValue(mRow, mCol++, "Account");
                    mExcelView.setColWidth(mCol, 10);
                    // Column 12 (Tax) and column 13 (Amount) are currency formatted. Section
                    // subtotals and the grand total put their values in column 13.
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Amount");
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Created By");
                    mExcelView.setColWidth(mCol, 15);
                    mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel By");
                    mExcelView.setColWidth(mCol, 18);
                    mExcelView.setCellValue(mRow, mCol++, "Edit/Cancel Reason");
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setCellValue(mRow, mCol++, "Cancel LinkID");
                    // Five rate and amount pairs follow. Each rate uses one decimal and each
                    // amount uses currency format. Charges fill only the first pair, levies,
                    // expenses and payments fill all five, and reversals fill none.
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 1");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 1");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 2");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 2");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 3");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 3");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 4");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 4");
                    mExcelView.setColWidth(mCol, 10);
                    mExcelView.setColFormat(mCol, "0.0");
                    mExcelView.setCellValue(mRow, mCol++, "Tax % 5");
                    mExcelView.setColWidth(mCol, 11);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol++, "Tax Amount 5");

                    // Cursor back to column 1 before the section builders start.
                    mCol = 1;
                }

                // An estimated month end runs every section whatever the filter says. The order is
                // charges, levies, expenses, receipts, supplier payments, reversals, and that
                // order is the order of the sections on the sheet.
                if (pMonthEndFilter == (int)MonthEndFilter.All || isEstimatedMonthEnd)
                {
                    // Each builder also increments mRow before writing its heading, so this
                    // increment leaves one blank row above each section.
                    mRow++;
                    getCharges();
                    mRow++;
                    getLevies();
                    mRow++;
                    getExpenses();
                    mRow++;
                    // The first call writes receipts and supplier payments that are linked to an
                    // invoice. The call with true writes supplier payments that have no invoice
                    // link.
                    getPayments();
                    mRow++;
                    getPayments(true);
                    mRow++;
                    getReversals();
                }
                else if (pMonthEndFilter == (int)MonthEndFilter.Charges)
                {
                    mRow++;
                    getCharges();
                }
                else if (pMonthEndFilter == (int)MonthEndFilter.Levies)
                {
                    mRow++;
                    getLevies();
                }
                else if (pMonthEndFilter == (int)MonthEndFilter.Expenses)
                {
                    mRow++;
                    getExpenses();
                }
                else if (pMonthEndFilter == (int)MonthEndFilter.Payments)
                {
                    mRow++;
                    getPayments();
                    mRow++;
                    getPayments(true);
                }
                else if (pMonthEndFilter == (int)MonthEndFilter.Reversals)
                {
                    mRow++;
                    getReversals();
                }

                // For the four listed venue IDs no grand total row is written; their section
                // subtotals are still shown.
                if (GarletorCache.ActiveVenue.VenueID != 16981 && GarletorCache.ActiveVenue.VenueID != 16218 && GarletorCache.ActiveVenue.VenueID != 16082 && GarletorCache.ActiveVenue.VenueID != 17829)
                {
                    // Three increments leave two blank rows between the last section subtotal and
                    // the grand total.
                    mRow++;
                    mRow++;
                    mRow++;

                    mExcelView.setRowFontBold(mRow);
                    // The grand total uses the same cells as the section subtotals. The label goes
                    // in the Tax column and the value in "Amount including Tax" when summarised;
                    // in the detailed layout the label goes in Account (11) and the value in
                    // Amount (13).
                    if (mSummarised || mGroupAccounts)
                    {
                        if (pGroupAccounts)
                        {
                            mExcelView.setCellValue(mRow, 7, "Month End Total");
                            mExcelView.setCellValue(mRow, 8, mTotal);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, 6, "Month End Total");
                            mExcelView.setCellValue(mRow, 7, mTotal);
                        }
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 11, "Month End Total");
                        mExcelView.setCellValue(mRow, 13, mTotal);
                    }
                }

                mExcelView.setPageOrientation(true);

                // Hands the finished workbook to the converter with the title, an empty list, the
                // summarised title lines, and the month-end date as both date arguments.
                ReportConverter.FromExcelReport xReport = new ReportConverter.FromExcelReport(mExcelView, tTitle, new List<string>(), lTitles, mMonthEndDate, mMonthEndDate);
                return xReport.GetReportViewer();
            }
            catch (Exception tEx)
            {
                // Exceptions from the section builders arrive already wrapped as "Could not get
                // transactions", so the chain reads posting report, then section, then the
                // original error.
                throw new Exception("Could not run posting report", tEx);
            }
        }

        /// <summary>
        /// Writes the Sales (Charges) section: transactions that GetChargesSQLWhere selects,
        /// matched to GL codes by ProductID. It adds its subtotal to mTotal. Rows are written from
        /// mRow onward, and mRow is left on the subtotal row.
        /// </summary>
        void getCharges()
        {
            // Section subtotal. Summarised rows add SUM(Amount) per group; detailed rows add each
            // transaction's Amount.
            decimal pTotal = 0;
            try
            {
                DataTable tTable;
                string tSQL;

                if (mSummarised || mGroupAccounts)
                {
                    // Summarised result columns: 0 GLAccount, 1 COUNT of non-null Quantity, 2
                    // SUM(Tax1), 3 SUM(Amount), 4 Tax1Perc, then the account name at 5 when
                    // grouping, then GLAccountDescription at 5 or 6. The reading loop depends on
                    // these positions.
                    tSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1))," +
                        "SUM(SdTransactions.Amount)";
                    tSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        // The account-name subquery refers to SdTransactions.AccountID. That
                        // column is valid in this grouped query only because the same flag adds
                        // AccountID to the GROUP BY further down, so the two additions must change
                        // together.
                        tSQL += ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                        " WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    tSQL += ",GarletorGLCodes.GLAccountDescription";
                    // The FULL OUTER JOIN on ProductID keeps transactions whose product has no GL
                    // code row; their GLAccount is NULL and shows as "Unspecified". It also keeps
                    // GL code rows with no transaction unless the WHERE text excludes them.
                    tSQL += " FROM GarletorGLCodes " +
                        "FULL OUTER JOIN SdTransactions ON GarletorGLCodes.ProductID=SdTransactions.ProductID" +
                        mExport.GetChargesSQLWhere() +
                        " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    // Grouping by Tax1Perc gives one row per GL code per tax rate. A GL code sold
                    // at both 0 and 15 percent produces two rows.
                    tSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",SdTransactions.AccountID";
                    }
                    // Rows come out ordered by GL code, then description.
                    tSQL += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed result columns: 0 InvoiceID, 1 DateCreated, 2 DateEffective, 3
                    // Product, 4 Comments, 5 ReservationID, 6 Guest, 7 Grp, 8 Account, 9 Tax1, 10
                    // Amount, 11 UserName, 12 EditUser, 13 ChangeReason, 14 Cancel_TransactionID,
                    // 15 GLAccount, 16 Tax1Perc, 17 Tax1. InvoiceID takes the first invoice link
                    // that is not cancelled. GLAccount takes TOP 1 when several GL code rows share
                    // the product.
                    tSQL = "SELECT " +
                        " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices" +
                        " INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID" +
                        " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, " +

                        "(SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts " +
                        "WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, " +

                        "SdTransactions.Comments, SdTransactions.ReservationID, " +
                        "(SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM "  + GarletorCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID " +
                        "AND SdTransactions.ContactID IS NOT NULL) AS Guest, " +

                        "(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL) AS Grp, " +

                        "(SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, " +
                        "(SdTransactions.Tax1), " +

                        " SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, " +
                        "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID " +
                        "AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID," +
                        "(SELECT TOP 1 GarletorGLCodes.GLAccount FROM GarletorGLCodes WHERE GarletorGLCodes.ProductID = SdTransactions.ProductID) AS GLAccount,SdTransactions.Tax1Perc,SdTransactions.Tax1 " +
                        "FROM SdTransactions" +
                        mExport.GetChargesSQLWhere() + " ORDER BY SdTransactions.ProductID";
                }

                // Runs the query with no parameters. Any database error is caught below and
                // rethrown as "Could not get transactions".
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL, ""));

                // Bold section heading in column 1. It is written even when the query returns no
                // rows, followed directly by a subtotal of 0.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Sales (Charges)");

                // Position of GLAccountDescription: 6 when the account-name column comes before
                // it, 5 otherwise.
                int tIndexOffset = mGroupAccounts ? 6 : 5;

                foreach (DataRow tRow in tTable.Rows)
                {
                    // One sheet row per result row. mCol restarts at 1 so every row lines up under
                    // the header.
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        // An empty GL code, for example from a transaction with no GL code row, is
                        // shown as "Unspecified".
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[0]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[0]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[tIndexOffset]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[tIndexOffset]).Trim());

                        // The account name is blank for transactions without an AccountID, and
                        // those rows are labelled "Guest".
                        if (mGroupAccounts)
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[5]) == "" ? "Guest" : Utils.SQLObjectGetString(tRow[5]).Trim());


                        // COUNT is never NULL, so this conversion gets a whole number even for a
                        // GL code row with no matching transaction, where the count is 0.
                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(tRow[1]));

                        // Amount less tax is SUM(Amount) minus SUM(Tax1). For example, 115.00 with
                        // 15.00 tax gives 100.00.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]) - Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]));
                        // The subtotal adds the tax-inclusive figure, the same value shown in
                        // "Amount including Tax".
                        pTotal += Utils.SQLObjectGetDecimal(tRow[3]);
                        // Charges carry only Tax1Perc, so the rate is taken as it is, without the
                        // fallback the other sections use.
                        Double pDouble = Utils.SQLGetDouble(tRow[4]);
                        mExcelView.setCellValue(mRow, mCol++, pDouble);
                    }
                    else
                    {
                        // Folio is the ReservationID. The code treats -1 from SQLObjectGetId as no
                        // ID and leaves the cell blank.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[5]) != -1 ? Utils.SQLObjectGetId(tRow[5]).ToString() : "");
                        // getInvoiceNumber turns an ID of zero or less into an empty cell.
                        mExcelView.setCellValue(mRow, mCol++, this.getInvoiceNumber(Utils.SQLObjectGetId(tRow[0])));
                        // Created is written with DateTime.ToString, so it shows date and time.
                        // The effective date uses the short date format. Both follow the current
                        // culture.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[2]).ToShortDateString());
                        // Column 5 (Bank Date) is skipped for charges; only the payment section
                        // fills it.
                        mCol++;
                        // GL code from index 15, written under GL Code (column 6).
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[15]).Trim());
                        // Product name and description from index 3, under Product Code (column
                        // 7).
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[4]).Trim()); //Line Description
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[8]).Trim());
                        // Tax (index 9) and Amount (index 10) go to columns 12 and 13, the
                        // currency-formatted columns.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[13]).Trim());
                        // Cancel LinkID shows the Cancel_TransactionID, blank when SQLObjectGetId
                        // returns -1.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[14]) != -1 ? Utils.SQLObjectGetId(tRow[14]).ToString() : "");
                        // Tax1Perc and Tax1 fill the first rate and amount pair (columns 18 and
                        // 19); the other four pairs stay empty for charges.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[17]));

                        // A row linked to a positive Cancel_TransactionID is shown in red.
                        if (Utils.SQLObjectGetId(tRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }
                        // The detailed subtotal adds Amount (index 10), including rows shown in
                        // red.
                        pTotal += Utils.SQLObjectGetDecimal(tRow[10]);
                    }
                }

                // Subtotal row. Summarised: label under Tax and value under "Amount including Tax"
                // (columns 6 and 7, or 7 and 8 when grouping). Detailed: label in Account (11) and
                // value in Amount (13).
                mRow++;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Sales (Charges)");
                        mExcelView.setCellValue(mRow, 8, pTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Sales (Charges)");
                        mExcelView.setCellValue(mRow, 7, pTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Sales (Charges)");
                    mExcelView.setCellValue(mRow, 13, pTotal);
                }
                // The subtotal joins the grand total only after the section finishes. A failure
                // earlier leaves mTotal unchanged, and the exception is rethrown anyway.
                mTotal += pTotal;
            }
            catch (Exception tEx)
            {
                // Wrapped with a generic message that is the same in every section builder; the
                // inner exception tells the sections apart.
                throw new Exception("Could not get transactions", tEx);
            }
        }

        /// <summary>
        /// Writes the Levies section: transactions selected by GetLeviesSQLWhere, matched to GL
        /// codes by LevyID. It follows the same cursor and subtotal steps as getCharges, but it
        /// carries five tax rates instead of one.
        /// </summary>
        void getLevies()
        {
            decimal pTotal = 0;
            try
            {
                DataTable tTable;
                string tSQL;

                if (mSummarised || mGroupAccounts)
                {
                    tSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1))," +
                        "SUM(SdTransactions.Amount)";
                    // With five tax-rate columns at 4 to 8, the account name moves to index 9 when
                    // grouping, and GLAccountDescription to 9 or 10.
                    tSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                        " WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    tSQL += ",GarletorGLCodes.GLAccountDescription";
                    // Joined on LevyID. Transactions without a matching GL code row show as
                    // "Unspecified".
                    tSQL += " FROM GarletorGLCodes " +
                        "FULL OUTER JOIN SdTransactions ON GarletorGLCodes.LevyID=SdTransactions.LevyID" +
                        mExport.GetLeviesSQLWhere() +
                        " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    // Grouping by all five rates gives one row per GL code per combination of
                    // rates.
                    tSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",SdTransactions.AccountID";
                    }
                    tSQL += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed result columns 0 to 14 match getCharges, with the levy name at 3.
                    // GLAccount is at 15, followed by five rate and amount pairs at 16 to 25.
                    tSQL = "SELECT " +
                        " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices" +
                        " INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID" +
                        " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, " +

                        "(SELECT GarletorLevies.Name FROM GarletorLevies " +
                        "WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, " +

                        "SdTransactions.Comments, SdTransactions.ReservationID, " +
                        "(SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID " +
                        "AND SdTransactions.ContactID IS NOT NULL) AS Guest, " +

                        "(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL) AS Grp, " +

                        "(SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, " +
                        "(SdTransactions.Tax1), " +

                        " SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, " +
                        "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID " +
                        "AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                        ",(SELECT GarletorGLCodes.GLAccount FROM GarletorGLCodes WHERE GarletorGLCodes.LevyID = SdTransactions.LevyID) AS GLAccount" +
                        ",SdTransactions.Tax1Perc,SdTransactions.Tax1" +
                        ",SdTransactions.Tax2Perc,SdTransactions.Tax2" +
                        ",SdTransactions.Tax3Perc,SdTransactions.Tax3" +
                        ",SdTransactions.Tax4Perc,SdTransactions.Tax4" +
                        ",SdTransactions.Tax5Perc,SdTransactions.Tax5" +
                        " FROM SdTransactions" +
                        mExport.GetLeviesSQLWhere() + " ORDER BY SdTransactions.LevyID";
                }

                // Runs the query; errors are rethrown as "Could not get transactions".
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL, ""));

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Levies");

                // Position of GLAccountDescription: 10 after the account name when grouping, 9
                // otherwise.
                int tIndexOffset = mGroupAccounts ? 10 : 9;

                foreach (DataRow tRow in tTable.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[0]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[tIndexOffset]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[tIndexOffset]).Trim());

                        if (mGroupAccounts)
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[9]) == "" ? "Guest" : Utils.SQLObjectGetString(tRow[9]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(tRow[1]));

                        // Amount less tax subtracts only the summed Tax1, as in the other
                        // summarised sections.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]) - Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]));
                        pTotal += Utils.SQLObjectGetDecimal(tRow[3]);
                        Double pDouble = Utils.SQLGetDouble(tRow[4]);
                        // Takes the first positive rate among Tax1Perc to Tax5Perc. With rates 0,
                        // 15, 0, 0, 0 it shows 15. If none is positive, Tax5Perc is shown as read.
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[5]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[6]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[7]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[8]); }
                        mExcelView.setCellValue(mRow, mCol++, pDouble);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[5]) != -1 ? Utils.SQLObjectGetId(tRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, this.getInvoiceNumber(Utils.SQLObjectGetId(tRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[2]).ToShortDateString());
                        // Bank Date (column 5) is skipped for levies.
                        mCol++;
                        // GL code from index 15 under GL Code; the levy name from index 3 goes
                        // under Product Code.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[4]).Trim()); //Line Description
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[14]) != -1 ? Utils.SQLObjectGetId(tRow[14]).ToString() : "");
                        // Five rate and amount pairs (indices 16 to 25) fill columns 18 to 27 in
                        // order.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[17]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[18]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[19]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[20]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[21]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[22]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[23]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[24]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[25]));

                        // A row linked to a positive Cancel_TransactionID is shown in red.
                        if (Utils.SQLObjectGetId(tRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }
                        // The detailed subtotal adds Amount from index 10.
                        pTotal += Utils.SQLObjectGetDecimal(tRow[10]);
                    }
                }

                // Subtotal row in the same cells as the other sections.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Levies");
                        mExcelView.setCellValue(mRow, 8, pTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Levies");
                        mExcelView.setCellValue(mRow, 7, pTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Levies");
                    mExcelView.setCellValue(mRow, 13, pTotal);
                }
                // The levy subtotal is added to the grand total.
                mTotal += pTotal;
            }
            catch (Exception tEx)
            {
                throw new Exception("Could not get transactions", tEx);
            }
        }

        /// <summary>
        /// Writes the Cost of Sales (Expenses) section: transactions selected by
        /// GetExpensesSQLWhere, matched to GL codes by ExpenseTypeID. Columns, tax-rate handling
        /// and subtotals follow getLevies.
        /// </summary>
        void getExpenses()
        {
            decimal pTotal = 0;
            try
            {
                DataTable tTable;
                string tSQL;

                if (mSummarised || mGroupAccounts)
                {
                    tSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1))," +
                        "SUM(SdTransactions.Amount)";
                    // The five rate columns are at indices 4 to 8, so the account name and the
                    // description positions match getLevies.
                    tSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                        " WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    tSQL += ",GarletorGLCodes.GLAccountDescription";
                    // Joined on ExpenseTypeID. Transactions of an expense type without a GL code
                    // row show as "Unspecified".
                    tSQL += " FROM GarletorGLCodes " +
                        "FULL OUTER JOIN SdTransactions ON GarletorGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID" +
                        mExport.GetExpensesSQLWhere() +
                        " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    // The GROUP BY must list the same rate columns as the SELECT, so the SQL
                    // grouping stays valid.
                    tSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",SdTransactions.AccountID";
                    }
                    tSQL += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed result columns match getLevies, with the expense type name at index
                    // 3 and rows ordered by ExpenseTypeID.
                    tSQL = "SELECT " +
                        " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices" +
                        " INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID" +
                        " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, " +

                        "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes " +
                        "WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, " +

                        "SdTransactions.Comments, SdTransactions.ReservationID, " +
                        "(SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID " +
                        "AND SdTransactions.ContactID IS NOT NULL) AS Guest, " +

                        "(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL) AS Grp, " +

                        "(SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" +
                        "SdTransactions.Tax1), " +

                        " SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, " +
                        "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID " +
                        "AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                        ",(SELECT GarletorGLCodes.GLAccount FROM GarletorGLCodes WHERE GarletorGLCodes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS GLAccount" +
                        ",SdTransactions.Tax1Perc,SdTransactions.Tax1" +
                        ",SdTransactions.Tax2Perc,SdTransactions.Tax2" +
                        ",SdTransactions.Tax3Perc,SdTransactions.Tax3" +
                        ",SdTransactions.Tax4Perc,SdTransactions.Tax4" +
                        ",SdTransactions.Tax5Perc,SdTransactions.Tax5" +
                        " FROM SdTransactions" +
                        mExport.GetExpensesSQLWhere() + " ORDER BY SdTransactions.ExpenseTypeID";
                }

                // Runs the query; errors are rethrown as "Could not get transactions".
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL, ""));

                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Cost of Sales (Expenses)");

                // Position of GLAccountDescription: 10 when grouping, 9 otherwise.
                int tIndexOffset = mGroupAccounts ? 10 : 9;

                foreach (DataRow tRow in tTable.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[0]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[tIndexOffset]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[tIndexOffset]).Trim());

                        if (mGroupAccounts)
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[9]) == "" ? "Guest" : Utils.SQLObjectGetString(tRow[9]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(tRow[1]));

                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]) - Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]));
                        pTotal += Utils.SQLObjectGetDecimal(tRow[3]);
                        // The first positive rate among the five is shown. For example, 0 then 14
                        // gives 14.
                        Double pDouble = Utils.SQLGetDouble(tRow[4]);
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[5]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[6]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[7]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[8]); }
                        mExcelView.setCellValue(mRow, mCol++, pDouble);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[5]) != -1 ? Utils.SQLObjectGetId(tRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, this.getInvoiceNumber(Utils.SQLObjectGetId(tRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[2]).ToShortDateString());
                        // Bank Date (column 5) is skipped for expenses.
                        mCol++;
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[15]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[4]).Trim()); //Line Description
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[14]) != -1 ? Utils.SQLObjectGetId(tRow[14]).ToString() : "");
                        // Rate and amount pairs fill columns 18 to 27.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[16]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[17]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[18]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[19]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[20]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[21]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[22]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[23]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[24]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[25]));

                        // Red font marks rows linked to a positive Cancel_TransactionID.
                        if (Utils.SQLObjectGetId(tRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }
                        // The subtotal adds the detailed Amount, index 10.
                        pTotal += Utils.SQLObjectGetDecimal(tRow[10]);
                    }
                }

                // Expense subtotal row, placed like the others.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Cost of Sales (Expenses)");
                        mExcelView.setCellValue(mRow, 8, pTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Cost of Sales (Expenses)");
                        mExcelView.setCellValue(mRow, 7, pTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Cost of Sales (Expenses)");
                    mExcelView.setCellValue(mRow, 13, pTotal);
                }
                // The expense subtotal is added to the grand total.
                mTotal += pTotal;
            }
            catch (Exception tEx)
            {
                throw new Exception("Could not get transactions", tEx);
            }
        }

        /// <summary>
        /// Writes one of the two payment sections, selected by pIsSupplierPayment and matched to GL
        /// codes by PaymentTypeID. When false it keeps every payment type except SUPPLIER, plus
        /// SUPPLIER transactions that have an invoice link. When true it keeps only SUPPLIER
        /// transactions without one. Together the two calls split supplier payments by whether an
        /// invoice link exists.
        /// </summary>
        void getPayments(bool pIsSupplierPayment = false)
        {
            decimal pTotal = 0;
            try
            {
                DataTable tTable;
                string tSQL;

                if (mSummarised || mGroupAccounts)
                {
                    tSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),SUM((SdTransactions.Tax1))," +
                        "SUM(SdTransactions.Amount)";
                    // Same summarised column positions as getLevies: rates at 4 to 8, account name
                    // at 9 when grouping, description at 9 or 10.
                    tSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                        " WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    tSQL += ",GarletorGLCodes.GLAccountDescription";
                    // The supplier condition is appended with " AND", so it depends on
                    // GetPaymentsSQLWhere returning a WHERE clause. The invoice-link check takes
                    // any SxInvoiceTransaction row, whether or not it is cancelled.
                    tSQL += " FROM GarletorGLCodes " +
                        "FULL OUTER JOIN SdTransactions ON GarletorGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID" +
                        mExport.GetPaymentsSQLWhere() +
                        (!pIsSupplierPayment ? " AND  ((SdTransactions.PaymentTypeID <> " + (int)PaymentType.SUPPLIER + ") OR ((SdTransactions.PaymentTypeID = " + (int)PaymentType.SUPPLIER + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))" : " AND  ((SdTransactions.PaymentTypeID = " + (int)PaymentType.SUPPLIER + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))") +
                        " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    // GROUP BY rates matching the SELECT list.
                    tSQL += ",Tax1Perc,Tax2Perc,Tax3Perc,Tax4Perc,Tax5Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",SdTransactions.AccountID";
                    }
                    tSQL += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed result columns 0 to 14 match getCharges, with the payment type name
                    // at 3. BankDate is inserted at 15, which pushes GLAccount to 16 and the rate
                    // and amount pairs to 17 to 26.
                    tSQL = "SELECT " +
                        " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices" +
                        " INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID" +
                        " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, " +

                            "(SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes " +
                            "WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment, " +

                        "SdTransactions.Comments, SdTransactions.ReservationID, " +
                        "(SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID " +
                        "AND SdTransactions.ContactID IS NOT NULL) AS Guest, " +

                        "(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL) AS Grp, " +

                        "(SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" +
                        "SdTransactions.Tax1), " +

                        " SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, " +
                        "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID " +
                        "AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID, " +
                        "SdTransactions.BankDate" +//added bank date
                        ",(SELECT GarletorGLCodes.GLAccount FROM GarletorGLCodes WHERE GarletorGLCodes.PaymentTypeID = SdTransactions.PaymentTypeID) AS GLAccount" +
                        ",SdTransactions.Tax1Perc,SdTransactions.Tax1" +
                        ",SdTransactions.Tax2Perc,SdTransactions.Tax2" +
                        ",SdTransactions.Tax3Perc,SdTransactions.Tax3" +
                        ",SdTransactions.Tax4Perc,SdTransactions.Tax4" +
                        ",SdTransactions.Tax5Perc,SdTransactions.Tax5" +
                        " FROM SdTransactions" +
                        mExport.GetPaymentsSQLWhere() +
                        (!pIsSupplierPayment ? " AND  ((SdTransactions.PaymentTypeID <> " + (int)PaymentType.SUPPLIER + ") OR ((SdTransactions.PaymentTypeID = " + (int)PaymentType.SUPPLIER + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NOT NULL)))" : " AND  ((SdTransactions.PaymentTypeID = " + (int)PaymentType.SUPPLIER + ") AND ((SELECT TOP 1 X.InvoiceID FROM SxInvoiceTransaction X WHERE X.TransactionID = SdTransactions.TransactionID) IS NULL))") +
                        " ORDER BY SdTransactions.PaymentTypeID";
                }

                // Runs the query; errors are rethrown as "Could not get transactions".
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL, ""));

                mRow++;
                mExcelView.setRowFontBold(mRow);
                // The heading distinguishes the two calls. Both sections use the subtotal label
                // "Total Payments".
                mExcelView.setCellValue(mRow, 1, pIsSupplierPayment ? "Payments (Suppliers)" : "Payments (Receipts)");

                // Position of GLAccountDescription: 10 when grouping, 9 otherwise.
                int tIndexOffset = mGroupAccounts ? 10 : 9;

                foreach (DataRow tRow in tTable.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {

                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[0]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[0]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[tIndexOffset]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[tIndexOffset]).Trim());

                        if (mGroupAccounts)
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[9]) == "" ? "Guest" : Utils.SQLObjectGetString(tRow[9]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(tRow[1]));

                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]) - Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]));
                        pTotal += Utils.SQLObjectGetDecimal(tRow[3]);
                        // The first positive rate among Tax1Perc to Tax5Perc is shown; otherwise
                        // Tax5Perc as read.
                        Double pDouble = Utils.SQLGetDouble(tRow[4]);
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[5]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[6]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[7]); }
                        if (pDouble <= 0) { pDouble = Utils.SQLGetDouble(tRow[8]); }
                        mExcelView.setCellValue(mRow, mCol++, pDouble);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[5]) != -1 ? Utils.SQLObjectGetId(tRow[5]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, this.getInvoiceNumber(Utils.SQLObjectGetId(tRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[2]).ToShortDateString());
                        // Only this section fills Bank Date (column 5), using the BankDate at
                        // index 15 in short date format.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[15]).ToShortDateString());
                        // GL code from index 16, one position later than in the other sections
                        // because of BankDate.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[16]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[3]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[4]).Trim()); //Line Description
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[6]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[7]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[8]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[9]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[10]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[11]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[12]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[13]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[14]) != -1 ? Utils.SQLObjectGetId(tRow[14]).ToString() : "");
                        // Rate and amount pairs from indices 17 to 26 fill columns 18 to 27.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[17]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[18]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[19]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[20]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[21]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[22]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[23]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[24]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLGetDouble(tRow[25]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[26]));

                        // A row linked to a positive Cancel_TransactionID is shown in red.
                        if (Utils.SQLObjectGetId(tRow[14]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }
                        // The detailed subtotal adds Amount at index 10, the same position as in
                        // the other sections.
                        pTotal += Utils.SQLObjectGetDecimal(tRow[10]);
                    }
                }

                // Subtotal row; both payment sections label it "Total Payments".
                mRow++;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Payments");
                        mExcelView.setCellValue(mRow, 8, pTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Payments");
                        mExcelView.setCellValue(mRow, 7, pTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Payments");
                    mExcelView.setCellValue(mRow, 13, pTotal);
                }
                // Each of the two payment calls adds its own subtotal to the grand total.
                mTotal += pTotal;
            }
            catch (Exception tEx)
            {
                throw new Exception("Could not get transactions", tEx);
            }
        }



        void getReversals()
        {
            decimal pTotal = 0;
            try
            {
                DataTable tTable;
                string tSQL;
                if (mSummarised || mGroupAccounts)
                {
                    // Summarised sums are multiplied by -1, so the amount less tax, the tax and
                    // the subtotal all take the reversed sign. Only Tax1Perc is selected.
                    tSQL = "SELECT GLAccount,COUNT(SdTransactions.Quantity),(SUM(SdTransactions.Tax1) * -1)," +
                        "(SUM(SdTransactions.Amount) * -1)";
                    tSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                        " WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL)";
                    }
                    tSQL += ",GarletorGLCodes.GLAccountDescription";
                    // The join matches a GL code row on product, levy, payment type or expense
                    // type. A transaction that matches GL code rows on more than one key joins to
                    // each of them.
                    tSQL += " FROM GarletorGLCodes " +
                       "FULL OUTER JOIN SdTransactions ON GarletorGLCodes.ProductID=SdTransactions.ProductID OR " +
                       " GarletorGLCodes.LevyID=SdTransactions.LevyID OR " +
                       " GarletorGLCodes.PaymentTypeID=SdTransactions.PaymentTypeID OR " +
                       " GarletorGLCodes.ExpenseTypeID=SdTransactions.ExpenseTypeID" +
                       mExport.GetReversalsSQLWhere() +
                       " GROUP BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                    // Grouped by Tax1Perc only, matching the single rate in the SELECT list.
                    tSQL += ",Tax1Perc";
                    if (mGroupAccounts)
                    {
                        tSQL += ",SdTransactions.AccountID";
                    }
                    tSQL += " ORDER BY GarletorGLCodes.GLAccount,GarletorGLCodes.GLAccountDescription";
                }
                else
                {
                    // Detailed result columns: 0 InvoiceID, 1 DateCreated, 2 DateEffective, 3
                    // Product, 4 Levy, 5 Payment, 6 Expense, 7 Comments, 8 ReservationID, 9 Guest,
                    // 10 Grp, 11 Account, 12 negated Tax1, 13 negated Amount, 14 UserName, 15
                    // EditUser, 16 ChangeReason, 17 Cancel_TransactionID. No GL code or tax-rate
                    // columns are selected.
                    tSQL = "SELECT " +
                        " (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices" +
                        " INNER JOIN SxInvoiceTransaction ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID" +
                        " WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, SdTransactions.DateCreated, SdTransactions.DateEffective, " +

                        "(SELECT (GarletorProducts.Name + ' ' + GarletorProducts.Description) FROM GarletorProducts " +
                        "WHERE GarletorProducts.ProductID = SdTransactions.ProductID AND SdTransactions.ProductID IS NOT NULL) AS Product, " +

                        "(SELECT GarletorLevies.Name FROM GarletorLevies " +
                        "WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL) AS Levy, " +

                        "(SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes " +
                        "WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID AND SdTransactions.PaymentTypeID IS NOT NULL) AS Payment, " +

                        "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes " +
                        "WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID AND SdTransactions.ExpenseTypeID IS NOT NULL) AS Expense, " +

                        "SdTransactions.Comments, SdTransactions.ReservationID, " +
                        "(SELECT (ISNULL(con.Lastname, '') + ' ' + ISNULL(con.Firstname, '')) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS con WHERE con.ContactID=SdTransactions.ContactID " +
                        "AND SdTransactions.ContactID IS NOT NULL) AS Guest, " +

                        "(SELECT GroupName FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID " +
                        "AND SdTransactions.ReservationID IS NOT NULL) AS Grp, " +

                        "(SELECT acc.Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " AS acc WHERE acc.AccountID = SdTransactions.AccountID AND SdTransactions.AccountID IS NOT NULL ) AS Account, (" +
                        "SdTransactions.Tax1 * -1), " +

                        " (SdTransactions.Amount * -1), (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName, " +
                        "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WHERE SdUsers.UserID = SdTransactions.Change_UserID " +
                        "AND SdTransactions.Change_UserID IS NOT NULL) AS EditUser, SdTransactions.ChangeReason, SdTransactions.Cancel_TransactionID" +
                        " FROM SdTransactions" +
                        mExport.GetReversalsSQLWhere() + " ORDER BY SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";
                }
                // GetDataSet2 takes a parameter list, unlike GetDataSet1. @DateChanged carries the
                // month-end date to the reversal WHERE text.
                List<DBParam> pParams= new List<DBParam>();
                DBParam pParam = new DBParam();
                pParam.Name = "@DateChanged";
                pParam.DBType = System.Data.DbType.DateTime;
                pParam.Value = mMonthEndDate;
                pParams.Add(pParam);
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(tSQL, pParams));

                mRow++;
                mExcelView.setRowFontBold(mRow);
                // Bold heading in column 1, written even when no rows return.
                mExcelView.setCellValue(mRow, 1, "Corrections/Reversals for transactions recorded on previous month-end");

                // With only one rate column, GLAccountDescription is at 6 when grouping and 5
                // otherwise, as in getCharges.
                int tIndexOffset = mGroupAccounts ? 6 : 5;

                foreach (DataRow tRow in tTable.Rows)
                {
                    mRow++;
                    mCol = 1;

                    if (mSummarised || mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, mCol++, mPeriod);
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[0]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[0]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[tIndexOffset]) == "" ? "Unspecified" : Utils.SQLObjectGetString(tRow[tIndexOffset]).Trim());

                        // Tax1Perc is read before the account column is written and placed last,
                        // with no fallback to other rates.
                        Double pDouble = Utils.SQLGetDouble(tRow[4]);

                        if (mGroupAccounts)
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[5]) == "" ? "Guest" : Utils.SQLObjectGetString(tRow[5]).Trim());

                        mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(tRow[1]));

                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]) - Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[2]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[3]));

                        mExcelView.setCellValue(mRow, mCol++, pDouble);
                        pTotal += Utils.SQLObjectGetDecimal(tRow[3]);
                    }
                    else
                    {
                        // Folio comes from index 8, because four item-name columns come before
                        // ReservationID here.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[8]) != -1 ? Utils.SQLObjectGetId(tRow[8]).ToString() : "");
                        mExcelView.setCellValue(mRow, mCol++, this.getInvoiceNumber(Utils.SQLObjectGetId(tRow[0])));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[1]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(tRow[2]).ToShortDateString());
                        // Both Bank Date (5) and GL Code (6) stay empty, because the detailed
                        // reversal query selects neither.
                        mCol++;
                        mCol++;
                        // The item is the product, levy, payment or expense name, whichever is set.
                        if (tRow[3] != null)
                        {
                            // The names are joined in the order product, levy, payment, expense,
                            // and the result is trimmed into Product Code (column 7).
                            mExcelView.setCellValue(mRow, mCol++, (Utils.SQLObjectGetString(tRow[3]) + Utils.SQLObjectGetString(tRow[4]) + Utils.SQLObjectGetString(tRow[5]) + Utils.SQLObjectGetString(tRow[6])).Trim());
                        }
                        // An ADO.NET DataRow returns DBNull.Value rather than null for an empty
                        // field, so these checks pass for each row. mCol then advances once per
                        // write, which keeps comments, guest and group in columns 8 to 10.
                        if (tRow[7] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[7]).Trim());
                        }
                        if (tRow[9] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[9]).Trim());
                        }
                        if (tRow[10] != null)
                        {
                            mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[10]).Trim());
                        }
                        // The account name from index 11 lands in column 11.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[11]).Trim());
                        // Negated tax and amount from indices 12 and 13 go to the currency columns
                        // 12 and 13.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[12]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(tRow[13]));
                        // User, editor and reason fill columns 14 to 16; the editor and reason are
                        // written without trimming.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[14]).Trim());
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[15]));
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(tRow[16]));
                        // Cancel LinkID in column 17; nothing is written to the rate and amount
                        // pairs.
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(tRow[17]) != -1 ? Utils.SQLObjectGetId(tRow[17]).ToString() : "");

                        // Red font for rows linked to a positive Cancel_TransactionID.
                        if (Utils.SQLObjectGetId(tRow[17]) > 0)
                        {
                            mExcelView.setRowFontColor(mRow, Color.Red);
                        }
                        // The subtotal adds the negated amount, so reversals of positive postings
                        // lower the grand total.
                        pTotal += Utils.SQLObjectGetDecimal(tRow[13]);
                    }

                }
                // Reversal subtotal row, in the same cells as the other sections.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                if (mSummarised || mGroupAccounts)
                {
                    if (mGroupAccounts)
                    {
                        mExcelView.setCellValue(mRow, 7, "Total Corrections/Reversals");
                        mExcelView.setCellValue(mRow, 8, pTotal);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, 6, "Total Corrections/Reversals");
                        mExcelView.setCellValue(mRow, 7, pTotal);
                    }
                }
                else
                {
                    mExcelView.setCellValue(mRow, 11, "Total Corrections/Reversals");
                    mExcelView.setCellValue(mRow, 13, pTotal);
                }
                // The reversal subtotal is added to the grand total; it is the last section in the
                // All sequence.
                mTotal += pTotal;
            }
            catch (Exception tEx)
            {
                // Rethrown with the same generic message as the other sections.
                throw new Exception("Could not get transactions", tEx);
            }
        }



        /// <summary>
        /// Returns the MonthEndDate stored for pMonthEndID. If no row matches, for example for an
        /// estimated ID of zero or less with no stored month end, it returns the current local time
        /// from DateTime.Now. If several rows match, the last one read wins.
        /// </summary>
        DateTime getMonthEndDate(int pMonthEndID)
        {
            DateTime pDate = DateTime.Now;

            try
            {
                // The ID is an int, so the query text holds only its digits.
                foreach (DataRow pRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM GarletorMonthEnds WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
                {
                    pDate = Utils.SQLObjectGetDateTime(pRow[0]);
                }
            }
            catch (Exception tEx)
            {
                // Failures are wrapped as "Could not get Month End Date". In ViewSelectedReport
                // this happens outside its try block.
                throw new Exception("Could not get Month End Date", tEx);
            }

            return pDate;
        }

        /// <summary>
        /// Turns an invoice ID into cell text. Zero or less gives an empty string, so a transaction
        /// without an invoice link, or an ID of -1, leaves Invoice # blank; 1234 gives "1234".
        /// </summary>
        string getInvoiceNumber(int invoiceID)
        {

            if (invoiceID <= 0)
            {
                return "";

            }
            else
            {
                return invoiceID.ToString();
            }
        }

        /// <summary>
        /// Returns the CloseBalance of the month end before pMonthEndID. That is 0 when
        /// getPreviousMonthEndID finds none (-1), or when that month end has no GarletorMonthEnds
        /// row.
        /// </summary>
        decimal getPreviousClosingBalance(int pMonthEndID)
        {
            decimal tTotal = 0;

            try
            {
                int tPreviousMonthEndID = getPreviousMonthEndID(pMonthEndID);
                if (tPreviousMonthEndID <= 0)
                {
                    return tTotal;
                }

                DataTable tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT CloseBalance FROM GarletorMonthEnds WHERE MonthEndID=" + tPreviousMonthEndID.ToString(), ""));
                if (tTable.Rows.Count > 0)
                {
                    // Only the first row's first field is read; the query selects a single column
                    // by ID.
                    tTotal = Utils.SQLObjectGetDecimal(tTable.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception tEx)
            {
                // Failures from the lookup or the read are wrapped as "Could not get closing
                // balance".
                throw new Exception("Could not get closing balance", tEx);
            }

            return tTotal;
        }

        /// <summary>
        /// Sums SdTransactions.Amount over the charges, levies, expenses, payments and reversals
        /// WHERE texts for pMonthEndID. It replaces the mExport field as a side effect. Payments
        /// are summed once, with no supplier split, and reversal amounts are added as stored.
        /// </summary>
        decimal calculateClosingBalance(int pMonthEndID)
        {
            decimal tTotal = 0;
            DataTable tTable = null;

            try
            {
                // The date lookup runs inside this try, so its failure surfaces as "Could not get
                // closing balance".
                DateTime tDate = getMonthEndDate(pMonthEndID);
                mExport = new GarletorPastelExport(pMonthEndID, tDate, false);

                // One base SELECT is reused; each category's WHERE text is appended to it in turn.
                string tSQL = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions";
                //charges
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL + mExport.GetChargesSQLWhere(), ""));
                if (tTable.Rows.Count > 0)
                {
                    // SUM over no rows still returns one row, holding NULL, which
                    // SQLObjectGetDecimal converts before it is added.
                    tTotal = tTotal + Utils.SQLObjectGetDecimal(tTable.Rows[0].ItemArray[0]);
                }
                //levies
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL + mExport.GetLeviesSQLWhere(), ""));
                if (tTable.Rows.Count > 0)
                {
                    tTotal = tTotal + Utils.SQLObjectGetDecimal(tTable.Rows[0].ItemArray[0]);
                }
                //expenses
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL + mExport.GetExpensesSQLWhere(), ""));
                if (tTable.Rows.Count > 0)
                {
                    tTotal = tTotal + Utils.SQLObjectGetDecimal(tTable.Rows[0].ItemArray[0]);
                }
                //payments
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(tSQL + mExport.GetPaymentsSQLWhere(), ""));
                if (tTable.Rows.Count > 0)
                {
                    tTotal = tTotal + Utils.SQLObjectGetDecimal(tTable.Rows[0].ItemArray[0]);
                }
                //reversals
                List<DBParam> tParams = new List<DBParam>();
                // The reversal WHERE text needs @DateChanged, here bound to this month end's own
                // date rather than mMonthEndDate.
                DBParam tParam = new DBParam();
                tParam.Name = "@DateChanged";
                tParam.DBType = System.Data.DbType.DateTime;
                tParam.Value = tDate;
                tParams.Add(tParam);
                // Only the reversal query goes through GetDataSet2 with parameters.
                tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(tSQL + mExport.GetReversalsSQLWhere(), tParams));
                if (tTable.Rows.Count > 0)
                {
                    tTotal = tTotal + Utils.SQLObjectGetDecimal(tTable.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception tEx)
            {
                // Any failure in the five sums is wrapped as "Could not get closing balance".
                throw new Exception("Could not get closing balance", tEx);
            }

            return tTotal;
        }

        /// <summary>
        /// Returns the highest MonthEndID below pMonthEndID that appears in
        /// SdTransactions.MonthEndID, or -1 if there is none. For example, with month ends 3, 5 and
        /// 7, where only 3 and 5 have transactions, an ID of 7 gives 5. It is static, so it uses no
        /// instance state.
        /// </summary>
        static int getPreviousMonthEndID(int pMonthEndID)
        {
            int tID = -1;

            try
            {
                DataTable tTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndID FROM GarletorMonthEnds WHERE MonthEndID<" + pMonthEndID.ToString() + " AND MonthEndID IN (SELECT MonthEndID FROM SdTransactions) ORDER BY MonthEndID DESC", ""));
                if (tTable.Rows.Count > 0)
                {
                    // The descending sort puts the nearest earlier month end first, and only that
                    // row is read.
                    tID = Utils.SQLObjectGetId(tTable.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception tEx)
            {
                // Failures are wrapped as "Could not load Month End ID".
                throw new Exception("Could not load Month End ID", tEx);
            }

            return tID;
        }
    }
}
