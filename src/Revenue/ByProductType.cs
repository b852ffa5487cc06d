/*
 * Builds a one-sheet spreadsheet report of the active venue's transaction sums for a chosen day,
 * in sections for product types, levies, payment types and expense types. For each item it runs
 * five summing queries: the day itself, the same day a year earlier, month to date, financial year
 * to date, and the previous financial year up to the same day. It writes one row of
 * excl./tax/incl. figures per item. All print methods share the row and column cursors and five
 * running-total fields, so each section must be written as a header call, then value rows, then a
 * totals call that writes and clears the totals. Three flags choose which date column the queries
 * filter on, and payments switch them to bank date only for their own queries.
 */
using GarletorUtils;
using GarletorUtils.Structs;
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Collections.Generic;
using SBase;
using static GarletorUtils.GarletorCache;

namespace TorteBex.Revenue
{
    public class ByProductType
    {
        // Declarations

        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor; each print method sets it back to 1 and increments it once per cell
        /// written.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor shared across all sections, so rows keep advancing down one sheet and are
        /// never reset between sections.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Report day; every period bound in Revenue is derived from it.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Running totals for the current section, one per period; printRevenueValues adds to them
        /// and printRevenueTotals prints and then zeroes them.
        /// </summary>
        private TaxAmountStruct mCurrent;
        private TaxAmountStruct mCurrentLY;
        private TaxAmountStruct mMonthToDay;
        private TaxAmountStruct mYearToDay;
        private TaxAmountStruct mLYToDay;
        /// <summary>
        /// These three flags pick the date column in getTaxAmount, checked in the order effective,
        /// capture, bank; the first true one wins.
        /// </summary>
        private bool mIsByCaptureDate;
        private bool mIsByBankDate;
        /// <summary>
        /// Captured when the object is built and used only for the year-end month, whereas
        /// getTaxAmount reads GarletorCache.ActiveVenue afresh for the VenueID filter.
        /// </summary>
        private GarletorVenueInfo mActiveVenue = GarletorCache.ActiveVenue;
        /// <summary>
        /// Starts true, so it takes precedence over the other two flags until getBankDateTaxAmount
        /// clears it for a single query.
        /// </summary>
        private bool mIsByEffectiveDate = true;

        /// <summary>
        /// Resets the cursors, fills the sheet via Revenue, and converts it into a Report whose
        /// title and description lines come from holder.
        /// </summary>
        public Report ByProductTypeReport(DateTime pStartDate)
        {
            List<string> holder = new List<string>();
            string reportTitle = "Revenue by Product Type";
            holder.Add(reportTitle);
            holder.Add("This report generates a list of all revenue received from products, levies, payments and expenses and gives a comparison of todays date, last month today and last year today.");
            holder.Add("Items are grouped by product types.");

            // A fresh sheet per call, so rows from an earlier run of the same object are not
            // carried over.
            mExcelView = new ClosedXML("Revenue by Product Type");
            mCol = 1;
            mRow = 1;
            mStartDate = pStartDate;
            Revenue();

            // pStartDate is passed as both range ends because the report describes a single day.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportTitle, holder, pStartDate, pStartDate);
        }

