/*
 * Builds a user tracking workbook of reservations and transactions that were created, cancelled or
 * reversed in a date range, optionally for one employee, and turns it into a Report.
 * UserTrackingReport runs up to four sections, each on its own sheet. The first selected section
 * uses the starting sheet and each later one adds a sheet. Each section writes a bold title row, a
 * header row from a print...Header method, and then data rows from a get... method that runs a
 * parameterised SQL query and writes one spreadsheet row per result row. The fields mRow and mCol
 * are a shared write cursor, so the call order header, data, CheckRow matters: each step starts
 * where the previous one left the cursor.
 */
using ClosedXML.Excel;
using SBase;
using SdlUtils;
using GarletorUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// State lives in fields that every method reads and moves. A second report started on the same
    /// instance while one is running would therefore share the same cursor and spreadsheet.
    /// </summary>
    public class UserTracking
    {
        /// <summary>
        /// Spreadsheet being written. It is created fresh by each UserTrackingReport call and
        /// handed to ReportConverter at the end.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Current 1-based column of the write cursor. Each written cell is followed by mCol += 1,
        /// and the row writers reset it to 1 after each row.
        /// </summary>
        int mCol;
        /// <summary>
        /// Current row of the write cursor. After a data method returns, it points one past the
        /// last row written, which CheckRow compares with mStartRow.
        /// </summary>
        int mRow;
        /// <summary>
        /// First data row of the current section. It is recorded just before the data method runs
        /// so CheckRow can tell whether any rows were written.
        /// </summary>
        int mStartRow;
        /// <summary>
        /// Reservation used by the transaction writers for the row being written. The guest column
        /// reads its ContactID, so it must be set earlier in that same row.
        /// </summary>
        SdhReservation mReservation;
        decimal mTotalProducts;
        /// <summary>
        /// Builds the report for pStartDate through pEndDate. A pEmployeeID above zero limits each
        /// section to one user: the creator, canceller or changer, depending on the section. Zero
        /// or below includes all users. Each bool flag adds its section. With all four false,
        /// nothing is written before conversion.
        /// </summary>
        public Report UserTrackingReport(DateTime pStartDate, DateTime pEndDate, int pEmployeeID, bool pNewRes, bool pNewTrans, bool pCancelledRes, bool pCancelledTrans)
        {
            // Widens the end to the last second of its day so the whole end date counts: any time
            // on the end day becomes 23:59:59 of that day. The start date is used as given, time
            // included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            string mWhere = "";
            string mOrderBy = "";
            bool mUseAlias = false;
            List<string> mDescription;

            string mReportName = "User Tracking";

            // Description lines passed with the workbook to ReportConverter at the end.
            mDescription = new List<string>();
            mDescription.Add("User Tracking");
            mDescription.Add("This report generates a list of new reservations,new transactions,cancelled transactions and reversed transactions that were made between the user specified time period and by which user/employee it was created.");
            mDescription.Add("The report is inclusive of the starting & ending date.");
            mDescription.Add("User has the option to specify which lists the report should include, and these will each fall into their own excel sheet tab.");
            mDescription.Add("The aim of this report is to keep track of which user performed specific tasks.");

            // Starting instance only; the transaction writers replace it for each row that has a
            // reservation.
            mReservation = new SdhReservation();
            ///setup Excel Report for writing the values to excel
            mExcelView = new ClosedXML("User Tracking");

            // The cursor starts at row 1, column 1 of the first sheet.
            mCol = 1;
            mRow = 1;

            if(pEmployeeID>0)
            {
                mWhere = " AND SdReservations.UserID = " + pEmployeeID;
            }

            #region New Reservations
            if (pNewRes)
            {
                if (mUseAlias)
                {
                    //
                    // if data is being added to existing excel file then we will use the seconds tab to add the data
                    //
                    mExcelView.addSheet("New Reservations");
                    mRow = 0;
                    mStartRow = 0;
                }
                else
                {
                    mUseAlias = true;
                    // First selected section: the active sheet is given this section's name
                    // instead of adding a sheet. Setting mUseAlias makes every later section add
                    // its own sheet.
                    mExcelView.setActiveSheetName("New Reservations");
                }

                // The where text is rebuilt per section because each section filters on a
                // different user column and date column. Here the employee filter matches the
                // creating user.
                mWhere = "";
                if (pEmployeeID > 0)
                {
                    mWhere = " AND SdReservations.UserID = " + pEmployeeID;
                }
                // Cancelled reservations are excluded from this list. The date bounds
                // come in as parameters @Date1 and @Date2, not as concatenated text.
                mWhere += " AND SdReservations.DateCreated >= @Date1 AND SdReservations.DateCreated <= @Date2 " +
                " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled + " ";

                // Orders by arrival date, then by DispSequence from the product row joined in the
                // query.
                mOrderBy = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";

                // Bold title row for the section; the header row goes on the row below.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "New Reservations");
                mRow += 1;
                mExcelView.setColWidth(1, 20);

                mExcelView.setRowFontBold(mRow);
                // The header writes 12 labels starting from the current mCol and leaves mCol at
                // 13. mCol is reset afterwards because the data rows start at column 1.
                printResTrackingHeader();
                mRow += 1;
                mCol = 1;
                // mStartRow marks the first data row so CheckRow can detect an empty result.
                mStartRow = mRow;
                // Passing true lists only reservations flagged active.
                getNewReservations(pStartDate, pEndDate, true, mWhere, mOrderBy);
                // If no rows came back, mRow still equals mStartRow and CheckRow writes a
                // placeholder line there.
                CheckRow(mStartRow, mRow);

                // Leaves one blank row after the section.
                mRow += 1;
                mCol = 1;
            }
            #endregion

            #region Cancelled Reservations
            if (pCancelledRes)
            {
                if (mUseAlias)
                {
                    //
                    // if data is being added to existing excel file then we will use the seconds tab to add the data
                    //
                    mExcelView.addSheet("Cancelled Reservations");
                    // A newly added sheet starts writing at row 1.
                    mRow = 1;
                    mStartRow = 1;
                }
                else
                {
                    mUseAlias = true;
                    mExcelView.setActiveSheetName("Cancelled Reservations");
                }

                mWhere = "";
                if (pEmployeeID > 0)
                {
                    // Here the employee filter matches the user who cancelled, and dates are
                    // matched on CancelDate instead of DateCreated.
                    mWhere = " AND SdReservations.Cancel_UserID = " + pEmployeeID;
                }
                mWhere += " AND SdReservations.CancelDate >= @Date1 AND SdReservations.CancelDate <= @Date2 " +
                " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled + " ";

                mOrderBy = " Order By SdReservations.DateArrival,SdlProducts.DispSequence";

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Cancelled Reservations");
                mRow += 1;

                // Writes the 12 reservation headers plus a thirteenth Cancelation Reason column.
                printCancResTrackingHeader();
                mRow += 1;
                mCol = 1;
                mStartRow = mRow;
                // Passing false reads only reservations flagged inactive.
                getCancReservations(pStartDate, pEndDate, false, mWhere, mOrderBy);
                CheckRow(mStartRow, mRow);

                mRow += 1;
                mCol = 1;
            }
            #endregion

            #region New Transactions
            if (pNewTrans)
            {
                if (mUseAlias)
                {
                    //
                    // if data is being added to existing excel file then we will use the seconds tab to add the data
                    //
                    mExcelView.addSheet("New Transactions");
                    mRow = 1;
                    mStartRow = 1;
                }
                else
                {
                    mUseAlias = true;
                    mExcelView.setActiveSheetName("New Transactions");
                }

                mWhere = "";
                if (pEmployeeID > 0)
                {
                    // Matches the user who created the transaction. The date range is not added
                    // here: getNewTransactions adds it itself with @StartDate and @EndDate, not
                    // @Date1 and @Date2.
                    mWhere = " AND SdTransactions.UserID = " + pEmployeeID;
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "New Transactions");
                mRow += 1;

                // printTransDetailsHeader advances mRow and resets mCol itself, so no adjustment
                // follows here, unlike in the reservation sections.
                printTransDetailsHeader(false);
                mStartRow = mRow;
                getNewTransactions(pStartDate, pEndDate, mWhere);
                CheckRow(mStartRow, mRow);
                mRow += 1;
                mCol = 1;
            }
            #endregion

            #region Cancelled Transactions
            if(pCancelledTrans)
            {
                if (mUseAlias)
                {
                    //
                    // if data is being added to existing excel file then we will use the seconds tab to add the data
                    //
                    mExcelView.addSheet("Reversed Transactions");
                    mRow = 1;
                    mStartRow = 1;
                }
                else
                {
                    mUseAlias = true;
                    mExcelView.setActiveSheetName("Reversed Transactions");
                }

                mWhere = "";
                if (pEmployeeID > 0)
                {
                    // Matches the user who changed the transaction, the same user shown in this
                    // sheet's User column.
                    mWhere = " AND SdTransactions.Change_UserID = " + pEmployeeID;
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Reversed Transactions");
                mRow += 1;

                // Passing true adds the Reason header in column 13.
                printTransDetailsHeader(true);
                mStartRow = mRow;
                getCancTransactions(pStartDate, pEndDate, mWhere);
                CheckRow(mStartRow, mRow);
                mRow += 1;
                mCol = 1;
            }
            #endregion

            // Converts the whole workbook, with every sheet written above, into the Report. The
            // end date passed is the widened value from the top of the method.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, mDescription, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the 12 reservation headers on the current row, starting at the current mCol, and
        /// sets each column's width, size 8 font and left alignment as it goes. mRow is left
        /// unchanged and mCol ends one past the last label, which printCancResTrackingHeader relies
        /// on. mCol must be 1 on entry for the labels to sit above the data, which always starts at
        /// column 1.
        /// </summary>
        private void printResTrackingHeader()
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 5);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mCol += 1;

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Product");
            mCol += 1;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mCol += 1;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            // Arrival and Departure get a day/month/year column format. The data writers also
            // write these values as text already in that form.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mCol += 1;

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            mCol += 1;

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Children");
            mCol += 1;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Rate");
            mCol += 1;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mCol += 1;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Payment Resp.");
            mCol += 1;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "User");
            mCol += 1;
        }

        private void getNewReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            mCol = 1;
            try
            {
                // Guest, BookedBy, PayResp and UserName come from correlated subqueries, one name
                // per reservation. Contact and account table names come from
                // GarletorCache.GetSharedTableName. Result positions read below: 0 id, 1 product,
                // 2 guest, 3 arrival, 4 departure, 5 adults, 6 to 8 the three child counts, 9
                // rate, 10 booked by, 11 payment responsible, 12 user.
                string mQuery = "SELECT SdReservations.ReservationID,SdReservations.ProductID,(SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + "
                            + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest ,SdReservations.DateArrival,SdReservations.DateDepart,"
                            + "SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.RateNameID,(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM "  + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS BookedBy ,"
                            + "(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +" (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Agent_AccountID) AS PayResp ," +
                            "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdReservations.UserID) AS UserName " +
                            "FROM SdReservations (NOLOCK) " +
                            " LEFT OUTER JOIN SdlProducts (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID " +
                            "WHERE  SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.VenueID= " + GarletorUtils.GarletorCache.ActiveVenue.VenueID + pWhereStr + pOrderByStr;

                // Both dates are bound as DateTime parameters whose names must match the
                // placeholders in the caller's where text.
                List<GarletorUtils.Structs.DBParam> mDBParameters = new List<GarletorUtils.Structs.DBParam>();
                GarletorUtils.Structs.DBParam mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@Date1";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pDate1;
                mDBParameters.Add(mParam);
                mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@Date2";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pDate2;
                mDBParameters.Add(mParam);
                foreach (System.Data.DataRow mTableRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mQuery, mDBParameters)).Rows)
                {
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetId(mTableRow[0]));
                    mCol += 1;
                    // Product name and description are both looked up from the same product id in
                    // result column 1.
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductName(SBase.Utils.SQLObjectGetId(mTableRow[1])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductDescription(SBase.Utils.SQLObjectGetId(mTableRow[1])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[2]).Trim());
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[3]).ToString("dd/MM/yyyy"));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[4]).ToString("dd/MM/yyyy"));
                    mCol += 1;
                    // Convert.ToInt16 throws InvalidCastException on a DBNull value; the catch
                    // below rewraps it.
                    mExcelView.setCellValue(mRow, mCol, Convert.ToInt16(mTableRow[5]));
                    mCol += 1;
                    // The Children cell is the sum of the three child columns; for example, 2, 1
                    // and 0 give 3.
                    mExcelView.setCellValue(mRow, mCol, (Convert.ToInt16(mTableRow[6]) + Convert.ToInt16(mTableRow[7]) + Convert.ToInt16(mTableRow[8])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, getRateName(SBase.Utils.SQLObjectGetId(mTableRow[9])));
                    mCol += 1;
                    // An empty booked-by name is shown as Guest. The empty test runs on the
                    // untrimmed value, while the written value is trimmed.
                    mExcelView.setCellValue(mRow, mCol, (SBase.Utils.SQLObjectGetString(mTableRow[10]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(mTableRow[10]).Trim()));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, (SBase.Utils.SQLObjectGetString(mTableRow[11]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(mTableRow[11]).Trim()));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[12]).Trim());
                    mCol += 1;
                    // Moves to the next row and back to column 1, ready for the next reservation.
                    mRow += 1;
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // Rewraps any failure as a plain Exception with the same message and the original
                // as InnerException. Callers therefore see type Exception whatever the cause.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// When a section wrote no data rows, writes "No information to display" in column 1. It
        /// then moves mRow past the message so the following blank row stays below it.
        /// </summary>
        private void CheckRow(int pStartRow, int pCurrentRow)
        {
            if(pStartRow == pCurrentRow)
            {
                mExcelView.setCellValue(pCurrentRow, 1, "No information to display");
                mRow++;
            }
        }

        /// <summary>
        /// Maps a rate name id to its name by scanning GarletorCache.RateNames and returning the
        /// first match. Ids of zero or below, and ids not found in the cache, give Unspecified.
        /// </summary>
        private string getRateName(int pRateNameID)
        {
            if (pRateNameID <= 0)
                return "Unspecified";
            foreach (SdhRateName mRateName in GarletorCache.RateNames)
            {
                if (mRateName.RateNameID == pRateNameID)
                {
                    return mRateName.Name;
                }
            }
            return "Unspecified";
        }

        /// <summary>
        /// Reuses the reservation header, then adds the reason label at the column
        /// printResTrackingHeader left in mCol, which is column 13.
        /// </summary>
        private void printCancResTrackingHeader()
        {
            printResTrackingHeader();

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Cancelation Reason");
            mCol += 1;
        }

        /// <summary>
        /// Same query and row layout as getNewReservations, except that UserName names the
        /// cancelling user (Cancel_UserID) and CancelReason is read as result column 13.
        /// </summary>
        private void getCancReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            mCol = 1;
            try
            {
                string mQuery = "SELECT SdReservations.ReservationID,SdReservations.ProductID,(SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname + ' ' + "
                            + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".Contactid=SdReservations.ContactID) AS Guest ,SdReservations.DateArrival,SdReservations.DateDepart,"
                            + "SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.RateNameID,(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") +".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +" (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") +".AccountID=SdReservations.Other_AccountID) AS BookedBy ,"
                            + "(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +" (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Agent_AccountID) AS PayResp ," +
                            "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS UserName,SdReservations.CancelReason " +
                            "FROM SdReservations (NOLOCK) " +
                            " LEFT OUTER JOIN SdlProducts (NOLOCK) ON SdReservations.ProductID = SdlProducts.ProductID " +
                            "WHERE  SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.VenueID= " + GarletorUtils.GarletorCache.ActiveVenue.VenueID + pWhereStr + pOrderByStr;

                List<GarletorUtils.Structs.DBParam> mDBParameters = new List<GarletorUtils.Structs.DBParam>();
                GarletorUtils.Structs.DBParam mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@Date1";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pDate1;
                mDBParameters.Add(mParam);
                mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@Date2";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pDate2;
                mDBParameters.Add(mParam);
                foreach (System.Data.DataRow mTableRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mQuery, mDBParameters)).Rows)
                {
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetId(mTableRow[0]));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductName(SBase.Utils.SQLObjectGetId(mTableRow[1])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductDescription(SBase.Utils.SQLObjectGetId(mTableRow[1])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[2]).Trim());
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[3]).ToString("dd/MM/yyyy"));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[4]).ToString("dd/MM/yyyy"));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, Convert.ToInt16(mTableRow[5]));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, (Convert.ToInt16(mTableRow[6]) + Convert.ToInt16(mTableRow[7]) + Convert.ToInt16(mTableRow[8])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, getRateName(SBase.Utils.SQLObjectGetId(mTableRow[9])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, (SBase.Utils.SQLObjectGetString(mTableRow[10]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(mTableRow[10]).Trim()));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, (SBase.Utils.SQLObjectGetString(mTableRow[11]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(mTableRow[11]).Trim()));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[12]).Trim());
                    mCol += 1;
                    // Cancellation reason goes under the header added by
                    // printCancResTrackingHeader.
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[13]).Trim());
                    mCol += 1;
                    mRow += 1;
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the transaction header row, then moves the cursor to column 1 of the next row,
        /// ready for the data writers. Columns: folio, effective date, capture time, arrival,
        /// departure, product name, comments, tax, amount, account, guest, user, and, when
        /// pIsReversed, reason in column 13.
        /// </summary>
        private void printTransDetailsHeader(bool pIsReversed)
        {
            // Sets size 8 font on columns 1 through 11 up front, since this header does not set
            // font size per column as the reservation header does.
            for (int c = 1; c <= 11; c++)
            {
                mExcelView.setColFontSize(c, 8);
            }

            mCol = 1;
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Effective");
            mCol += 1;

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol, "Capture");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            // The @ format marks the column as text in the spreadsheet.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Name");
            mCol += 1;

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Transaction Desc");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            // Tax and Amount use the currency format supplied by the spreadsheet wrapper.
            mExcelView.setColFormat(mCol,mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Tax");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Account");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mCol += 1;

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "User");
            mCol += 1;

            if(pIsReversed)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setCellValue(mRow, mCol, "Reason");
                mCol += 1;
            }

            mRow += 1;
            mCol = 1;
        }

        /// <summary>
        /// Lists transactions for the active venue that were created in the range and have no
        /// Cancel_TransactionID, in the column order of printTransDetailsHeader(false). No ORDER BY
        /// is given, so row order is whatever the database returns. pWhereStr is appended last and
        /// must start with AND.
        /// </summary>
        private void getNewTransactions(DateTime pStartDate,DateTime pEndDate,string pWhereStr)
        {
            try
            {
                // Result positions read below: 0 reservation id, 1 effective date, 2 created date,
                // 3 product, 4 comments, 5 account, 6 cash-sale flag, 7 Tax1, 8 amount, 9 user
                // name.
                string mQuery = "SELECT  SdTransactions.ReservationID, " +
                              "SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ProductID, SdTransactions.Comments, SdTransactions.AccountID, SdTransactions.IsCashSale, (SdTransactions.Tax1), " +
                              " SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdTransactions.UserID) AS UserName " +
                              "FROM SdTransactions " +
                              "LEFT OUTER JOIN SdlProducts (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID " +
                              "WHERE     SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID+ pWhereStr;

                List<GarletorUtils.Structs.DBParam> mDBParameters = new List<GarletorUtils.Structs.DBParam>();
                GarletorUtils.Structs.DBParam mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@StartDate";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pStartDate;
                mDBParameters.Add(mParam);
                mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@EndDate";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pEndDate;
                mDBParameters.Add(mParam);
                foreach (System.Data.DataRow mTableRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mQuery, mDBParameters)).Rows)
                {
                    // A transaction without a reservation (id zero or below) leaves the folio cell
                    // empty but still advances mCol, which keeps later cells under their headers.
                    if (SBase.Utils.SQLObjectGetId(mTableRow[0]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetId(mTableRow[0]));
                        mCol += 1;
                    }
                    else
                    {
                        mCol += 1;
                    }
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[1]).ToString("dd/MM/yyyy"));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[2]).ToString("dd/MM/yyyy HH:mm:ss"));
                    mCol += 1;
                    // Without a reservation, the arrival and departure cells are skipped as two
                    // column moves.
                    if (SBase.Utils.SQLObjectGetId(mTableRow[0]) <= 0)
                    {
                        mCol += 1;
                        mCol += 1;
                    }
                    else
                    {
                        // Builds the row's reservation to read its stay dates. The same object
                        // supplies the guest contact further along this row.
                        mReservation = new SdhReservation(SBase.Utils.SQLObjectGetId(mTableRow[0]));
                        mExcelView.setCellValue(mRow, mCol, mReservation.DateArrival.Date.ToString("dd/MM/yyyy"));
                        mCol += 1;
                        mExcelView.setCellValue(mRow, mCol, mReservation.DateDeparture.Date.ToString("dd/MM/yyyy"));
                        mCol += 1;
                    }
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductName(SBase.Utils.SQLObjectGetId(mTableRow[3])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[4]).Trim());
                    mCol += 1;
                    // Tax comes from result column 7 and amount from column 8, written in that
                    // order to match the header.
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDecimal(mTableRow[7]));
                    mCol += 1;
                    mTotalProducts += SBase.Utils.SQLObjectGetDecimal(mTableRow[8]);
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDecimal(mTableRow[8]));
                    mCol += 1;
                    // The account name is written only when the account id is above zero;
                    // otherwise the cell stays blank.
                    if (SBase.Utils.SQLObjectGetId(mTableRow[5]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, SdlAccount.GetName(SBase.Utils.SQLObjectGetId(mTableRow[5])));
                        mCol += 1;
                    }
                    else
                    {
                        mCol += 1;
                    }
                    // Guest column: cash sales show Casual Sales whatever their reservation;
                    // otherwise the reservation contact's title and surname is used, and without a
                    // reservation the cell stays blank. Convert.ToBoolean throws on a DBNull flag.
                    if (Convert.ToBoolean(mTableRow[6]))
                    {
                        mExcelView.setCellValue(mRow, mCol, "Casual Sales");
                        mCol += 1;
                    }
                    else if (SBase.Utils.SQLObjectGetId(mTableRow[0]) > 0)
                    {
                        // Uses the contact of the reservation loaded for this row.
                        mExcelView.setCellValue(mRow, mCol, SdlContact.GetTitleSurname(mReservation.ContactID));
                        mCol += 1;
                    }
                    else
                    {
                        mCol += 1;
                    }

                    // The creating user's name, result column 9, lands in column 12 under User.
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[9]).Trim());
                    mCol += 1;
                    mRow += 1;
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // Same rewrap as the other data writers: callers receive a plain Exception holding
                // the original.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Lists reversed transactions: rows with a Cancel_TransactionID whose DateChanged lies in
        /// the range, in the column order of printTransDetailsHeader(true). Row writing matches
        /// getNewTransactions, plus ChangeReason in column 13.
        /// </summary>
        private void getCancTransactions(DateTime pStartDate, DateTime pEndDate, string pWhereStr)
        {
            try
            {
                // Here the user name comes from Change_UserID, and ChangeReason is added as result
                // column 10.
                string mQuery = "SELECT  SdTransactions.ReservationID, " +
                              "SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ProductID, SdTransactions.Comments, SdTransactions.AccountID, SdTransactions.IsCashSale, (SdTransactions.Tax1), " +
                              " SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdTransactions.Change_UserID) AS UserName, SdTransactions.ChangeReason " +
                              "FROM SdTransactions (NOLOCK) " +
                              "LEFT OUTER JOIN SdlProducts (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID " +
                              "WHERE     SdTransactions.DateChanged >= @StartDate AND SdTransactions.DateChanged <= @EndDate AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID + pWhereStr;

                List<GarletorUtils.Structs.DBParam> mDBParameters = new List<GarletorUtils.Structs.DBParam>();
                GarletorUtils.Structs.DBParam mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@StartDate";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pStartDate;
                mDBParameters.Add(mParam);
                mParam = new GarletorUtils.Structs.DBParam();
                mParam.Name = "@EndDate";
                mParam.DBType = DbType.DateTime;
                mParam.Value = pEndDate;
                mDBParameters.Add(mParam);
                foreach (System.Data.DataRow mTableRow in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(mQuery, mDBParameters)).Rows)
                {
                    if (SBase.Utils.SQLObjectGetId(mTableRow[0]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetId(mTableRow[0]));
                        mCol += 1;
                    }
                    else
                    {
                        mCol += 1;
                    }
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[1]).ToString("dd/MM/yyyy"));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDateTime(mTableRow[2]).ToString("dd/MM/yyyy HH:mm:ss"));
                    mCol += 1;
                    if (SBase.Utils.SQLObjectGetId(mTableRow[0]) <= 0)
                    {
                        mCol += 1;
                        mCol += 1;
                    }
                    else
                    {
                        // Same per-row reservation as in getNewTransactions; the Guest column
                        // below reuses it.
                        mReservation = new SdhReservation(SBase.Utils.SQLObjectGetId(mTableRow[0]));
                        mExcelView.setCellValue(mRow, mCol, mReservation.DateArrival.Date.ToString("dd/MM/yyyy"));
                        mCol += 1;
                        mExcelView.setCellValue(mRow, mCol, mReservation.DateDeparture.Date.ToString("dd/MM/yyyy"));
                        mCol += 1;
                    }
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductName(SBase.Utils.SQLObjectGetId(mTableRow[3])));
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[4]).Trim());
                    mCol += 1;
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDecimal(mTableRow[7]));
                    mCol += 1;
                    mTotalProducts += SBase.Utils.SQLObjectGetDecimal(mTableRow[8]);
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetDecimal(mTableRow[8]));
                    mCol += 1;
                    if (SBase.Utils.SQLObjectGetId(mTableRow[5]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, SdlAccount.GetName(SBase.Utils.SQLObjectGetId(mTableRow[5])));
                        mCol += 1;
                    }
                    else
                    {
                        mCol += 1;
                    }
                    if (Convert.ToBoolean(mTableRow[6]))
                    {
                        mExcelView.setCellValue(mRow, mCol, "Casual Sales");
                        mCol += 1;
                    }
                    else if (SBase.Utils.SQLObjectGetId(mTableRow[0]) > 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, SdlContact.GetTitleSurname(mReservation.ContactID));
                        mCol += 1;
                    }
                    else
                    {
                        mCol += 1;
                    }

                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[9]).Trim());
                    mCol += 1;

                    // ChangeReason goes in column 13, under the Reason header.
                    mExcelView.setCellValue(mRow, mCol, SBase.Utils.SQLObjectGetString(mTableRow[10]).Trim());
                    mCol += 1;
                    mRow += 1;
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
