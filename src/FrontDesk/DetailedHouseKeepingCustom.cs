/*
 * Builds a one-day housekeeping spreadsheet for the active venue and turns it into a Report. The
 * public method writes one header row first. Then, for each ticked section (stay overs, arrivals,
 * departures), it hands a section-specific SQL filter to the row writer, which queries
 * reservations and appends one row per reservation tagged with the section name. A list of
 * unreserved accommodation products can follow. All three methods share the sheet and a row/column
 * cursor held in fields, so the header must come first and each writer must leave the cursor at
 * column 1 of the next free row; sections stack directly below one another with no totals rows.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using GarletorUtils;
using GarletorUtils.Structs;
using System.Data;
using TorteBex.ReportConverter;
using DatabaseHandlers;
using SBase;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Each report call replaces the sheet and resets the cursor and dates, so nothing from an
    /// earlier call on the same instance carries into the next report.
    /// </summary>
    public class DetailedHouseKeepingCustom
    {
        /// <summary>
        /// Sheet being filled. It is created anew at the start of each report call and handed to
        /// the converter at the end.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Column and row cursor, 1-based, shared by the header writer, the row writer and the
        /// available-products block; each writer leaves mRow on the next empty row.
        /// </summary>
        int mCol;
        int mRow;
        /// <summary>
        /// Both dates are set to the chosen start date, so every section query covers that single
        /// day.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;

        /// <summary>
        /// The flags pick which sections appear, always in the order stay overs, arrivals,
        /// departures, then available products. pCheckResStatus narrows each reservation section by
        /// status.
        /// </summary>
        public Report DetailedHouseKeepingCustomReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            const string reportTitle = "Housekeeping Report";
            // Passed unchanged to the converter as explanatory text, together with the title and
            // the dates.
            List<string> info = new List<string>() { "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date.",
                                                     "The Report is based on reservation statuses.",
                                                     "If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.",
                                                     "Remarks on the reservations are included on this report."};

            mExcelView = new ClosedXML(reportTitle);

            // Passed as showRemarks, so the row writer fills the Remarks column and later cells
            // stay under their headings.
            bool printedProdHeader = true;
            string whereStr = "";
            string orderBy = "";
            // The row writer zeroes these and fills them with each section's sums.
            int fTotalAdults = 0;
            int fTotalChildren = 0;
            string actName = "";

            mRow = 1;
            mCol = 1;
            // Start and end are the same day, and both query parameters are cut to midnight. A
            // test such as ">=@Date1 AND <=@Date2" therefore matches only values equal to that
            // day's midnight.
            mEndDate = pStartDate;
            mStartDate = pStartDate;
            // Writing the header at row 1 before any section keeps all data rows under it; it
            // leaves the cursor at row 2, column 1.
            printHouseCustomKeepingHeader();

            if (pRoomingList)
            {
                // Stay overs depart after the chosen day and arrive before it. With the status
                // check, an arrival on the day itself also counts ("<=" instead of "<"), provided
                // the next clause finds it checked in. Example: arrived the day before, leaving
                // the day after, is a stay over in both modes; arriving on the day and already
                // checked in is a stay over only when pCheckResStatus is set.
                whereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2 AND SdReservations.ReservationStatusID<>" + ((int)enumReservationStatus.CheckedOut);

                if (pCheckResStatus)
                {
                    // With the status check, only checked-in reservations remain in this section.
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + ((int)enumReservationStatus.CheckedIn);
                }

                orderBy = " Order By GarletorProducts.DispSequence";
                actName = "Stay Overs";
                // The section name fills the Activity column of every row this call writes. mRow
                // moves down one per reservation, so the next section starts directly below.
                getHKeepingReservationsCustom(mStartDate, mEndDate, true, whereStr, orderBy, printedProdHeader, ref fTotalAdults, ref fTotalChildren, actName);

                mCol = 1;
            }

            if (pArrivals)
            {
                // Both bounds are the same midnight, so this matches arrivals dated exactly on the
                // chosen day.
                whereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)enumReservationStatus.CheckedOut);

                if (pCheckResStatus)
                {
                    // With the status check, keeps only status IDs numerically below CheckedIn;
                    // this relies on the numeric order of the enum values.
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID<" + ((int)enumReservationStatus.CheckedIn);
                }

                orderBy = " Order By GarletorProducts.DispSequence";
                actName = "Arrivals";
                getHKeepingReservationsCustom(mStartDate, mEndDate, true, whereStr, orderBy, printedProdHeader, ref fTotalAdults, ref fTotalChildren, actName);

                mCol = 1;
            }

            if (pDepartures)
            {
                // Departures dated exactly on the chosen day.
                whereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)enumReservationStatus.CheckedOut);

                if (pCheckResStatus)
                {
                    // With the status check, keeps status IDs up to and including CheckedIn, so
                    // guests still checked in on their departure day stay listed.
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID<=" + ((int)enumReservationStatus.CheckedIn);
                }

                orderBy = " Order By GarletorProducts.DispSequence";
                actName = "Departures";
                getHKeepingReservationsCustom(mStartDate, mEndDate, true, whereStr, orderBy, printedProdHeader, ref fTotalAdults, ref fTotalChildren, actName);

                mCol = 1;
            }

            if (pAvailableProducts)
            {
                // The title goes in column 1 of the next free row, while the product entries below
                // it are written in column 2, under the Room heading.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Available Products");
                mRow++;

                // Asks for per-product reservation data from the chosen day to the following day.
                List<AvailableProductType> availableProducts = GarletorCache.ActiveVenue.GetReservationsOnAllProducts(pStartDate, mEndDate.AddDays(1), "", "", -1, "");
                if ((availableProducts != null) && (availableProducts != null))
                {
                    for (int i = 0; i < availableProducts.Count; i++)
                    {
                        // An entry counts as available when it lists at least one product ID and
                        // its Count is zero; only its first product ID is looked up.
                        if ((!GarletorCache.ListIsNullOrEmpty<int>(availableProducts[i].ProductID)) && (availableProducts[i].Count == 0))
                        {
                            SdhProduct product = SdhProducts.GetProduct(availableProducts[i].ProductID[0]);
                            // Non-accommodation product types and inactive products are left out.
                            if ((!GarletorCache.IsTypeNonAccommodation(product.ProductTypeID)) && product.IsActive)
                            {
                                mCol = 2;
                                mExcelView.setCellValue(mRow, mCol, product.Description);
                                mRow++;
                            }
                        }
                    }
                }
            }

            // Both date arguments are the single chosen day.
            return Converter.ConvertFromExcel(mExcelView, reportTitle, info, pStartDate, pStartDate);
        }

        /// <summary>
        /// Writes ten bold headings in row mRow from column mCol, each at font size 8 and left
        /// aligned, with its own width; Arrival and Departure also get a dd/MM/yyyy column format.
        /// mCol must be 1 so the headings match the order the row writer uses: Guest, Room,
        /// Description, Arrival, Departure, Remarks, Adults, Children, Status, Activity. It
        /// finishes on the next row at column 1.
        /// </summary>
        private void printHouseCustomKeepingHeader()
        {
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mCol++;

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

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFontSize(mCol, 8);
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

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Remarks");
            mCol++;

            mExcelView.setRowWrapText(mRow);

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
            mExcelView.setCellValue(mRow, mCol, "Status");
            mCol++;

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol, "Activity");
            mCol++;

            mRow++;
            mCol = 1;
        }
            
        /// <summary>
        /// Runs one section query and appends one row per reservation starting at mRow. The ref
        /// totals are reset to zero and then grow by each row's adults and children, so after the
        /// call they hold only this section's sums. pWhereStr and pOrderByStr are appended as-is
        /// after the fixed filters, so they must start with " AND" and " Order By".
        /// </summary>
        private void getHKeepingReservationsCustom(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr, bool showRemarks, ref int totalAdults, ref int totalChildren,string activity) 
        {
            totalAdults = 0;
            totalChildren = 0;

            mCol = 1;

            try
            {
                // The fixed filters are: active flag as asked, not a no-show, current venue, not
                // checked out, has a product, and not a conference. The column order here fixes
                // the dr indexes used below: 0 product, 1 arrival, 2 departure, 3 reservation, 4
                // adults, 5 to 7 children, 8 status, 9 remarks. The products join supplies
                // DispSequence for the caller's ordering.
                string sqlStr = "SELECT SdReservations.ProductID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,SdReservations.ReservationStatusID,SdReservations.Remarks FROM SdReservations (NOLOCK) "
                                + " LEFT OUTER JOIN GarletorProducts (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID "
                                + " WHERE "
                                + " SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(pIsActive)
                                + " AND SdReservations.NoShow= " + DatabaseHandler.SQLBoolean(false)
                                + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID
                                + " AND SdReservations.ReservationStatusID<>" + ((int)enumReservationStatus.CheckedOut)
                                + " AND SdReservations.ProductID IS NOT NULL " 
                                + " AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false)
                                + pWhereStr
                                + pOrderByStr;

                List<DBParam> parList = new List<DBParam>();

                DBParam paramDate = new DBParam();
                paramDate.Name = "@Date1";
                paramDate.DBType = DbType.DateTime;
                // Dropping the time of day makes the caller's date comparisons work against
                // midnight.
                paramDate.Value = pDate1.Date;
                parList.Add(paramDate);

                paramDate = new DBParam();
                paramDate.Name = "@Date2";
                paramDate.DBType = DbType.DateTime;
                paramDate.Value = pDate2.Date;
                parList.Add(paramDate);

                DataSet sqlDS = HelperClass.GetDataSet2(sqlStr, parList);
                DataTable customDT = HelperClass.GetDataSetTable(sqlDS);

                foreach (DataRow dr in customDT.Rows)
                {
                    // Only the first contact's name is written; the break stops the loop after
                    // one. With no contacts the Guest cell stays empty, but the column still
                    // advances.
                    foreach (GuestInfo guestInfo in SdhReservation.GetContactsArray(Utils.SQLObjectGetId(dr[3])))
                    {
                        mExcelView.setCellValue(mRow, mCol, guestInfo.Name);
                        break;
                    }

                    mCol++;

                    // The Room column gets the product name and the Description column the product
                    // description, both looked up by product ID.
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductName(Utils.SQLObjectGetId(dr[0])));
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductDescription(Utils.SQLObjectGetId(dr[0])));
                    mCol++;

                    // Dates are written as dd/MM/yyyy text.
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy"));
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"));
                    mCol++;

                    // When false, every later cell lands one column left of its heading; this
                    // report always passes true.
                    if (showRemarks)
                    {
                        mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(dr[9]).Trim());
                        mCol++;
                    }

                    // Children is the sum of the three child counts, e.g. 1, 0 and 2 give 3.
                    // Convert.ToInt16 cannot convert DBNull, so these columns must hold numbers.
                    int fAdults = Convert.ToInt16(dr[4]);
                    int fChildren = Convert.ToInt16(dr[5]) + Convert.ToInt16(dr[6]) + Convert.ToInt16(dr[7]);

                    totalAdults = totalAdults + fAdults;
                    totalChildren = totalChildren + fChildren;

                    mExcelView.setCellValue(mRow, mCol, fAdults);
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, fChildren);
                    mCol++;

                    // The status description comes from the cache, looked up by status ID.
                    mExcelView.setCellValue(mRow, mCol, GarletorCache.GetReservationStatus(Utils.SQLObjectGetId(dr[8])).Description);
                    mCol++;

                    mExcelView.setCellValue(mRow, mCol, activity.ToString());
                    mCol++;

                    // Moves to column 1 of the next row, ready for the next reservation or the
                    // caller's next block.
                    mRow++;
                    mCol = 1;
                }
            }
            catch (Exception fEx)
            {
                // Rethrows as a plain Exception that keeps the original message and carries the
                // original exception as InnerException.
                throw (new Exception(fEx.Message, fEx));
            }
        }
    }
}
