/*
 * Builds a two-column cash-up summary sheet from a list of per-user cash-up records and converts
 * it into a report. Each record gets its own block: the labels go down column 1 first, then the
 * row counter is rewound to the block's first row and the record's values go down column 2 beside
 * them. While the blocks are written, running decimal totals are kept for each amount. After the
 * last block, a bold grand-total section is appended below. A private static helper looks up a
 * cash-up's date from the database, either by consolidated cash-up number or by transaction
 * cash-up number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

/*
 * 
 * This report returns a list of users with the cashup details done by individual users (Cashup details)
 * 
 */
namespace TorteBex.Cashup
{
    public class CashupManagementSummaryReport
    {
        /// <summary>
        /// SQL filter fragment that excludes transactions whose ExpenseTypeID is one of three
        /// transactionMisc values. It begins with " AND" so that it can be appended to a WHERE
        /// clause that already exists.
        /// </summary>
        private string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (" + (int)GarletorUtils.Enums.transactionMisc.employeeComission + "," + (int)GarletorUtils.Enums.transactionMisc.employeeComissionPayment + "," + (int)GarletorUtils.Enums.transactionMisc.loadInvestors + ")";

        /// <summary>
        /// Rows are 1-based and the sheet grows downward from row 1. Each record takes 18 rows plus
        /// one blank spacer, so the record at index n starts at row 1 + 19n. With two records the
        /// blocks are rows 1–18 and 20–37, and the totals begin at row 39. An empty list writes no
        /// blocks, so the totals start at row 1 with every value zero.
        /// </summary>
        public TorteBex.Report GetCashupManagementSummaryReport(List<GarletorUtils.CashupManagement.ManagementUsersData> pCashupList)
        {

            ClosedXML mExcelView;
            int mCol, mRow;
            // False until the first record is read; that record then seeds cashupNumberID, userID
            // and the block start row.
            bool hasCashup;
            int cashupNumberID;
            int userID;
            decimal totalSales;
            decimal totalExpenses;
            decimal totalRevenue;
            decimal totalCash;
            decimal totalCredit;
            decimal totalTrans;
            decimal totalMinfloat;
            decimal totalPosting;
            decimal totalPayouts;
            decimal totalGrats;
            decimal totalEmployeeComissions;
            decimal totalPayments;

            mExcelView = new ClosedXML("Cash-up management");
            mCol = 1;
            mRow = 1;
            int firstRowinDataForUser = mRow;//This is to store the row of the first Label of the user data

            //Report headings
            hasCashup = false;
            cashupNumberID = -1;
            userID = 0;

            mExcelView.setColWidth(1, 20);
            mExcelView.setColWidth(2, 20);

            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);

            firstRowinDataForUser = mRow;

            // Running totals across all records, accumulated as decimal so that currency sums are
            // not rounded as binary floating point.
            totalSales = 0.0M;
            totalExpenses = 0.0M;
            totalRevenue = 0.0M;
            totalCash = 0.0M;
            totalCredit = 0.0M;
            totalTrans = 0.0M;
            totalMinfloat = 0.0M;
            totalPosting = 0.0M;
            totalPayouts = 0.0M;
            totalGrats = 0.0M;
            totalPayments = 0.0M;
            totalEmployeeComissions = 0.0M;

