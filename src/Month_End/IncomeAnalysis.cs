/*
 * Builds a month-end income analysis sheet, one row per folio, and converts it into a report. The
 * month-end date is read first. Together with an export object built for the same month end, that
 * date drives every query. Charge, levy and expense income is gathered into one shared list, so
 * that a folio's amounts from the three queries merge into a single row. Those rows go under an
 * 11-column heading, each row with its own GP sum formula. Reversals follow in a separate section,
 * and a final bold row holds SUM formulas over every data row above.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Windows.Forms;
using System.Data.SqlTypes;

/*
 * Income Analysis Report
 * 
 */

namespace TorteBex.Month_End
{
    public class IncomeAnalysis
    {
        /// <summary>
        /// The sheet and the row and column positions are instance state. IncomeAnalysisReport
        /// overwrites them at the start of each call, and the later steps of that call rely on
        /// them.
        /// </summary>
        ClosedXML mExcelView;
        int mCol = 0;
        int mRow = 0;

        /// <summary>
        /// Layout: row 1 holds the headings and the income rows start at row 2. Then come a blank
        /// row, a caption row, the reversal rows, another blank row and the totals row.
        /// </summary>
        public TorteBex.Report IncomeAnalysisReport(int pMonthEndID)
        {
            string pReportTitle;
            List<string> pFilterOptions = new List<string>();
            pReportTitle = "Income Analysis for Month End (" + pMonthEndID.ToString() + ")";
            // These explanatory lines are passed to the report converter as the filter options
            // shown with the report.
            pFilterOptions.Add("This report performs an analysis on all the income received from a user specific month end according to each folio number.");
            pFilterOptions.Add("Cancelled reservations are included in the report as well as adjustments of transactions that were recorded on the previous month end as well as a total Gross Profit income calculation for the month.");

            mExcelView = new ClosedXML("Income Analysis");
            mCol = 1;
            mRow = 1;

            GarletorUtils.Structs.reportRow curRow;
            // The date is fetched before anything else because the export object, every income
            // query and the report's date arguments all use it.
            DateTime monthEndDate = getMonthEndDate(pMonthEndID);
            // The export object is built for this month end, and getIncomeAnalysis takes its WHERE
            // fragments for charges, levies, expenses and reversals from it.
            GarletorUtils.GarletorPastelExport pExport = new GarletorUtils.GarletorPastelExport(pMonthEndID, monthEndDate, false);

            //Report headings
            mExcelView.setColWidth(1, 8);
            mExcelView.setColWidth(2, 10);
            mExcelView.setColWidth(3, 10);
            mExcelView.setColWidth(4, 22);
            mExcelView.setColWidth(5, 22);
            mExcelView.setColWidth(6, 22);
            mExcelView.setColWidth(7, 12);
            mExcelView.setColWidth(8, 12);
            mExcelView.setColWidth(9, 12);
            mExcelView.setColWidth(10, 12);
            mExcelView.setColWidth(11, 12);

            // The heading row is bold, 25 high and wrapped so that long captions such as "Expenses
            // Applied against revenue" fit the 12-wide columns.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowHeight(mRow, 25);
            mExcelView.setRowWrapText(mRow);

            mExcelView.setRowAlignment(mRow, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, 1, "Folio");
            mExcelView.setCellValue(mRow, 2, "Arrival Date");
            mExcelView.setCellValue(mRow, 3, "Departure Date");
            mExcelView.setCellValue(mRow, 4, "Name");
            mExcelView.setCellValue(mRow, 5, "Company");
            mExcelView.setCellValue(mRow, 6, "Description");
            mExcelView.setCellValue(mRow, 7, "Sales (charges)");
            mExcelView.setCellValue(mRow, 8, "Cancellation Fee");
            mExcelView.setCellValue(mRow, 9, "Expenses Applied against revenue");
            mExcelView.setCellValue(mRow, 10, "Levies");
            mExcelView.setCellValue(mRow, 11, "GP");

            mExcelView.setColAlignment(7, HorizontalAlignment.Right);
            mExcelView.setColAlignment(8, HorizontalAlignment.Right);
            mExcelView.setColAlignment(9, HorizontalAlignment.Right);
            mExcelView.setColAlignment(10, HorizontalAlignment.Right);
            mExcelView.setColAlignment(11, HorizontalAlignment.Right);

            //Render report rows if any
            List<GarletorUtils.Structs.reportRow> pList = new List<GarletorUtils.Structs.reportRow>();
            // All three calls fill the same list, so a folio first created by the charges query
            // receives its levies and expenses in the same row. Rows keep the order in which they
            // were first added, which is charges ordered by ReservationID, followed by folios that
            // only appear in the later queries.
            getIncomeAnalysis(monthEndDate, false, GarletorUtils.Enums.incomeTypes.Charge, pExport, ref pList);
            getIncomeAnalysis(monthEndDate, false, GarletorUtils.Enums.incomeTypes.Levies, pExport, ref pList);
            getIncomeAnalysis(monthEndDate, false, GarletorUtils.Enums.incomeTypes.Expense, pExport, ref pList);

            // Each row is written one below the previous, starting at row 2 because mRow is
            // incremented before writing.
            for (int i = 0; i < pList.Count; i++)
            {
                curRow = (GarletorUtils.Structs.reportRow)pList[i];

                mRow++;
                // A folio number is shown only for a positive reservation ID; casual and debtor
                // rows leave the cell empty.
                mExcelView.setCellValue(mRow, 1, curRow.reservationID > 0 ? curRow.reservationID.ToString() : "");
                // A date equal to SqlDateTime.MinValue is treated as "no date" and the cell is
                // left empty.
                if (curRow.arrive != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 2, curRow.arrive);
                }

                if (curRow.depart != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 3, curRow.depart);
                }
                if (curRow.guest != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 4, curRow.guest);
                }
                if (curRow.account != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 5, curRow.account);
                }
                if (curRow.description != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 6, curRow.description);
                }
                // Zero amounts are not written, so those cells stay empty. Empty cells add nothing
                // to the SUM formulas.
                if (curRow.sales != 0)
                {
                    mExcelView.setCellValue(mRow, 7, curRow.sales);
                }
                if (curRow.canFee != 0)
                {
                    mExcelView.setCellValue(mRow, 8, curRow.canFee);
                }
                if (curRow.expenses != 0)
                {
                    mExcelView.setCellValue(mRow, 9, curRow.expenses);
                }
                if (curRow.levies != 0)
                {
                    mExcelView.setCellValue(mRow, 10, curRow.levies);
                }
                // The GP cell holds a live SUM over columns 7 to 10 of the same row. For example,
                // sales 1000, cancellation fee 100, expenses 200 and levies 50 give 1350, because
                // all four are added as stored.
                mExcelView.setCellSumFormula1(mRow, 11, "=Sum(" + mExcelView.getCellName(mRow, 7) + ":" + mExcelView.getCellName(mRow, 10) + ")");

                // Formats are applied whether or not a value was written, so any later entry in
                // these cells shows as a date or currency.
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
                mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            }

            // Two increments leave one blank row between the income rows and the reversal caption.
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "Adjustments of transactions recorded on previous month end plus reversals recorded after this month end");

            // A fresh list keeps reversal rows apart from the income rows. getIncomeAnalysis also
            // skips grouping for reversals, so each reversal stays on its own line.
            pList = new List<GarletorUtils.Structs.reportRow>();
            getIncomeAnalysis(monthEndDate, false, GarletorUtils.Enums.incomeTypes.Reversals, pExport, ref pList);
            for (int i = 0; i < pList.Count; i++)
            {
                curRow = (GarletorUtils.Structs.reportRow)pList[i];
                mRow++;
                mExcelView.setCellValue(mRow, 1, curRow.reservationID > 0 ? curRow.reservationID.ToString() : "");
                if (curRow.arrive != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 2, curRow.arrive);
                }

                if (curRow.depart != SqlDateTime.MinValue.Value)
                {
                    mExcelView.setCellValue(mRow, 3, curRow.depart);
                }
                if (curRow.guest != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 4, curRow.guest);
                }
                if (curRow.account != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 5, curRow.account);
                }
                if (curRow.description != String.Empty)
                {
                    mExcelView.setCellValue(mRow, 6, curRow.description);
                }
                // Reversals fill only the GP column, as a plain value rather than a formula, and
                // the Comments text fills Description.
                if (curRow.GP != 0)
                {
                    mExcelView.setCellValue(mRow, 11, curRow.GP);
                }
                mExcelView.setCellFormat(mRow, 2, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 3, "dd/MM/yyyy");
                mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());
            }

            // The totals row sums each amount column from row 2 down to the row just above it,
            // which covers the income rows, both blank rows, the caption and the reversals. For
            // example, three income rows (2–4) and two reversals (7–8) put the totals on row 10,
            // summing rows 2 to 9. Text and empty cells in that range add nothing.
            mRow++;
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, 1, "GP Income for the month");
            mExcelView.setCellSumFormula1(mRow, 7, "=Sum(" + mExcelView.getCellName(2, 7) + ":" + mExcelView.getCellName(mRow - 1, 7) + ")");
            mExcelView.setCellSumFormula1(mRow, 8, "=Sum(" + mExcelView.getCellName(2, 8) + ":" + mExcelView.getCellName(mRow - 1, 8) + ")");
            mExcelView.setCellSumFormula1(mRow, 9, "=Sum(" + mExcelView.getCellName(2, 9) + ":" + mExcelView.getCellName(mRow - 1, 9) + ")");
            mExcelView.setCellSumFormula1(mRow, 10, "=Sum(" + mExcelView.getCellName(2, 10) + ":" + mExcelView.getCellName(mRow - 1, 10) + ")");
            mExcelView.setCellSumFormula1(mRow, 11, "=Sum(" + mExcelView.getCellName(2, 11) + ":" + mExcelView.getCellName(mRow - 1, 11) + ")");

            mExcelView.setCellFormat(mRow, 7, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 8, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 9, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 10, mExcelView.getCurrencyFormat());
            mExcelView.setCellFormat(mRow, 11, mExcelView.getCurrencyFormat());

            mExcelView.setPageOrientation(true);

            // Unlike the cash-up report, the month-end date is passed for both date arguments,
            // together with the title and the explanatory lines.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, pReportTitle, pFilterOptions, monthEndDate, monthEndDate);
        }

        /// <summary>
        /// Reads MonthEndDate for the given ID. Every returned row is visited and the last one
        /// wins. DateTime.Now is returned when no row matches.
        /// </summary>
        private DateTime getMonthEndDate(int pMonthEndID)
        {
            DateTime pResult = DateTime.Now;

            try
            {
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet1("SELECT MonthEndDate FROM GarletorMonthEnds (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), ""));
                foreach (System.Data.DataRow r in dt.Rows)
                {
                    pResult = SBase.Utils.SQLObjectGetDateTime(r[0]);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped in "Could not get Month End Date", keeping the
                // original as the inner exception.
                throw new Exception("Could not get Month End Date", ex);
            }

            return pResult;
        }

        /// <summary>
        /// Appends or merges rows of one income type into pRows. For charges, levies and expenses,
        /// the amounts are summed per folio and added to any row already holding that folio. For
        /// reversals, each transaction becomes its own row. The canFees argument is not read here.
        /// </summary>
        private void getIncomeAnalysis(DateTime monthEndDate, bool canFees, GarletorUtils.Enums.incomeTypes pType, GarletorUtils.GarletorPastelExport pExport, ref List<GarletorUtils.Structs.reportRow> pRows)
        {

            int productID = -1;
            string description = "";
            bool exists = false;
            GarletorUtils.Structs.reportRow curRow = new GarletorUtils.Structs.reportRow();

            // get the transactions

            string sql = "";
            // Reversals select each transaction's amount with the sign flipped, one row per
            // transaction. The other types select SUM(Amount), to be grouped further down.
            if (pType == GarletorUtils.Enums.incomeTypes.Reversals)
                sql = "SELECT (Amount * - 1)"; // to reverse the Amounts
            else
                sql = "SELECT SUM(Amount)";

            // The column order is fixed: 0 amount, 1 ReservationID, 2 AccountID, 3 arrival, 4
            // departure, 5 guest last name, 6 account name. The row reads below use these indexes,
            // so reordering this list breaks them.
            sql = sql + ",ReservationID,AccountID,(SELECT TOP 1 DateArrival FROM SdReservations (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID),(SELECT TOP 1 DateDepart FROM SdReservations (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID),(SELECT TOP 1 Lastname FROM " + GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE Contactid=(SELECT Contactid FROM SdReservations (NOLOCK) WHERE ReservationID=SdTransactions.ReservationID)),(SELECT TOP 1 Name FROM " + GarletorUtils.GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE AccountID=SdTransactions.AccountID)";

            // Charges add ProductID as column 7, which is later used to split cancellation fees
            // from sales.
            if (pType == GarletorUtils.Enums.incomeTypes.Charge)
                sql = sql + ",ProductID";

            // Reversals add Comments as column 7; it becomes the row description.
            if (pType == GarletorUtils.Enums.incomeTypes.Reversals)
                sql = sql + ",Comments";

            if (pType == GarletorUtils.Enums.incomeTypes.Charge)
            {
                // added for income analysis charges
                sql = sql + " FROM SdTransactions" + pExport.GetChargesSQLWhere();
            }
            else if (pType == GarletorUtils.Enums.incomeTypes.Levies)
            {
                sql = sql + " FROM SdTransactions" + pExport.GetLeviesSQLWhere();
            }
            else if (pType == GarletorUtils.Enums.incomeTypes.Expense)
            {
                // Expenses additionally drop employee commission transactions and any expense type
                // that is active with ShowRefund set.
                sql = sql + " FROM SdTransactions" + pExport.GetExpensesSQLWhere() + " AND ExpenseTypeID<>" + ((int)GarletorUtils.Enums.transactionMisc.employeeComission).ToString() + " AND ExpenseTypeID NOT IN (SELECT ExpenseTypeID FROM GarletorExpenseTypes (NOLOCK) WHERE IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")";
            }
            else if (pType == GarletorUtils.Enums.incomeTypes.Reversals)
            {
                // Reversals keep transactions that have neither a payment type nor an expense
                // type, and expense transactions whose type is not Cash.
                sql = sql + " FROM SdTransactions" + pExport.GetReversalsSQLWhere() + " AND ((PaymentTypeID IS NULL AND ExpenseTypeID IS NULL) OR (ExpenseTypeID IS NOT NULL AND ExpenseTypeID<>" + ((int)GarletorUtils.Enums.expenseTypes.Cash).ToString() + "))";
            }
            // Grouping matches the non-aggregated columns. Charges also group by ProductID, so one
            // folio can return several rows, e.g. one for product 3 and one for other products.
            if (pType != GarletorUtils.Enums.incomeTypes.Reversals)
            {
                sql = sql + " GROUP BY ReservationID,AccountID";
                if (pType == GarletorUtils.Enums.incomeTypes.Charge)
                    sql = sql + ", ProductID";
            }
            // Results are ordered by ReservationID, which fixes the order in which new rows are
            // appended.
            sql = sql + " ORDER BY ReservationID";

            try
            {
                // A null list is replaced with a new one. Because it is passed by ref, the
                // caller's variable receives it.
                if (pRows == null)
                {
                    pRows = new List<GarletorUtils.Structs.reportRow>();
                }

                //load the transactions from database
                List<GarletorUtils.Structs.DBParam> parameters = new List<GarletorUtils.Structs.DBParam>()
                {
                    new GarletorUtils.Structs.DBParam{Name = "@DateChanged", DBType=System.Data.DbType.DateTime,Value=monthEndDate}
                };
                // The query runs with a single parameter, @DateChanged, set to the month-end date.
                System.Data.DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sql, parameters));

                //go through each loaded transaction
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    decimal amount = SBase.Utils.SQLObjectGetDecimal(dr[0]);
                    //include only the transactions that are not zero, reversals are always included
                    if (pType == GarletorUtils.Enums.incomeTypes.Reversals || amount != 0)
                    {
                        int reservationID = SBase.Utils.SQLObjectGetId(dr[1]);
                        int accountID = SBase.Utils.SQLObjectGetId(dr[2]);
                        DateTime arrivalDate = SBase.Utils.SQLObjectGetDateTime(dr[3]);
                        DateTime departureDate = SBase.Utils.SQLObjectGetDateTime(dr[4]);
                        string guestName = SBase.Utils.SQLObjectGetString(dr[5]);
                        string accountName = SBase.Utils.SQLObjectGetString(dr[6]);

                        // Labels for rows without a reservation: with no account either, both
                        // names become "Casual Sales"; with an account, only the guest name
                        // becomes "Debtor" and the account name is kept.
                        if (reservationID <= 0 && accountID <= 0)
                        {
                            guestName = "Casual Sales";
                            accountName = "Casual Sales";
                        }
                        else if (reservationID <= 0 && accountID > 0)
                        {
                            guestName = "Debtor";
                        }

                        // Column 7 is read only when the matching query selected it; otherwise
                        // productID and description keep their values from earlier rows.
                        if (pType == GarletorUtils.Enums.incomeTypes.Charge)
                        {
                            productID = SBase.Utils.SQLObjectGetId(dr[7]);
                        }
                        if (pType == GarletorUtils.Enums.incomeTypes.Reversals)
                        {
                            description = SBase.Utils.SQLObjectGetString(dr[7]);
                        }

                        // Reset for every transaction, so a match found on a previous transaction
                        // does not carry over.
                        exists = false;

                        //we want to see whether the transactions can be sorted, only not done for reversal ones
                        if (pType != GarletorUtils.Enums.incomeTypes.Reversals)
                        {
                            //Lets group the folios
                            for (int j = 0; j < pRows.Count; j++)
                            {
                                curRow = pRows[j];
                                // Because && binds tighter than ||, a row matches either when the
                                // reservation is positive and equal, regardless of account, or
                                // when both reservation and account are equal. For example,
                                // reservation 0 with account 0 merges with an existing
                                // casual-sales row (0, 0), while reservation 0 with account 7
                                // merges only with a row for account 7.
                                if (reservationID > 0 && curRow.reservationID == reservationID || (curRow.reservationID == reservationID && curRow.accountID == accountID))
                                {
                                    exists = true;
                                    if (pType == GarletorUtils.Enums.incomeTypes.Charge)
                                    {
                                        // Amounts for product ID 3 go to the cancellation fee
                                        // column; all other products count as sales.
                                        if (productID == 3)
                                        {
                                            curRow.canFee += amount;
                                            pRows[j] = curRow;
                                        }
                                        else
                                        {
                                            curRow.sales += amount;
                                            pRows[j] = curRow;
                                        }
                                        break;
                                    }
                                    else if (pType == GarletorUtils.Enums.incomeTypes.Levies)
                                    {
                                        curRow.levies += amount;
                                        pRows[j] = curRow;
                                        break;
                                    }
                                    else if (pType == GarletorUtils.Enums.incomeTypes.Expense)
                                    {
                                        curRow.expenses += amount;
                                        pRows[j] = curRow;
                                        break;
                                    }
                                    break;
                                }
                            }
                        }

                        if (!exists)
                        {
                            // Every field is set explicitly because curRow is reused and may still
                            // hold the last row inspected in the search loop.
                            curRow.reservationID = reservationID;
                            curRow.accountID = accountID;
                            curRow.arrive = arrivalDate;
                            curRow.depart = departureDate;
                            curRow.guest = guestName;
                            curRow.account = accountName;
                            curRow.description = description;
                            curRow.sales = 0;
                            curRow.levies = 0;
                            curRow.canFee = 0;
                            curRow.expenses = 0;
                            curRow.GP = 0;

                            // Reversal amounts go only to GP; each other type puts its amount in
                            // its own column, with the remaining amounts left at zero.
                            if (pType == GarletorUtils.Enums.incomeTypes.Reversals)
                            {
                                curRow.GP = amount;
                                pRows.Add(curRow);
                            }
                            else if (pType == GarletorUtils.Enums.incomeTypes.Charge)
                            {
                                if (productID == 3)
                                {
                                    curRow.canFee = amount;
                                    pRows.Add(curRow);
                                }
                                else
                                {
                                    curRow.sales = amount;
                                    pRows.Add(curRow);
                                }
                            }
                            else if (pType == GarletorUtils.Enums.incomeTypes.Levies)
                            {
                                curRow.levies = amount;
                                pRows.Add(curRow);
                            }
                            else if (pType == GarletorUtils.Enums.incomeTypes.Expense)
                            {
                                curRow.expenses = amount;
                                pRows.Add(curRow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while querying or reading rows is rethrown wrapped in "Could not
                // load the data", keeping the original as the inner exception.
                throw new Exception("Could not load the data", ex);
            }
        }
    }

}