        /// <summary>
        /// This function generates the revenue listing.
        /// </summary>
        private void Revenue()
        {

            // Declarations
            TaxAmountStruct current, currentLY, monthToDay, yearToDay, LYToDay;
            // Last day of the venue's financial year that contains mStartDate. YearEnd is used as
            // a month number.
            DateTime accountYearEnd;
            string whereStr = "";

            // For the given date, gets the year end for each venue and compare it to the date in question.
            if (mActiveVenue.YearEnd >= mStartDate.Month)
            {
                accountYearEnd = new DateTime(mStartDate.Year, mActiveVenue.YearEnd, 1);
                accountYearEnd = accountYearEnd.AddMonths(1);
                accountYearEnd = accountYearEnd.AddDays(-1);
            }
            else
            {
                // A year-end month earlier than the report month falls in the next year. For
                // example, a March report day in year Y with YearEnd 2 gives the last day of
                // February in Y+1, which is 28 or 29 depending on the year.
                accountYearEnd = new DateTime(mStartDate.Year + 1, mActiveVenue.YearEnd, 1);
                accountYearEnd = accountYearEnd.AddMonths(1);
                accountYearEnd = accountYearEnd.AddDays(-1);
            }

            // This keeps any time of day from pStartDate, but getTaxAmount queries from .Date, so
            // the lower bound is midnight anyway.
            DateTime currentFromDate = mStartDate;
            // The upper bound is 23:59:59 of the report day; every period ending today uses this
            // same value.
            DateTime currentToDate = mStartDate.Date.AddDays(1).AddSeconds(-1);
            DateTime currentLYFromDate = mStartDate.AddYears(-1);
            DateTime currentLYToDate = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);
            DateTime monthToDayFromDate = new DateTime(mStartDate.Year, mStartDate.Month, 1);
            DateTime monthToDayToDate = mStartDate.Date.AddDays(1).AddSeconds(-1);
            // Start of the financial year: the day after the year end, moved back a year. With
            // year end 30 June of Y, this gives 1 July of Y-1.
            DateTime yearToDayFromDate = accountYearEnd.AddDays(1).AddYears(-1);
            DateTime yearToDayToDate = mStartDate.Date.AddDays(1).AddSeconds(-1);
            // The same start one year earlier; with the example above, 1 July of Y-2. It runs up
            // to the end of the same day a year before the report day.
            DateTime lastYearToDayFromDate = accountYearEnd.AddDays(1).AddYears(-2);
            DateTime lastToDayToDate = mStartDate.AddYears(-1).Date.AddDays(1).AddSeconds(-1);