            //Render report rows if any, and sum the values for the grand totals
            foreach (GarletorUtils.CashupManagement.ManagementUsersData record in pCashupList)
            {
                getCashUpDate(cashupNumberID, false);

                // Runs only for the first record in the list; later blocks get their start row
                // from the end of the previous iteration instead.
                if (!hasCashup)
                {
                    hasCashup = true;
                    cashupNumberID = record.CashupNumberID;
                    userID = record.UserID;
                    firstRowinDataForUser = mRow;
                }

                // mCol is never changed inside this loop, so it is always 1 here and this sets the
                // label column width.
                mExcelView.setColWidth(mCol, 20);
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(1, HorizontalAlignment.Left);
                mExcelView.setColAlignment(2, HorizontalAlignment.Right);

                // Each label uses mRow++ so that consecutive labels land on consecutive rows.
                // These 18 labels must stay in the same order and count as the 18 values written
                // to column 2 below, because the two sequences are paired only by position.
                mExcelView.setCellValue(mRow++, mCol, "ID:");
                mExcelView.setCellValue(mRow++, mCol, "Nr:");
                mExcelView.setCellFormat(mRow, mCol, "HH:mm:ss");
                mExcelView.setCellValue(mRow++, mCol, "Time:");

                mExcelView.setCellValue(mRow++, mCol, "Sales");
                mExcelView.setCellValue(mRow++, mCol, "Posting");
                mExcelView.setCellValue(mRow++, mCol, "Expenses");
                mExcelView.setCellValue(mRow++, mCol, "Revenue");
                mExcelView.setCellValue(mRow++, mCol, "Cash");
                mExcelView.setCellValue(mRow++, mCol, "Credit Card");
                mExcelView.setCellValue(mRow++, mCol, "Transfer");
                mExcelView.setCellValue(mRow++, mCol, "Other Total Payments");
                mExcelView.setCellValue(mRow++, mCol, "Payout");
                mExcelView.setCellValue(mRow++, mCol, "Gratuities");
                mExcelView.setCellValue(mRow++, mCol, "Balance");
                mExcelView.setCellValue(mRow++, mCol, "Employee Comissions");
                mExcelView.setCellValue(mRow++, mCol, "Float Received");
                mExcelView.setCellValue(mRow++, mCol, "Cash On Hand");
                mExcelView.setCellValue(mRow++, mCol, "Short / Over:");

                // Totals are accumulated from the same Convert.ToDecimal results that are written
                // into the block's value cells.
                totalSales += Convert.ToDecimal(record.Sales);
                totalPosting += Convert.ToDecimal(record.Posting);
                totalExpenses += Convert.ToDecimal(record.Expenses);
                totalRevenue += Convert.ToDecimal(record.Revenue);
                totalCash += Convert.ToDecimal(record.Cash);
                totalCredit += Convert.ToDecimal(record.CreditCard);
                totalTrans += Convert.ToDecimal(record.Transfer);
                // OtherTotalPayment is summed into totalMinfloat, and that total is shown under
                // the "Other Total Payments" label in the totals section.
                totalMinfloat += Convert.ToDecimal(record.OtherTotalPayment);
                totalPayouts += Convert.ToDecimal(record.Payout);
                totalGrats += Convert.ToDecimal(record.Grautities);
                // Balance is summed into totalPayments here, but the totals section replaces this
                // sum before it is written.
                totalPayments += Convert.ToDecimal(record.Balance);
                totalEmployeeComissions += Convert.ToDecimal(record.EmployeeComissions);

                // Rewinds to the block's first row so that each value lands beside its label.
                // Without this, the values would start below the labels.
                mRow = firstRowinDataForUser;

                mExcelView.setColAlignment(1, HorizontalAlignment.Left);
                mExcelView.setColAlignment(2, HorizontalAlignment.Right);

                mExcelView.setColWidth(2, 20);

                // Pairing by position: User sits beside "ID:", CashupNumberID beside "Nr:", and
                // CashupDate beside "Time:".
                mExcelView.setCellValue(mRow++, 2, record.User);
                mExcelView.setCellValue(mRow++, 2, record.CashupNumberID);
                // The format is set on the cell before the value is written, and mRow is advanced
                // only by the write that follows, so both calls address the same cell.
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setCellValue(mRow++, 2, record.CashupDate);

                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Sales));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Posting));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Expenses));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Revenue));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Cash));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.CreditCard));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Transfer));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.OtherTotalPayment));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Payout));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Grautities));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Balance));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.EmployeeComissions));
                // Float Received comes from floatReceived. The "Cash On Hand" row that follows
                // repeats the record's Cash value.
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.floatReceived));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Cash));
                mExcelView.setCellValue(mRow++, 2, Convert.ToDecimal(record.Over));
                // Leaves one empty spacer row after the 18 rows of the block.
                mRow++;
                // The next record's block starts just after the spacer, e.g. row 20 after a block
                // that ended on row 18.
                firstRowinDataForUser = mRow;
            }

            //Adding Grand Total Calculations
            foreach (GarletorUtils.CashupManagement.ManagementUsersData record in pCashupList)
            {
                cashupNumberID = record.CashupNumberID;
                userID = record.UserID;
            }
            mExcelView.setColAlignment(1, HorizontalAlignment.Left);
            mExcelView.setColAlignment(2, HorizontalAlignment.Right);

            // Each total row puts its label in column 1, then mCol++ moves to column 2 for the
            // amount, and mCol is reset to 1 before the next row. Total Sales combines Sales and
            // Posting: 500 in sales plus 120 in postings shows 620.
            mExcelView.setCellValue(mRow, mCol++, "Total Sales");
            mExcelView.setCellValue(mRow, mCol, (totalSales + totalPosting));
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Expenses");
            mExcelView.setCellValue(mRow, mCol, totalExpenses);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Revenue");
            mExcelView.setCellValue(mRow, mCol, totalRevenue);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Cash");
            mExcelView.setCellValue(mRow, mCol, totalCash);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Credit Card");
            mExcelView.setCellValue(mRow, mCol, totalCredit);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Other Total Payments");
            mExcelView.setCellValue(mRow, mCol, totalMinfloat);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Bank Transfer");
            mExcelView.setCellValue(mRow, mCol, totalTrans);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Payouts");
            mExcelView.setCellValue(mRow, mCol, totalPayouts);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Total Gratuities");
            mExcelView.setCellValue(mRow, mCol, totalGrats);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;

            // Recomputed from the payment totals rather than the summed Balance values. For
            // example, cash 300, card 150, transfer 50, other 20 and payouts 30 give 550.
            totalPayments = totalCash + totalCredit + totalTrans + totalMinfloat + totalPayouts;

            mExcelView.setCellValue(mRow, mCol++, "Total Payments");
            mExcelView.setCellValue(mRow, mCol, totalPayments);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;

            mExcelView.setCellValue(mRow, mCol++, "Total Commission Due");
            mExcelView.setCellValue(mRow, mCol, totalEmployeeComissions);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            mCol = 1;
            mRow++;
            mExcelView.setCellValue(mRow, mCol++, "Grand Total");
            // Adds revenue, the recomputed payments and commissions. For example, 400 + 550 + 25
            // gives 975.
            mExcelView.setCellValue(mRow, mCol, totalRevenue + totalPayments + totalEmployeeComissions);
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setRowFontBold(mRow);

            // Converts the finished sheet with the title "Cash-up management", an empty
            // filter-text list, and the current time for both date arguments.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Cash-up management", new List<string>(), DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Returns the first DateCashedUp found for the given number, or DateTime.Now when the
        /// query returns no row. Any failure during the query or conversion is rethrown wrapped in
        /// "Could not get date" with the original as the inner exception.
        /// </summary>
        private static DateTime getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime pResult = DateTime.Now;
            string pSQL = "";

            try
            {
                // A consolidated lookup reads one date from SxConsCashup keyed by
                // ConsCashUpNumber.
                if (consolidated)
                {
                    pSQL = "SELECT DateCashedUp FROM SxConsCashup WHERE ConsCashUpNumber=" + pCashUpID.ToString();
                }
                else
                {
                    // Otherwise the date comes from the transactions of that cash-up. DISTINCT
                    // collapses transactions sharing a date, but several different dates can still
                    // come back and only the first is used.
                    pSQL = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WHERE CashUpNumber=" + pCashUpID.ToString();
                }
                System.Data.DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet1(pSQL, ""));
                if (dt.Rows.Count > 0)
                {
                    // Only the first column of the first row is read.
                    // SBase.Utils.SQLObjectGetDateTime converts the raw database value.
                    pResult = SBase.Utils.SQLObjectGetDateTime(dt.Rows[0].ItemArray[0]);
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not get date", ex);
            }

            return pResult;
        }

    }
}
