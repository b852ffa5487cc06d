/*
 * Builds a report of cash sales in a date range that are on neither a reservation nor an account,
 * then converts the finished sheet into a Report. The public method creates the sheet and writes
 * one header row. It then calls the detail routine once for products, once for each payment type
 * and once for each expense type. Each call runs its own query and adds a block of rows below the
 * last one, closed by a bold total. The sheet, the row cursor and the running total are fields
 * shared by these calls, so the header must be written first and blocks stack in call order.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using GarletorUtils;
using SBase;
using DatabaseHandlers;
using SdlUtils.Enums;
using GarletorUtils.Structs;

namespace TorteBex.Transactions
{
    public class CasualSales
    {
        //Member Data******************************************************************
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor, 1-based; set back to 1 at the start of each detail row and after the
        /// header.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Next row to write, 1-based. It moves past every header, detail, total and blank row and
        /// never moves back, so each block lands below the previous one.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Sum of the Amount column for the block being written; cleared before each block's rows
        /// are read.
        /// </summary>
        private decimal mTotalAmount;
        //Function:         GetCasualSalesReport
        //Parameters:       pStartDate, pEndDate - Start and End Dates
        //Return Values:    Report
        //Description:      This function will present a list of all sales that do not appear on a account 
        //                  or a reservation. 
        public Report GetCasualSalesReport(DateTime pStartDate, DateTime pEndDate)
        {
            // The header, the blocks and the conversion below all use this sheet.
            mExcelView = new ClosedXML("Casual Sales");
            List<string> reportdescription = new List<string>() { "This report generates a list of all recorded Casual Sales (Cash Sales), that do not appear on a reservation or on any accounts.",
                                                                   "The effective date of the Casual Sale must fall between the user specified time period.",
                                                                   "Included are the dates of the sales, the product sold, the transaction description, amounts and the user."};
            string whereStr = "";
            string selectStr = "";

            // Writes row 1 and leaves mRow at 2, where the first block begins.
            CasualSalesPrintHeaders();

            //Products ***************************************************************************************************************************************

            if (GarletorCache.Products != null)
            {
                // This extra column becomes index 2 of every result row, which the detail routine
                // reads as a product, payment type or expense type ID.
                selectStr = " T.ProductID, ";
                // All products share one query sorted by product ID, so they form a single block
                // with one total, not one per product. The base query ends its WHERE with a
                // condition, which is why this text starts with AND.
                whereStr = " AND T.IsCashSale = " + DatabaseHandler.SQLBoolean(true) + " AND T.ReservationID IS NULL " +
                           " AND T.AccountID IS NULL " +
                           " AND T.ProductID IS NOT NULL " +
                           " ORDER BY T.ProductID";
                GetEffCasualSalesDetails(pStartDate, pEndDate, selectStr, whereStr, TypeSelectionConsts.TP_PRODUCT);
            }
            //Payment method ***************************************************************************************************************************************
            if (GarletorCache.PaymentTypes != null)
            {
                selectStr = " T.PaymentTypeID, ";
                foreach (GarletorPaymentType paymentType in GarletorCache.PaymentTypes)
                {
                    // One query and one block per cached payment type. Rows with a product are
                    // excluded here because the product block above already lists them.
                    whereStr = " AND T.PaymentTypeID = " + paymentType.PaymentTypeID.ToString() + " AND T.IsCashSale = " + DatabaseHandler.SQLBoolean(true) + " AND T.ReservationID IS NULL " +
                               " AND T.AccountID IS NULL " +
                               " AND T.ProductID IS NULL ";
                    GetEffCasualSalesDetails(pStartDate, pEndDate, selectStr, whereStr, TypeSelectionConsts.TP_PAYMENTTYPE);
                }
            }
            //Expense method ***************************************************************************************************************************************
            if (GarletorCache.ExpenseTypes != null)
            {
                selectStr = " T.ExpenseTypeID, ";
                foreach (GarletorExpenseType expenseType in GarletorCache.ExpenseTypes)
                {
                    // Expense types with IDs 27, 28 and 29 get no query, so their sales never
                    // appear in the report.
                    if (expenseType.ExpenseTypeID != 27 && expenseType.ExpenseTypeID != 28 && expenseType.ExpenseTypeID != 29)
                    {
                        whereStr = " AND T.ExpenseTypeID = " + expenseType.ExpenseTypeID.ToString() + " AND T.IsCashSale = " + DatabaseHandler.SQLBoolean(true) + " AND T.ReservationID IS NULL " +
                                   " AND T.AccountID IS NULL " +
                                   " AND T.ProductID IS NULL ";
                        GetEffCasualSalesDetails(pStartDate, pEndDate, selectStr, whereStr, TypeSelectionConsts.TP_EXPENSETYPE);
                    }
                }
            }
            
            // The filled sheet is passed with the title, the description lines and the requested
            // range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Casual Sales Report", reportdescription, pStartDate, pEndDate);
        }

        //Function:         GetEffCasualSalesDetails
        //Parameters:       pStartDate, pEndDate, pSelectStr, pWhereStr
        //Return Values:    none
        //Description:      Print the required casual sales details 
        private void GetEffCasualSalesDetails (DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, TypeSelectionConsts pTypeSelection)
        {
            // Counts rows in this block; the total row is written only when it is above zero.
            int count = 0;
            // Moves the end to the start of the day after the chosen one, which the query keeps
            // out, so the whole day is included. For example, an end date of 05/03 10:00 becomes
            // 06/03 00:00.
            pEndDate = pEndDate.Date;
            pEndDate = pEndDate.AddDays(1);

            try
            {
                // Result columns by index are: 0 effective date, 1 creation date, 2 the ID chosen
                // by pSelectStr, 3 comments, 4 amount, 5 user ID, 6 the invoice linked through a
                // non-cancelled invoice link. The start is inclusive and the end exclusive.
                // Cancelled transactions and other venues are left out. pWhereStr goes last so
                // that the product block's ORDER BY ends the statement.
                string sqlString = "SELECT  T.DateEffective, T.DateCreated," + pSelectStr + " T.Comments, T.Amount, T.UserID, " +
                " (SELECT I.InvoiceID FROM SxInvoiceTransaction I WITH (NOLOCK) WHERE I.TransactionID = T.TransactionID AND I.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ") " +
                " FROM SdTransactions T WHERE " +
                    "     T.DateEffective >= @StartDate AND " +
                    "     T.DateEffective < @EndDate AND " +
                    "     T.Cancel_TransactionID IS NULL AND T.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + " " +
                pWhereStr;

                DBParam dbParam;
                List<DBParam> dbParams = new List<DBParam>();
                
                // Both dates are sent as DateTime parameters, not joined into the SQL text.
                dbParam = new DBParam();
                dbParam.Name = "@StartDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pStartDate;
                dbParams.Add(dbParam);
                
                dbParam = new DBParam();
                dbParam.Name = "@EndDate";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pEndDate;
                dbParams.Add(dbParam);

                DataTable dtRes = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlString, dbParams));
                // Cleared per block, so each total covers only the rows of its own query.
                mTotalAmount = 0;
                count = 0;
                mCol = 1;

                foreach (DataRow row in dtRes.Rows)
                {
                    // Both dates are written as text from ToString, not as date values.
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(row[0]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(row[1]).ToString());

                    // Turns the ID at index 2 into a name for the third column. That column is
                    // headed Product even in payment and expense blocks.
                    if (pTypeSelection == TypeSelectionConsts.TP_PRODUCT)
                    {
                        mExcelView.setCellValue(mRow, mCol++, GarletorCache.Products.Find(delegate(SdhProduct P) { return (P.ProductID == Utils.SQLObjectGetId(row[2])); }).Name);
                    }
                    else if (pTypeSelection == TypeSelectionConsts.TP_PAYMENTTYPE)
                    {
                        mExcelView.setCellValue(mRow, mCol++, GarletorCache.GetPaymentTypeName(Utils.SQLObjectGetId(row[2])));
                    }
                    else if (pTypeSelection == TypeSelectionConsts.TP_EXPENSETYPE)
                    {
                        mExcelView.setCellValue(mRow, mCol++, GarletorCache.GetExpenseTypeDescription(Utils.SQLObjectGetId(row[2])));
                    }

                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[3]).Trim());
                    // The same amount is added to the block total and written to the Amount
                    // column.
                    mTotalAmount += Utils.SQLObjectGetDecimal(row[4]);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDecimal(row[4]));
                    mExcelView.setCellValue(mRow, mCol++, GarletorCache.UserDisplayName(Utils.SQLObjectGetId(row[5])));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[6]).Trim());
                    
                    mRow++;
                    mCol = 1;
                    count++;
                }

                // A query with no rows writes no total and leaves no gap.
                if (count > 0)
                {
                    // The Total label goes in column 4 (Transaction Desc) and the sum in column 5
                    // (Amount), on a bold row. One more row is skipped so a blank row separates
                    // blocks. Example: detail rows 2–4 put the total in row 5, and the next block
                    // starts in row 7.
                    mCol = 4;
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Total");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, mTotalAmount);
                    mExcelView.setRowFontBold(mRow);
                    mRow++;
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the caught exception as the inner one,
                // so any query or lookup failure stops the whole report.
                throw new Exception(ex.Message, ex);
            }
        } // end of GetEffCasualSalesDetails

        //Function:         CasualSalesPrintHeaders
        //Parameters:       none
        //Return Values:    none
        //Description:      Print the required casual sales headers
        private void CasualSalesPrintHeaders()
        {
            // Sets font size 8 on columns 1 through 6.
            for (int col = 1;
                    col <= 6;
                    col++)
            {
                mExcelView.setColFontSize(col, 8);
            }
            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            // Each column gets its width, format and alignment once here, and detail rows rely on
            // these settings. "@" marks the text columns, and Amount uses the sheet's currency
            // format.
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Transaction Desc");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Invoice Number");

            // Leaves the cursors at row 2, column 1 for the first detail block.
            mRow++;
            mCol = 1;
        } // end of CasualSalesPrintHeaders
    }
}