            // ProductTypes, Levies, PaymentTypes and ExpenseTypes come through the static
            // GarletorCache import; a null list skips its whole section.
            if (ProductTypes != null)
            {
                printRevenueHeader("Product Types - By Effective Date");
                foreach (SdhProductType productType in ProductTypes)
                {
                    if (productType.IsActive)
                    {
                        // A transaction's own CategoryID, when present, overrides its product's
                        // type. For type ID 7, rows with no category match on
                        // GarletorProducts.ProductTypeID = 7, and rows with a category match on
                        // CategoryID = 7.
                        whereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + productType.ProductTypeID.ToString() + ")) ";
                        whereStr += "OR ((SdTransactions.CategoryID IS NOT NULL) ";
                        whereStr += "AND (SdTransactions.CategoryID = " + productType.ProductTypeID.ToString() + ")))";

                        // Each call zeros and then sets all four out fields, so the local struct
                        // is fully assigned before it is passed on by value.
                        getTaxAmount(currentFromDate, currentToDate, whereStr, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
                        getTaxAmount(currentLYFromDate, currentLYToDate, whereStr, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
                        getTaxAmount(monthToDayFromDate, monthToDayToDate, whereStr, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
                        getTaxAmount(yearToDayFromDate, yearToDayToDate, whereStr, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
                        getTaxAmount(lastYearToDayFromDate, lastToDayToDate, whereStr, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);

                        // Writes the row and adds the five structs to the running totals, which
                        // printRevenueTotals later prints and clears.
                        printRevenueValues(productType.Name, productType.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
                    }
                }
            }
            // This call sits outside the null check, so a Totals row is written and the totals
            // reset even when ProductTypes is null.
            printRevenueTotals();

            if (Levies != null)
            {
                printRevenueHeader("Levies - By Effective Date");
                foreach (GarletorUtils.Structs.LevyInfo levy in Levies)
                {
                    // Only levies and product types are filtered by their active flag; every
                    // payment type and expense type is listed.
                    if (levy.mIsActive)
                    {
                        whereStr = " AND SdTransactions.LevyID = " + levy.mLevyID.ToString();

                        getTaxAmount(currentFromDate, currentToDate, whereStr, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
                        getTaxAmount(currentLYFromDate, currentLYToDate, whereStr, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
                        getTaxAmount(monthToDayFromDate, monthToDayToDate, whereStr, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
                        getTaxAmount(yearToDayFromDate, yearToDayToDate, whereStr, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
                        getTaxAmount(lastYearToDayFromDate, lastToDayToDate, whereStr, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);

                        printRevenueValues(levy.mName, levy.mDescription, current, currentLY, monthToDay, yearToDay, LYToDay);
                    }
                }
                printRevenueTotals();
            }

            if (PaymentTypes != null)
            {
                printRevenueHeader("Payments - By Bank Date");

                foreach (GarletorUtils.GarletorPaymentType payment in PaymentTypes)
                {
                    whereStr = " AND SdTransactions.PaymentTypeID = " + payment.PaymentTypeID.ToString();

                    // Payments use the bank-date variant, so their periods are matched against
                    // SdTransactions.BankDate instead of DateEffective.
                    getBankDateTaxAmount(currentFromDate, currentToDate, whereStr, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
                    getBankDateTaxAmount(currentLYFromDate, currentLYToDate, whereStr, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
                    getBankDateTaxAmount(monthToDayFromDate, monthToDayToDate, whereStr, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
                    getBankDateTaxAmount(yearToDayFromDate, yearToDayToDate, whereStr, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
                    getBankDateTaxAmount(lastYearToDayFromDate, lastToDayToDate, whereStr, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);

                    printRevenueValues(payment.Name, payment.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
                }
                printRevenueTotals();
            }

            if (ExpenseTypes != null)
            {
                printRevenueHeader("Expenses - By Effective Date");
                foreach (GarletorUtils.GarletorExpenseType expense in ExpenseTypes)
                {
                    whereStr = " AND SdTransactions.ExpenseTypeID = " + expense.ExpenseTypeID.ToString();

                    getTaxAmount(currentFromDate, currentToDate, whereStr, out current.Quantity, out current.ExclTax, out current.Tax, out current.InclTax);
                    getTaxAmount(currentLYFromDate, currentLYToDate, whereStr, out currentLY.Quantity, out currentLY.ExclTax, out currentLY.Tax, out currentLY.InclTax);
                    getTaxAmount(monthToDayFromDate, monthToDayToDate, whereStr, out monthToDay.Quantity, out monthToDay.ExclTax, out monthToDay.Tax, out monthToDay.InclTax);
                    getTaxAmount(yearToDayFromDate, yearToDayToDate, whereStr, out yearToDay.Quantity, out yearToDay.ExclTax, out yearToDay.Tax, out yearToDay.InclTax);
                    getTaxAmount(lastYearToDayFromDate, lastToDayToDate, whereStr, out LYToDay.Quantity, out LYToDay.ExclTax, out LYToDay.Tax, out LYToDay.InclTax);
                  
                    printRevenueValues(expense.Name, expense.Description, current, currentLY, monthToDay, yearToDay, LYToDay);
                }
                printRevenueTotals();
            }
        }

        /// <summary>
        /// Writes a bold section title row, then a bold column heading row, and reapplies the
        /// sheet's column formats. It leaves mRow on the first data row of the section.
        /// </summary>
        private void printRevenueHeader(string pItemsDescription)
        {
            mCol = 1;

            mExcelView.setPageOrientation(true);

            mExcelView.setRowFontBold(mRow);
            // The title goes in column 1 and the row cursor moves on, so the headings go on the
            // next row.
            mExcelView.setCellValue(mRow++, mCol++, pItemsDescription);

            mCol = 1;

            mExcelView.setRowFontBold(mRow);

            // Columns 1 and 2 use the "@" format, which Excel treats as text, so names and
            // descriptions are not reinterpreted as numbers or dates.
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Name");

            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");

            // Columns 3 to 5 are the day's excl., tax and incl. sums and column 6 is last year's
            // same day. Columns 7 to 9 are month to date, 10 is year to date and 11 is last year
            // to date. printRevenueValues and printRevenueTotals must keep this order.
            mExcelView.setCellValue(mRow, mCol++, "D Excl. Tax");
            mExcelView.setCellValue(mRow, mCol++, "D Tax");
            mExcelView.setCellValue(mRow, mCol++, "D Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, "LYD Incl.Tax");

            mExcelView.setCellValue(mRow, mCol++, "MTD Excl. Tax");
            mExcelView.setCellValue(mRow, mCol++, "MTD Tax");
            mExcelView.setCellValue(mRow, mCol++, "MTD Incl.Tax");

            mExcelView.setCellValue(mRow, mCol++, "YTD Incl.Tax");
            mExcelView.setCellValue(mRow, mCol++, "LYTD Incl.Tax");

            // After eleven headings mCol is 12, so this applies currency format and right
            // alignment to columns 3 through 11.
            for (int i = 3; i < mCol; i++)
            {
                mExcelView.setColFormat(i, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(i, 10);
                mExcelView.setColAlignment(i, HorizontalAlignment.Right);
                mExcelView.setColWidth(i, 12);
            }
            mRow++;
        }

        /// <summary>
        /// This function does a sum for the revenue listing for the given date. Also have parameters indicated that need to be use as a where
        /// </summary>
        private void getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {

            string sSql;

            //dates

            pEndDate = pEndDate.Date.AddDays(1);
            // Normalises the end to 23:59:59 of its day. Callers already pass that value, so for
            // them this changes nothing.
            pEndDate = pEndDate.AddSeconds(-1);

            //outs
            quantity = 0;
            // These zeros are what callers receive if the query yields no row; a row with NULL
            // sums is also read as zeros through SQLObjectGetDecimal.
            amountExcl = tax = amountInc = 0;

            try
            {

                //section sql

                sSql = "SELECT SUM(SdTransactions.Amount), ";
                sSql += "SUM(SdTransactions.Tax1), ";
                sSql += "SUM(SdTransactions.Tax2), ";
                sSql += "SUM(SdTransactions.Tax3), ";
                sSql += "SUM(SdTransactions.Tax4), ";
                sSql += "SUM(SdTransactions.Tax5), ";
                sSql += "SUM(SdTransactions.Quantity) ";
                // The NOLOCK hint is a SQL Server table hint that reads without taking shared
                // locks, so uncommitted rows can be counted.
                sSql += "FROM SdTransactions WITH (NOLOCK) ";
                // The outer join keeps transactions that have no product, such as levy, payment
                // and expense rows, in the sums, while still exposing ProductTypeID for the
                // product-type filter.
                sSql += "LEFT OUTER JOIN GarletorProducts WITH (NOLOCK) ON SdTransactions.ProductID = GarletorProducts.ProductID ";
                sSql += "WHERE";

                //section effective dates
                if (mIsByEffectiveDate)
                {
                    // Both bounds are inclusive, from midnight of the start day to 23:59:59 of the
                    // end day.
                    sSql +=  " SdTransactions.DateEffective >= @StartDate ";
                    sSql +=  " AND SdTransactions.DateEffective <= @EndDate ";
                }
                else if (mIsByCaptureDate)
                {
                    sSql +=  " SdTransactions.DateCreated >= @StartDate ";
                    sSql +=  " AND SdTransactions.DateCreated <= @EndDate ";
                }
                else if (mIsByBankDate)
                {
                    sSql +=  " SdTransactions.BankDate >= @StartDate ";
                    sSql +=  " AND SdTransactions.BankDate <= @EndDate ";
                }

                // Transactions that carry a Cancel_TransactionID are left out of every sum.
                sSql += " AND SdTransactions.Cancel_TransactionID IS NULL";
                // pWhereStr is appended as is, so each caller's filter must begin with " AND".
                sSql += " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + " " + pWhereStr;

                var paramList = new List<DBParam>();
                // The start is cut to midnight here, so the time of day in pStartDate never
                // narrows the range.
                paramList.Add(new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
                paramList.Add(new DBParam() { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate });

                // An aggregate with no GROUP BY returns exactly one row, so the loop below runs
                // once.
                DataTable myTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sSql, paramList));

                foreach (DataRow sRow in myTable.Rows)
                {

                    // Amount is treated as the tax-inclusive figure, and the five tax columns are
                    // added into one tax value.
                    amountInc = SBase.Utils.SQLObjectGetDecimal(sRow[0]);

                    tax = SBase.Utils.SQLObjectGetDecimal(sRow[1]);
                    tax += SBase.Utils.SQLObjectGetDecimal(sRow[2]);
                    tax += SBase.Utils.SQLObjectGetDecimal(sRow[3]);
                    tax += SBase.Utils.SQLObjectGetDecimal(sRow[4]);
                    tax += SBase.Utils.SQLObjectGetDecimal(sRow[5]);

                    // Excl. tax is derived, not read. For example, Amount 115 with taxes 10 and 5
                    // gives 15 tax and 100 excl.
                    amountExcl = amountInc - tax;

                    // A quantity read as -1 by SQLObjectGetId, as compared here, is reported as 0;
                    // otherwise the sum is converted to int.
                    quantity = SBase.Utils.SQLObjectGetId(sRow[6]) == -1 ? 0 : Convert.ToInt32(sRow[6]);

                }

            }
            catch (Exception e)
            {
                // This wraps the error in a new exception with the same message and keeps the
                // original as InnerException.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// This function prints tax values for all days
        /// </summary>
        private void printRevenueValues(string pName, string pDescription, TaxAmountStruct pCurrent, TaxAmountStruct pCurrentLY, TaxAmountStruct pMonthToDay, TaxAmountStruct pYearToDay, TaxAmountStruct pLYToDay)
        {

            // The cell order must match the headings written by printRevenueHeader, so each value
            // lands under its period.
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, pName);
            mExcelView.setCellValue(mRow, mCol++, pDescription);

            mExcelView.setCellValue(mRow, mCol++, pCurrent.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, pCurrent.Tax);
            mExcelView.setCellValue(mRow, mCol++, pCurrent.InclTax);
            mExcelView.setCellValue(mRow, mCol++, pCurrentLY.InclTax);

            mExcelView.setCellValue(mRow, mCol++, pMonthToDay.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, pMonthToDay.Tax);
            mExcelView.setCellValue(mRow, mCol++, pMonthToDay.InclTax);

            mExcelView.setCellValue(mRow, mCol++, pYearToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, pLYToDay.InclTax);

            mRow++;

            // Totals are updated only for rows actually printed, so inactive product types and
            // levies add nothing.
            addToRevenueTotals(pCurrent, pCurrentLY, pMonthToDay, pYearToDay, pLYToDay);
        }

        /// <summary>
        /// This function adds the given values to the running totals
        /// </summary>
        private void addToRevenueTotals(TaxAmountStruct pCurrent, TaxAmountStruct pCurrentLY, TaxAmountStruct pMonthToDay, TaxAmountStruct pYearToDay, TaxAmountStruct pLYToDay)
        {

            // Quantity is accumulated with the amounts even though no printed column shows it.
            mCurrent.Quantity += pCurrent.Quantity;
            mCurrent.ExclTax += pCurrent.ExclTax;
            mCurrent.Tax += pCurrent.Tax;
            mCurrent.InclTax += pCurrent.InclTax;

            mCurrentLY.Quantity += pCurrentLY.Quantity;
            mCurrentLY.ExclTax += pCurrentLY.ExclTax;
            mCurrentLY.Tax += pCurrentLY.Tax;
            mCurrentLY.InclTax += pCurrentLY.InclTax;

            mMonthToDay.Quantity += pMonthToDay.Quantity;
            mMonthToDay.ExclTax += pMonthToDay.ExclTax;
            mMonthToDay.Tax += pMonthToDay.Tax;
            mMonthToDay.InclTax += pMonthToDay.InclTax;

            mYearToDay.Quantity += pYearToDay.Quantity;
            mYearToDay.ExclTax += pYearToDay.ExclTax;
            mYearToDay.Tax += pYearToDay.Tax;
            mYearToDay.InclTax += pYearToDay.InclTax;

            mLYToDay.Quantity += pLYToDay.Quantity;
            mLYToDay.ExclTax += pLYToDay.ExclTax;
            mLYToDay.Tax += pLYToDay.Tax;
            mLYToDay.InclTax += pLYToDay.InclTax;
        }

        private void printRevenueTotals()
        {

            // This uses the same column layout as the value rows, with column 2 left blank.
            mCol = 1;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setCellValue(mRow, mCol++, "");

            mExcelView.setCellValue(mRow, mCol++, mCurrent.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, mCurrent.Tax);
            mExcelView.setCellValue(mRow, mCol++, mCurrent.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mCurrentLY.InclTax);

            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.ExclTax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.Tax);
            mExcelView.setCellValue(mRow, mCol++, mMonthToDay.InclTax);

            mExcelView.setCellValue(mRow, mCol++, mYearToDay.InclTax);
            mExcelView.setCellValue(mRow, mCol++, mLYToDay.InclTax);

            mRow++;
            // The second increment leaves an empty row before the next section's title.
            mRow++;

            // Clearing here lets the next section start from zero. A section printed without a
            // following printRevenueTotals call would have its totals carried into the next
            // section.
            mCurrent.Quantity
                = mCurrentLY.Quantity
                = mMonthToDay.Quantity
                = mYearToDay.Quantity
                = mLYToDay.Quantity
                = 0;

            mCurrent.ExclTax = mCurrent.Tax = mCurrent.InclTax
                = mCurrentLY.ExclTax = mCurrentLY.Tax = mCurrentLY.InclTax
                = mMonthToDay.ExclTax = mMonthToDay.Tax = mMonthToDay.InclTax
                = mYearToDay.ExclTax = mYearToDay.Tax = mYearToDay.InclTax
                = mLYToDay.ExclTax = mLYToDay.Tax = mLYToDay.InclTax
                = 0;
        }

        private void getBankDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr, out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {

            // The current flags are saved so the report's default date basis is restored after the
            // single query.
            bool mIsByEffectiveDateTemp = mIsByEffectiveDate;
            bool mIsByCaptureDateTemp = mIsByCaptureDate;
            bool mIsByBankDateTemp = mIsByBankDate;

            mIsByEffectiveDate = false;
            mIsByCaptureDate = false;
            // Effective and capture must both be false, because getTaxAmount checks them before
            // the bank flag.
            mIsByBankDate = true;

            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);

            // Restoring the flags makes later getTaxAmount calls, such as the expense section,
            // filter by effective date again.
            mIsByEffectiveDate = mIsByEffectiveDateTemp;
            mIsByCaptureDate = mIsByCaptureDateTemp;
            mIsByBankDate = mIsByBankDateTemp;

        }

        // Structs

        private struct TaxAmountStruct
        {
            /// <summary>
            /// Value type: copies are passed to the print methods, and the m fields accumulate
            /// separately from the locals in Revenue.
            /// </summary>
            public int Quantity;
            /// <summary>
            /// InclTax is the summed Amount, Tax is the sum of the five tax columns, and ExclTax is
            /// their difference.
            /// </summary>
            public decimal ExclTax, InclTax, Tax;
        }
    }
}
