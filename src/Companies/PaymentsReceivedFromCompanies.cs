/*
 * Builds a spreadsheet of payments received within a bank-date range, grouped into one section per
 * payment type, and converts it into a Report. GetCompaniesPaymentsReceivedReport builds a join
 * and a filter that every section shares, then calls getBankDateDetailsAmount once for each
 * payment type in GarletorCache. Each call queries that type's transactions and writes a heading,
 * column titles, data rows and a section total at the shared row cursor, then returns its total.
 * The caller adds up those totals and writes a grand total after the last section when the sum is
 * not zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SBase;
using SdlUtils;
using SdlUtils.Structs;
using GarletorUtils;
using GarletorUtils.Structs;

namespace TorteBex.Companies
{
    /// <summary>
    /// This class is used to view and get the Companies Payments Received report that can be printed.
    /// </summary>
    public class PaymentsReceivedFromCompanies
    {
        //the class handler for ClosedXML excel
        private ClosedXML mExcelView;

        /// <summary>
        /// Used to create the payments received from companies report
        /// </summary>
        /// <param name="pIncludeCompTypes">should the comp types be included in the report or not</param>
        /// <param name="pStartDate">Start date of report range</param>
        /// <param name="pEndDate">End date of the report range</param>
        /// <param name="pProductTypes">indicating if the payments types are to be excluded</param>
        /// <returns></returns>
        public Report GetCompaniesPaymentsReceivedReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            // Create an Excel application object
            mExcelView = new ClosedXML("Company Payments Received");
            // Explanatory lines passed with the sheet to the report converter.
            List<string> notes = new List<string>()
            {
                "This reports lists all payments received (including deposits) within a selected date range.",
                "The bank date is used to determine if the payment falls within the period selected.",
                "The report lists all transactions per payment type for companies only."
            };
            // The cursor fields keep their values between calls, so they are reset here so that
            // writing starts at the top-left cell.
            mRow = 1;
            mCol = 1;
            decimal totalAmount = 0;
            string filterAndOrderByStr = "";
            string joinStr = "";
            string whereStr = "";
            // The join brings in the account and its account type, so the filter below can test
            // AccountTypeID and order the rows by account name.
            joinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") +
                      ".AccountID = SdTransactions.AccountID  LEFT OUTER JOIN SdlAccountTypes (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") +
                      ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            // Further filters plus the ORDER BY, so it must be appended last to the where text. It
            // leaves out accounts whose type is Company or CompanyInvoice.
            filterAndOrderByStr = " AND SdTransactions.AccountID IS NOT NULL  AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <> " + (int)SdlAccountTypes.Company;
            // The ORDER BY is attached to the end of the filter. Once this text is combined with
            // the payment type condition, nothing may be appended after it.
            filterAndOrderByStr += " AND " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID <>  " + (int)SdlAccountTypes.CompanyInvoice + " ORDER BY " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name ";

            //goes through every payment type
            if (GarletorCache.PaymentTypes != null)
                foreach (GarletorPaymentType paymentType in GarletorCache.PaymentTypes)
                {
                    // whereStr is replaced rather than extended on each pass, so only the current
                    // payment type's condition reaches the query.
                    whereStr = " AND SdTransactions.PaymentTypeID = " + paymentType.PaymentTypeID.ToString();
                    //get the details of the transactions in the report                    
                    totalAmount += getBankDateDetailsAmount(pStartDate, pEndDate, joinStr, whereStr + filterAndOrderByStr, paymentType.Name);
                }
            //adds the grand totals if any values were found
            if (totalAmount != 0)
            {
                // The grand total goes in column 7, the Amount column of every section. A zero sum
                // skips this line, which also happens when sections exist but cancel out, for
                // example sections totalling 500 and -500.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Grand Total");
                mExcelView.setCellValue(mRow++, 7, totalAmount);
                mRow++;
            }
            // The caller's start and end dates are passed on as the report period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Company Payments Received", notes, pStartDate, pEndDate);
        }

        /// <summary>
        /// Shared write cursor. getBankDateDetailsAmount advances it across calls, so each payment
        /// type's section starts where the previous one ended.
        /// </summary>
        int mCol = 1, mRow = 1;

        /// <summary>
        /// Used to return the report data for the report using the Bank Date
        /// </summary>
        /// <param name="pStartDate"> the start dat eof the report</param>
        /// <param name="pEndDate"> the end date of the report</param>
        /// <param name="pJoinStr"> the sql join string</param>
        /// <param name="pWhereStr"> the sql where string</param>
        /// <param name="pPaymentName"></param>
        /// <returns></returns>
        public decimal getBankDateDetailsAmount(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, string pPaymentName)
        {
            decimal amount = 0;
            decimal totalAmount = 0;
            // rowsAdded decides whether the section total is written. isFirstRow delays the
            // heading and column titles until the first result row arrives, so a payment type with
            // no transactions leaves nothing on the sheet.
            bool rowsAdded = false;
            bool isFirstRow = true;
            // Moves the end to the last second of its day. For example, an end date at 09:00
            // becomes 23:59:59 on that same day, so the whole final day is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);            
            try
            {
                                
                // The column order fixes the row[n] indexes read below: 0 folio, 1 effective date,
                // 2 creation date, 3 bank date, 4 account name, 5 comments, 6 amount, 7 user name.
                string sqlString = "SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.BankDate, (SELECT ";
                sqlString += GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE ";
                sqlString += GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, ";
                sqlString += "SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) ";
                sqlString += "AS UserName FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlPaymentTypes WITH (NOLOCK) ON SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID ";
                // pJoinStr is placed after the payment type join and before WHERE, so it must
                // contain only join clauses.
                sqlString += pJoinStr;
                // The bank date, not the effective or capture date, decides whether a payment
                // falls in the period. Both bounds are inclusive, and only transactions that are
                // not cancelled and carry a payment type are taken.
                sqlString += " WHERE SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL ";
                sqlString += "AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdTransactions.PaymentTypeID IS NOT NULL ";
                // pWhereStr is appended after the fixed conditions, so it must start with AND, and
                // any ORDER BY it carries has to be its last part.
                sqlString += pWhereStr;                               
                //creates and starts the array of query parameters
                List<DBParam> parameters = new List<DBParam>();
                DBParam startDateParam = new DBParam();
                startDateParam.Name = "@StartDate";
                startDateParam.DBType = DbType.DateTime;
                // The start date goes in unchanged, so a time of day on it excludes earlier bank
                // dates on that same day.
                startDateParam.Value = pStartDate;
                parameters.Add(startDateParam);
                DBParam endDateParam = new DBParam();
                endDateParam.Name = "@EndDate";
                endDateParam.DBType = DbType.DateTime;
                endDateParam.Value = pEndDate;
                parameters.Add(endDateParam);
                //goes through each row in the datatable
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlString, parameters)).Rows)
                {
                    
                    // The amount and column are reset for every row so that each row writes from
                    // column 1.
                    amount = 0;
                    mCol = 1;
                    rowsAdded = true;
                    //adds everything required if it is the first row
                    if (isFirstRow)
                    {
                        // The payment type name is written as a bold heading on its own row, and
                        // the column titles go on the next row.
                        mExcelView.setRowFontBold(mRow);
                        // Formats are set on whole columns, so each later section reapplies the
                        // same settings to columns that are already formatted. The "@" format
                        // shows a column's cells as text.
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow++, mCol, pPaymentName);

                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Folio");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 12);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Effective");
                        
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Captured");
                        
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Bank Date");
                        
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Company");
                        
                        mExcelView.setColFontSize(mCol, 12);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Comment");

                        mExcelView.setColFontSize(mCol, 17);
                        mExcelView.setColWidth(mCol, 17);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, "Amount");
                        
                        mExcelView.setColFontSize(mCol, 15);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        // The final title also advances mRow, so data begins on the row after the
                        // titles.
                        mExcelView.setCellValue(mRow++, mCol++, "User");

                        mCol = 1;
                        isFirstRow = false;
                    }
                    //checks for null and adds value to the table
                    if (SBase.Utils.SQLObjectGetId(row[0]) > 0)
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(row[0]));
                    else
                        mCol = mCol + 1;

                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[1]));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[2]));
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(row[3]));
                    // An empty account name is shown as Guest.
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[4]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(row[4]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(row[5]).Trim());
                    // Each amount is written and also added to the section total, for example 200
                    // and 350 give a Total of 550.
                    amount = SBase.Utils.SQLObjectGetDecimal(row[6]);
                    totalAmount = totalAmount + amount;
                    mExcelView.setCellValue(mRow, mCol++, amount);
                    // The user cell finishes the row, and mRow moves to the next line.
                    mExcelView.setCellValue(mRow++, mCol++, SBase.Utils.SQLObjectGetString(row[7]).Trim());
                }
                
                // The section total sits in column 7 under Amount. The extra increment leaves a
                // blank row that separates it from the next section.
                if (rowsAdded)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total");
                    mExcelView.setCellValue(mRow++, 7, totalAmount);
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown with the same message, and the original is kept as the
                // inner exception.
                throw new Exception(ex.Message, ex);
            }
            // The section total is returned so the caller can build the grand total. A payment
            // type with no rows returns 0.
            return totalAmount;
        }
    }
}
