/*
 * Builds the debtors aged analysis as a spreadsheet and converts it into a Report.
 * AgedAnalysisReport writes a seven-column header row and fetches ageing rows from
 * SdhDebtor.GetDebtorAgeingAnalysis. It then writes one row for each debtor that has a non-zero
 * balance and passes the account-type filter, adding that debtor's buckets to running totals.
 * Finally it sorts the debtor rows and appends a bold totals row. The worksheet position is held
 * in the fields mExcelView, col and mRow, which the method resets at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlTypes;
using SBase;
using DatabaseHandlers;
using GarletorUtils;
using TorteBex.ReportConverter;
using GarletorUtils.Structs;

namespace TorteBex.Debtors
{
    public class AgedAnalysis
    {
        #region Variables
        /// <summary>
        /// Worksheet being built; a new instance replaces it at the start of every report call.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, 1-based; column 1 holds the name and columns 2 to 7 hold the figures.
        /// </summary>
        private int col;
        /// <summary>
        /// Row cursor, 1-based; after each data row it points at the next free row.
        /// </summary>
        int mRow;
        #endregion

        /// <summary>
        /// Classifies a debtor row: Debtor when it has a company account ID above zero, GuestDebtor
        /// otherwise.
        /// </summary>
        enum debtorType
        {
            Unspecified,
            Debtor,
            GuestDebtor
        }

        /// <summary>
        /// Pairs a debtor ID with its type; mID holds the account ID for Debtor and the reservation
        /// ID for GuestDebtor.
        /// </summary>
        struct tagStruct
        {
            public int mID;
            
            public debtorType mType;
        }

        #region Public Methods
        //function to process aged analysis report for debtors
        public Report AgedAnalysisReport(DateTime pStartDate, bool pExcludeDeposits, bool pInclRetainCredit, bool pInclExpenses, bool pAll, bool pGuestOnly, bool pCompaniesOnly)
        {
            tagStruct tag;
            // Running bucket totals over the debtors actually written; they fill the final row.
            decimal days120;
            decimal days90;
            decimal days60;
            decimal days30;
            decimal currentDays;
            decimal runBalance;
            // Descriptive lines passed to Converter.ConvertFromExcel together with the worksheet;
            // the first line repeats the title.
            List<string> infolist = new List<string>();

            string reportTitle = "Debtors Aged Analysis";

            //generate report information related to the report type
            infolist.Add("Debtors Aged Analysis");
            infolist.Add("The age analysis report consists of all invoices where an outstanding balance exists after allocation of any payment and/or expense has been processed, between the user specified time period.");
            infolist.Add("It also reports on any payments and expenses that have been recorded and not allocated.");
            infolist.Add("The ageing is done using the invoice creation date as the measure of how old the debt is, and includes ageing debt for current, 30 days, 60 days, 90 days and 120 days.");
            infolist.Add("User is given the option of displaying all account types, only guest accounts or only company accounts.");

            //initialise the excel object
            mExcelView = new ClosedXML("Debtors Aged Analysis");
            // Header row: the name comes first, then the five buckets from oldest to current, then
            // the total. Each figure column is currency formatted, right aligned and 15 wide.
            col = 1;
            mRow = 1;
            mExcelView.setCellValue(mRow, col, "Debtor Name");
            mExcelView.setRowFontSize(mRow, 12);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(col, HorizontalAlignment.Left);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "120 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "90 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "60 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "30 Days");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Current");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mExcelView.setColFormat(col, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, col, "Total Due");
            mExcelView.setColAlignment(col, HorizontalAlignment.Right);
            mExcelView.setColWidth(col, 15);
            col++;
            mRow++;

            // After the header mRow is 2, so the pre-increment makes it 3. Row 2 stays blank and
            // row 3 is recorded as the first data row for the later sort.
            int headerRow = ++mRow;
            currentDays = days30 = days60 = days90 = days120 = 0.0m;
            runBalance = 0.0m;

            // Reset for every debtor inside the loop. The data call that follows receives pAll ||
            // pGuestOnly as its first argument, so a companies-only run passes false there.
            bool showDebtor = false;

            //get the debtor data
            List<DebtorAgeing> debtorList = SdhDebtor.GetDebtorAgeingAnalysis((pAll || pGuestOnly), pStartDate, pInclExpenses, pExcludeDeposits, pInclRetainCredit);

            //iterate over the debtors
            for (int i = 0; i < debtorList.Count; i++)
            {
                showDebtor = false;

                DebtorAgeing debtor = debtorList[i];

                // Any debtor whose balance GarletorCache.IsZero reports as zero is left out,
                // whatever the filter says.
                if (!GarletorCache.IsZero(debtor.balance))
                {
                    // The flags are tested in order, so pAll overrides the other two and
                    // pGuestOnly overrides pCompaniesOnly. With all three false no debtor is
                    // written and the totals row holds zeros. A guest is any row whose accountID
                    // is zero or negative.
                    if (pAll)
                        showDebtor = true;
                    else if (pGuestOnly)
                        showDebtor = debtor.accountID <= 0;
                    else if (pCompaniesOnly)
                        showDebtor = debtor.accountID > 0;
                    
                    if (showDebtor)
                    {
                        tag = initTag();

                        //set the tag type
                        if (debtor.accountID > 0)
                        {
                            tag.mID = debtor.accountID;
                            tag.mType = debtorType.Debtor;
                        }
                        else
                        {
                            tag.mID = debtor.reservationID;
                            tag.mType = debtorType.GuestDebtor;
                        }

                        // Only debtors that are written are added, so the totals row always
                        // matches the listed rows.
                        currentDays += debtor.current;
                        days30 += debtor.days30;
                        days60 += debtor.days60;
                        days90 += debtor.days90;
                        days120 += debtor.days120;
                        runBalance += debtor.balance;

                        //populate the report
                        col = 1;
                        //if the guest debtor has no company account, we append the reservationID to the debtors name, seperated by brackets. 
                        //This is done to differentiante between multiple guests with the same name
                        if (debtor.reservationID > 0 && debtor.accountID <= 0)
                            mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim() + " (" + debtor.reservationID.ToString() + ")");
                        else
                            mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim());

                        // Data rows use font size 10 against 12 for the header. For example, a
                        // guest without an account on reservation 1234 appears as "Name (1234)".
                        mExcelView.setRowFontSize(mRow, 10);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days120);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days90);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days60);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.days30);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.current);
                        col++;
                        mExcelView.setCellValue(mRow, col, debtor.balance);
                        col++;
                        // The next debtor goes on the following row, with no gap.
                        mRow++;
                    }
                }
            }

            // Sorts the data block from headerRow to the last written row, across columns 1 to col
            // - 1. Every row ends with col at 8, so that is 7 columns. The sort runs before the
            // totals row exists, so the totals stay at the bottom.
            mExcelView.Sort(headerRow, 1, mRow - 1, col - 1, 1, true);

            //print totals
            col = 2;
            // Totals go on the row directly after the last debtor, starting at column 2, so column
            // 1 has no label.
            mExcelView.setCellValue(mRow, col, days120);
            col++;
            mExcelView.setCellValue(mRow, col, days90);
            col++;
            mExcelView.setCellValue(mRow, col, days60);
            col++;
            mExcelView.setCellValue(mRow, col, days30);
            col++;
            mExcelView.setCellValue(mRow, col, currentDays);
            col++;
            mExcelView.setCellValue(mRow, col, runBalance);
            col++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);

            // The start date is passed for both date arguments of the conversion.
            return Converter.ConvertFromExcel(mExcelView, reportTitle, infolist, pStartDate, pStartDate);
        }
        #endregion

        #region Private Methods
        //function to initialise tagstruct - type will be unspecified by default
        tagStruct initTag()
        {
            // Returns ID -1 and type Unspecified; the caller then overwrites both fields.
            tagStruct lTag;
            lTag.mID = -1;
            lTag.mType = debtorType.Unspecified;

            return lTag;
        }
        #endregion

    }
}
