/*
 * Builds a credit balances sheet that lists only debtors whose balance is below zero at the given
 * date, then converts it into a Report. It uses the same seven columns and ageing buckets as the
 * aged analysis. CreditBalancesReport writes the header and fetches ageing rows from
 * SdhDebtor.GetDebtorAgeingAnalysis using fixed flags. It then writes each negative-balance
 * debtor, sums the buckets, sorts the debtor rows and appends a totals row. The position is
 * tracked in the col and mRow fields, which are reset on every call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SBase;
using System.Data.SqlTypes;
using DatabaseHandlers;
using GarletorUtils;
using TorteBex.ReportConverter;
using GarletorUtils.Structs;

namespace TorteBex.Debtors
{
    public class CreditBalances
    {

        #region Variables
        /// <summary>
        /// Worksheet being built; a new instance replaces it at the start of every call.
        /// </summary>
        ClosedXML mExcelView;
        private int col;
        /// <summary>
        /// Row cursor, 1-based; after each data row it points at the next free row.
        /// </summary>
        int mRow;
        decimal mTotalUnInvTax;
        decimal mTotalUnInvAmount;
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
        //function to process credit balances report
        public Report CreditBalancesReport(DateTime pStartDate)
        {
            string reportTitle;
            List<string> infolist = new List<string>();

            reportTitle = "Credit Balances";

            infolist.Add("Credit Balances");
            infolist.Add("This report generates a list of all debtors accounts that are currently in credit and where refunds are due to those debtors up to the user specified date.");

            mExcelView = new ClosedXML("Credit Balances");

            mRow = 1;
            col = 1;
            // Header row: the name comes first, then the five buckets from oldest to current, then
            // the total, each right aligned and 15 wide.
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

            // Row 2 stays blank; data starts at row 3, and that row is remembered for the sort.
            int headerRow = ++mRow;
            
            // Sums over the listed debtors only; they fill the final row.
            decimal days120Deb = 0.0m, days90Deb = 0.0m, days60Deb = 0.0m, days30Deb = 0.0m, currentDaysDeb = 0.0m;
            decimal runningBalance = 0.0m;

            tagStruct tag;

            // The data call below uses the same argument order as the aged analysis call. It
            // passes true where that call passes pAll || pGuestOnly, false for including expenses,
            // false for excluding deposits and true for including retained credit. So no
            // account-type choice applies here.
            bool showDebtor = false;

            //get the debtor data
            List<DebtorAgeing> debtorList = SdhDebtor.GetDebtorAgeingAnalysis(true, pStartDate, false, false, true);

            //iterate over the debtors
            for (int i = 0; i < debtorList.Count; i++)
            {
                showDebtor = false;

                DebtorAgeing debtor = debtorList[i];

                // Zero balances are dropped first, and of the rest only negative balances are
                // shown, so a debtor who owes money never appears.
                if (!GarletorCache.IsZero(debtor.balance))
                {
                    if (debtor.balance < 0.0m)
                        showDebtor = true;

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

                        // Every listed balance is negative, so the total-due sum is negative, or
                        // zero when nothing is listed.
                        currentDaysDeb += debtor.current;
                        days30Deb += debtor.days30;
                        days60Deb += debtor.days60;
                        days90Deb += debtor.days90;
                        days120Deb += debtor.days120;
                        runningBalance += debtor.balance;

                        //populate the report
                        col = 1;
                        //if the guest debtor has no company account, we append the reservationID to the debtors name, seperated by brackets. 
                        //This is done to differentiante between multiple guests with the same name
                        if (debtor.reservationID > 0 && debtor.accountID <= 0)
                            mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim() + " (" + debtor.reservationID.ToString() + ")");
                        else
                            mExcelView.setCellValue(mRow, col, debtor.debtorName.Trim());

                        // Bucket values follow the header order, oldest first. A guest without an
                        // account on reservation 1234 appears as "Name (1234)".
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
                        // Applies the currency format to the whole data row, including column 3,
                        // which gets no column format in the header code.
                        mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
                        mRow++;
                    }
                }
            }

            // Sorts rows headerRow to mRow - 1 across columns 1 to 7 before the totals row is
            // written, so the totals stay last.
            mExcelView.Sort(headerRow, 1, mRow - 1, col - 1, 1, true);

            //print totals
            col = 2;
            // Totals go on the row right after the last debtor, from column 2 on, with column 1
            // left empty.
            mExcelView.setCellValue(mRow, col, days120Deb);
            col++;
            mExcelView.setCellValue(mRow, col, days90Deb);
            col++;
            mExcelView.setCellValue(mRow, col, days60Deb);
            col++;
            mExcelView.setCellValue(mRow, col, days30Deb);
            col++;
            mExcelView.setCellValue(mRow, col, currentDaysDeb);
            col++;
            mExcelView.setCellValue(mRow, col, runningBalance);
            col++;
            // The totals row gets the same currency row format as the data rows, plus bold and
            // size 10.
            mExcelView.setRowFormat(mRow, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            
            // The single date is passed for both date arguments of the conversion.
            return Converter.ConvertFromExcel(mExcelView, reportTitle, infolist, pStartDate, pStartDate);
        }
        #endregion

        #region Private Methods
        //function to initialise tagstruct - type will be unspecified by default
        private tagStruct initTag()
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
