/*
 * Builds a one-day housekeeping sheet for the active venue from up to four sections, chosen by
 * flags and written in a fixed order: stay overs, arrivals, departures and available products.
 * Each of the first three writes a bold title and calls printHouseKeepingHeader for column titles.
 * It then calls getHKeepingReservations with its own SQL filter to write the reservation rows, and
 * finally writes that section's adult and child totals. All methods write through the shared
 * mRow/mCol cursor, so the header must be printed before the rows, and each call leaves the cursor
 * where the next one continues.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SBase;
using TorteBex.ReportConverter;
using GarletorUtils;
using GarletorUtils.Structs;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;


namespace TorteBex.FrontDesk 
{


    /// <summary>
    /// Keeps the sheet and its row/column cursor in fields that all three methods share.
    /// </summary>
    public class DetailedHouseKeeping
    {

        // Member variables

        private ClosedXML mExcelView;

        private int mCol = 0;
        private int mRow = 0;
        private DateTime mStartDate;
        private DateTime mEndDate;

        #region HouseKeeping Report

        /// <summary>
        /// Each flag adds one section; with none set, the sheet comes back empty. pCheckResStatus
        /// narrows the stay over, arrival and departure filters by reservation status.
        /// </summary>
        public Report DetailedHouseKeepingReport(DateTime pStartDate, bool pArrivals, bool pRoomingList,
            bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            string reportTitle;
            List<string> reportDescription = new List<string>();

            reportTitle = "Housekeeping Report";

            reportDescription.Add(
                "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date.");
            reportDescription.Add("The report is based on reservation statuses.");
            reportDescription.Add(
                "If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");

            mExcelView = new ClosedXML(@"Housekeeping Report");

            // This local is always false, so every header and row call here leaves out the Remarks
            // column.
            bool showRemarks = false;
            List<AvailableProductType> availableProds;

            string whereStr = "";
            string orderByStr = "";
            int totalAdults = 0;
            int totalChildren = 0;
            // The cursor starts at row 1, column 1 for the first section title.
            mRow = 1;
            mCol = 1;
            mStartDate = pStartDate;
            mEndDate = pStartDate;
            if (pRoomingList)
            {
                // Stay overs depart after the day and arrived before it. With pCheckResStatus,
                // arriving on the day also counts, but only InHouse reservations remain. For 4
                // March, a 3 to 6 March stay qualifies, while a 4 to 6 March stay qualifies only
                // when checked and InHouse.
                whereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" +
                           (pCheckResStatus ? "<=" : "<") +
                           "@Date2 AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled;

                if (pCheckResStatus)
                    whereStr += " AND SdReservations.ReservationStatusID=" + (int)ReservationStatusTypes.InHouse;

                orderByStr = " Order By GarletorProducts.DispSequence";

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Stay Overs");
                mRow++;
                printHouseKeepingHeader(showRemarks, true);
                getHKeepingReservations(mStartDate, mEndDate, true, whereStr, orderByStr, showRemarks, ref totalAdults,
                    ref totalChildren);

                // getHKeepingReservations leaves mRow on the row after its last block, so the
                // totals go there, under Adults (column 10) and Children (column 11). mRow is not
                // advanced, so the next section's title shares this row in column 1.
                mExcelView.setCellValue(mRow, 10, totalAdults);
                mExcelView.setCellValue(mRow, 11, totalChildren);
                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }
            if (pArrivals)
            {
                // Arrivals on the day; with the check on, only statuses numbered below InHouse are
                // kept.
                whereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" +
                    (int)ReservationStatusTypes.Cancelled;
                if (pCheckResStatus)
                    whereStr += " AND SdReservations.ReservationStatusID<" + (int)ReservationStatusTypes.InHouse;

                orderByStr = " Order By GarletorProducts.DispSequence";

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Arrivals");
                mRow++;

                printHouseKeepingHeader(showRemarks, true);
                getHKeepingReservations(mStartDate, mEndDate, true, whereStr, orderByStr, showRemarks, ref totalAdults,
                    ref totalChildren);
                mExcelView.setCellValue(mRow, 10, totalAdults);
                mExcelView.setCellValue(mRow, 11, totalChildren);
                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }

            if (pDepartures)
            {
                // Departures on the day; with the check on, statuses up to and including InHouse
                // are kept.
                whereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" +
                    (int)ReservationStatusTypes.Cancelled;
                if (pCheckResStatus)
                    whereStr += " AND SdReservations.ReservationStatusID<=" + (int)ReservationStatusTypes.InHouse;

                orderByStr = " Order By GarletorProducts.DispSequence";

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Departures");
                mRow++;

                printHouseKeepingHeader(showRemarks, true);
                getHKeepingReservations(mStartDate, mEndDate, true, whereStr, orderByStr, showRemarks, ref totalAdults,
                    ref totalChildren);
                mExcelView.setCellValue(mRow, 10, totalAdults);
                mExcelView.setCellValue(mRow, 11, totalChildren);
                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }
            if (pAvailableProducts)
            {
                // This section has no column header: each available product gets only its name in
                // column 1 and its description in column 2.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Available Products");
                mRow++;

                // The product checked and printed is the one of each entry's own ProductID.
                availableProds = GarletorCache.ActiveVenue.GetReservationsOnAllProducts(pStartDate, mEndDate.AddDays(1), "", "", -1, "");

                if (availableProds != null)
                {
                    for (int i = 0; i < availableProds.Count; i++)
                    {
                        // An entry is kept only when it has a product and zero reservations;
                        // non-accommodation and inactive products are then skipped.
                        if ((GarletorCache.ListIsNullOrEmpty(availableProds[i].ProductID) == false) && (availableProds[i].Count == 0))
                        {
                            SdhProduct product = SdhProducts.GetProduct(availableProds[i].ProductID[0]);
                            if ((GarletorCache.IsTypeNonAccommodation(product.ProductTypeID) == false) &&
                                product.IsActive)
                            {
                                mCol = 1;
                                mExcelView.setCellValue(mRow, mCol++, product.Name);
                                mExcelView.setCellValue(mRow, mCol, product.Description);
                                mRow++;
                            }
                        }
                    }
                }

            }

            // Both report dates are the start date, since the sheet covers a single day.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, reportTitle, reportDescription, pStartDate, pStartDate);
        }

        /// <summary>
        /// Writes column titles on the current row, starting at mCol, and sets the width, an
        /// 8-point font and left alignment for each column. The full layout is: 1 Room, 2
        /// Description, 3 Arrival, 4 Departure, 5 Guest, 6 Mobile, 7 Home Phone, 8 and 9 the
        /// venue's two contact texts, 10 Adults, 11 Children, 12 Product Status, 13 Resp. Person,
        /// and 14 Remarks when shown. With pShowColumns false, only Room and Description are
        /// written.
        /// </summary>
        private void printHouseKeepingHeader(bool showRemarks, bool pShowColumns)
        {
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Room");
            mCol++;
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Description");
            mCol++;
            if (pShowColumns)
            {
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                // The arrival and departure columns get a date format.
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Arrival");
                mCol++;
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Departure");
                mCol++;
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Guest");
                mCol++;
                // The Mobile and Home Phone columns are set to text format.
                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Mobile");
                mCol++;
                mExcelView.setColFormatText(mCol);
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Home Phone");
                mCol++;
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                // The titles of columns 8 and 9 are the venue's own ContactText1 and ContactText2;
                // the contact rows fill these columns from each guest's fields of the same names.
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ContactText1);
                mCol++;
                mExcelView.setColWidth(mCol, 25);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ContactText2);
                mCol++;
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Adults");
                mCol++;
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Children");
                mCol++;
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Product Status");
                mCol++;
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol, "Resp. Person");
                mCol++;
                if (showRemarks)
                {
                    mExcelView.setColWidth(mCol, 20);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol, "Remarks");
                    mCol++;
                    // Wrapping is switched on for the header row only when Remarks is shown.
                    mExcelView.setRowWrapText(mRow);
                }
            }
            // Ends on the next row at column 1, which is where getHKeepingReservations starts
            // writing.
            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Runs the base reservation query plus the caller's filter and order, and writes one block
        /// of rows per reservation starting at mRow. Both totals are reset first, so each section's
        /// totals cover only its own rows.
        /// </summary>
        private void getHKeepingReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr,
            string pOrderByStr, bool showRemarks, ref int totalAdults, ref int totalChildren)
        {
            totalAdults = 0;
            totalChildren = 0;
            mCol = 1;

            try
            {
                // The base filter keeps rows that match pIsActive, are not no-shows, belong to
                // this venue, are not cancelled, have a product and are not conferences. Result
                // columns by index are: 0 ProductID, 1 arrival, 2 departure, 3 ReservationID, 4
                // adults, 5 to 7 the three child counts, 8 product status code, 9 responsible user
                // name, 10 remarks. pWhereStr is appended after the base conditions, so it must
                // begin with AND; pOrderByStr comes last.
                string sqlString = "SELECT SdReservations.ProductID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,(SELECT GarletorProductStatuses.Code FROM GarletorProductStatuses (NOLOCK) WHERE GarletorProducts.ProductStatusID = GarletorProductStatuses.ProductStatusID), " +
                                   "(SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName," +
                                   "SdReservations.Remarks " +
                                   "FROM SdReservations (NOLOCK)  LEFT OUTER JOIN " +
                                   "GarletorProducts (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID " +
                                   "WHERE " +
                                   " SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) +
                                   " AND SdReservations.NoShow= " +
                                   DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                                   " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID +
                                   " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled +
                                   " AND SdReservations.ProductID IS NOT NULL " +
                                   " AND SdReservations.IsConference = " +
                                   DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;

                List<DBParam> dbParams = new List<DBParam>();
                DBParam dbParam;

                dbParam = new DBParam();
                dbParam.Name = "@Date1";
                dbParam.DBType = DbType.DateTime;
                // Both dates are cut to midnight, so passing the same day for both makes a range
                // from @Date1 to @Date2 match only that day's midnight.
                dbParam.Value = pDate1.Date;
                dbParams.Add(dbParam);

                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pDate2.Date;
                dbParams.Add(dbParam);

                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlString, dbParams));

                foreach (DataRow dr in dt.Rows)
                {

                    // Room name and description are looked up by ProductID rather than read from
                    // the joined product row.
                    mExcelView.setCellValue(mRow, mCol++, SdhProducts.GetProductName(Utils.SQLObjectGetId(dr[0])));
                    mExcelView.setCellValue(mRow, mCol++, SdhProducts.GetProductDescription(Utils.SQLObjectGetId(dr[0])));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy"));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"));

                    // Example: a reservation on row 7 with three contacts fills rows 7 to 9, so
                    // the next reservation starts on row 10; with no contacts, it starts on row 8.
                    int startRow = mRow;

                    // Each contact gets its own row, from the reservation's row downward, in
                    // columns 5 to 9; startRow ends one past the last contact.
                    foreach (GuestInfo guest in SdhReservation.GetContactsArray(Utils.SQLObjectGetId(dr[3])))
                    {
                        mExcelView.setCellValue(startRow, mCol, guest.Name);
                        mExcelView.setCellValue(startRow, mCol + 1, guest.Cell);
                        mExcelView.setCellValue(startRow, mCol + 2, guest.Tel);
                        mExcelView.setCellValue(startRow, mCol + 3, guest.ContactText1);
                        mExcelView.setCellValue(startRow++, mCol + 4, guest.ContactText2);
                    }

                    // Moves mCol from 5 to 10, past the five contact columns, whether or not any
                    // contact was written.
                    mCol++;
                    mCol++;
                    mCol++;
                    mCol++;
                    mCol++;

                    // endRow is the row after the last contact; it equals mRow when a reservation
                    // has no contacts.
                    int endRow = startRow;

                    int adults = System.Convert.ToInt16(dr[4]);
                    // Children is the sum of the three child columns: 2 adults with child counts
                    // 1, 0 and 2 add 2 and 3 to the totals.
                    int children = System.Convert.ToInt16(dr[5]) + System.Convert.ToInt16(dr[6]) +
                                   System.Convert.ToInt16(dr[7]);
                    totalAdults = totalAdults + adults;
                    totalChildren = totalChildren + children;
                    // The counts, the product status and the responsible person go on the
                    // reservation's first row only.
                    mExcelView.setCellValue(mRow, mCol++, adults);
                    mExcelView.setCellValue(mRow, mCol++, children);
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[8]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[9]).Trim());

                    if (showRemarks)
                    {
                        mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[10]).Trim());
                    }

                    // Moves to the row after the last contact, or after the reservation's own row when
                    // it has none, so the next reservation starts below this whole block.
                    mRow = Math.Max(endRow, mRow + 1);
                    mCol = 1;
                }


            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception with the same message, with the original kept as
                // the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }
        #endregion
    }
}
