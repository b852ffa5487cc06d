/*
 * Builds the same one-day housekeeping report in a wider layout with guest contact details,
 * product status and responsible person, and turns it into a Report. Each ticked section (stay
 * overs, arrivals, departures) writes a bold title row, its own heading row and its reservations.
 * It then puts that section's adult and child sums in columns 10 and 11 of the row after its last
 * line. A reservation can span several rows, one per contact, while its other values sit on its
 * first row. An unreserved-products list can follow. The heading writer and row writer share the
 * sheet and a row/column cursor held in fields, and both start at column 1 so their columns agree.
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
    /// Each report call replaces the sheet and resets the cursor and dates, so no state from an
    /// earlier call carries over.
    /// </summary>
    public class DetailedHouseKeepingRemarks
    {
        /// <summary>
        /// Sheet being filled. It is created at the start of each report call and passed to the
        /// converter at the end.
        /// </summary>
        ClosedXML mExcelView;
        /// <summary>
        /// Column and row cursor, 1-based, shared by the heading writer, the row writer and the
        /// section blocks; the writers leave mRow on the next empty row.
        /// </summary>
        int mCol;
        int mRow;
        /// <summary>
        /// Both dates are set to the chosen start date, so each section query covers that single
        /// day.
        /// </summary>
        DateTime mStartDate;
        DateTime mEndDate;

        /// <summary>
        /// The flags pick which sections appear, in the fixed order stay overs, arrivals,
        /// departures, available products. Each reservation section writes a title, a heading row,
        /// data rows and a totals row. pCheckResStatus narrows each section by status.
        /// </summary>
        public Report DetailedHouseKeepingRemarksReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            const string reportTitle = "Housekeeping Report";
            List<string> info = new List<string>() { "This is a combined list of the arrivals, departures, stayovers and available products where the arrival date falls on or after the user specified starting date.",
                                                     "The Report is based on reservation statuses.",
                                                     "If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.",
                                                     "Remarks on the reservations are included on this report."};

            mExcelView = new ClosedXML(reportTitle);

            // Passed as showRemarks to both the heading writer and the row writer, so the Remarks
            // heading and the remark values appear together in column 14.
            bool printedProdHeader = true;
            string whereStr = "";
            string orderBy = "";
            // The row writer zeroes these at the start of each section, so each totals row shows
            // only its own section.
            int fTotalAdults = 0;
            int fTotalChildren = 0;

            mRow = 1;
            mCol = 1;
            mEndDate = pStartDate;
            mStartDate = pStartDate;

            if (pRoomingList)
            {
                // Stay overs depart after the chosen day and arrived before it. With the status
                // check, an arrival on the day itself also counts, as long as the next clause
                // finds it checked in. Example: arrived the day before and leaving the day after
                // qualifies in both modes.
                whereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2 AND SdReservations.ReservationStatusID<>" + ((int)enumReservationStatus.CheckedOut);

                if (pCheckResStatus)
                {
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + ((int)enumReservationStatus.CheckedIn);
                }

                orderBy = " Order By GarletorProducts.DispSequence";
                // The section title goes bold in column 1; the heading row follows on the next
                // row.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Stay Overs");
                mRow++;
                // True shows every heading. With false, only Room and Description would be headed
                // while the row writer still fills all columns.
                printHouseKeepingHeader(printedProdHeader, true);
                // Afterwards mRow is the row just below the section's last line, contact rows
                // included.
                getHKeepingReservations(mStartDate, mEndDate, true, whereStr, orderBy, printedProdHeader, ref fTotalAdults, ref fTotalChildren);

                // In the full heading layout, columns 10 and 11 are Adults and Children, so the
                // sums sit under them. Example: reservations with 2 and 1 adults put 3 in column
                // 10.
                mExcelView.setCellValue(mRow, 10, fTotalAdults);
                mExcelView.setCellValue(mRow, 11, fTotalChildren);

                // Only the totals row is made bold here.
                mExcelView.setRowFontBold(mRow);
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
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Arrivals");
                mRow++;
                printHouseKeepingHeader(printedProdHeader, true);
                getHKeepingReservations(mStartDate, mEndDate, true, whereStr, orderBy, printedProdHeader, ref fTotalAdults, ref fTotalChildren);

                mExcelView.setCellValue(mRow, 10, fTotalAdults);
                mExcelView.setCellValue(mRow, 11, fTotalChildren);

                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }

            if (pDepartures)
            {
                // Departures dated exactly on the chosen day.
                whereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + ((int)enumReservationStatus.CheckedOut);

                if (pCheckResStatus)
                {
                    // With the status check, keeps status IDs up to and including CheckedIn, so
                    // guests still in house on their departure day stay listed.
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID<=" + ((int)enumReservationStatus.CheckedIn);
                }

                orderBy = " Order By GarletorProducts.DispSequence";
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, "Departures");
                mRow++;
                printHouseKeepingHeader(printedProdHeader, true);
                getHKeepingReservations(mStartDate, mEndDate, true, whereStr, orderBy, printedProdHeader, ref fTotalAdults, ref fTotalChildren);

                mExcelView.setCellValue(mRow, 10, fTotalAdults);
                mExcelView.setCellValue(mRow, 11, fTotalChildren);

                mExcelView.setRowFontBold(mRow);
                mCol = 1;
            }

            if (pAvailableProducts)
            {
                // Title for the list of products with no reservation on the chosen day.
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
                        // its Count is zero; only the first ID is used.
                        if ((!GarletorCache.ListIsNullOrEmpty<int>(availableProducts[i].ProductID)) && (availableProducts[i].Count == 0))
                        {
                            SdhProduct product = SdhProducts.GetProduct(availableProducts[i].ProductID[0]);
                            // Non-accommodation product types and inactive products are skipped.
                            if ((!GarletorCache.IsTypeNonAccommodation(product.ProductTypeID)) && product.IsActive)
                            {
                                mCol = 1;
                                // The postfix increment puts the name in column 1 (Room) and the
                                // description in column 2 (Description).
                                mExcelView.setCellValue(mRow, mCol++, product.Name);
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
        /// Writes a bold heading row at mRow from mCol. Room and Description are always written.
        /// pShowColumns adds Arrival through Resp. Person (columns 3 to 13 when starting at 1), and
        /// showRemarks adds Remarks as column 14, but only inside that branch. It ends on the next
        /// row at column 1.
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

                // The Mobile and Home Phone columns get text format, unlike the other columns.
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
                // The headings for columns 8 and 9 come from the active venue's two contact
                // labels, matching the ContactText1 and ContactText2 values the row writer puts
                // under them.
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
                    mExcelView.setColWidth(mCol, 30);
                    mExcelView.setColFontSize(mCol, 8);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol, "Remarks");
                    mCol++;

                    // Wrap text is set on the heading row only when the Remarks column is shown.
                    mExcelView.setRowWrapText(mRow);
                }
            }

            mRow++;
            mCol = 1;
        }

        /// <summary>
        /// Works like a section query that also fetches product status and responsible person, and
        /// it may use several rows per reservation. It resets the ref totals to zero and adds each
        /// reservation's adults and children. pWhereStr and pOrderByStr are appended as-is, so they
        /// must start with " AND" and " Order By".
        /// </summary>
        private void getHKeepingReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr, bool showRemarks, ref int totalAdults, ref int totalChildren)
        {
            totalAdults = 0;
            totalChildren = 0;

            mCol = 1;

            try
            {
                // The dr indexes follow this column order: 0 product, 1 arrival, 2 departure, 3
                // reservation, 4 adults, 5 to 7 children, 8 status code, 9 user name, 10 remarks.
                // Both scalar subqueries read through the left-joined product row and yield NULL
                // when nothing matches. NOLOCK reads without shared locks, so uncommitted rows can
                // appear.
                string sqlStr = "SELECT SdReservations.ProductID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.ReservationID,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,(SELECT GarletorProductStatuses.Code FROM GarletorProductStatuses (NOLOCK) WHERE GarletorProducts.ProductStatusID = GarletorProductStatuses.ProductStatusID), (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName,SdReservations.Remarks FROM SdReservations (NOLOCK) "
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
                    // Columns 1 to 4 hold room name, description, and arrival and departure as
                    // dd/MM/yyyy text.
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductName(Utils.SQLObjectGetId(dr[0])));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, SdhProducts.GetProductDescription(Utils.SQLObjectGetId(dr[0])));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy"));
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetDateTime(dr[2]).ToString("dd/MM/yyyy"));
                    mCol++;

                    // Each contact is written on its own row, starting at the reservation's row.
                    int contactRow = mRow;

                    // mCol is 5 here, so each contact fills columns 5 to 9 (Guest, Mobile, Home
                    // Phone and the two venue contact fields). The postfix contactRow++ on the
                    // last cell moves the next contact down one row.
                    foreach (GuestInfo guestInfo in SdhReservation.GetContactsArray(Utils.SQLObjectGetId(dr[3])))
                    {
                        mExcelView.setCellValue(contactRow, mCol, guestInfo.Name);
                        mExcelView.setCellValue(contactRow, mCol + 1, guestInfo.Cell);
                        mExcelView.setCellValue(contactRow, mCol + 2, guestInfo.Tel);
                        mExcelView.setCellValue(contactRow, mCol + 3, guestInfo.ContactText1);
                        mExcelView.setCellValue(contactRow++, mCol + 4, guestInfo.ContactText2);
                    }
                    // These five steps move past the contact columns even when there are no
                    // contacts, so adults land in column 10 under their heading.
                    mCol++;
                    mCol++;
                    mCol++;
                    mCol++;
                    mCol++;

                    // The next reservation starts below the last contact row, and always at least
                    // one row down. For example, at row 5 with 3 contacts, contactRow reaches 8 and
                    // the next row is 8. With no contacts, the next row is 6.
                    int nextRow = Math.Max(contactRow, mRow + 1);

                    // Children is the sum of the three child counts, e.g. 2, 1 and 0 give 3.
                    // Convert.ToInt16 cannot convert DBNull, so these columns must hold numbers.
                    int fAdults = Convert.ToInt16(dr[4]);
                    int fChildren = Convert.ToInt16(dr[5]) + Convert.ToInt16(dr[6]) + Convert.ToInt16(dr[7]);

                    totalAdults = totalAdults + fAdults;
                    totalChildren = totalChildren + fChildren;

                    // Counts, status code, responsible person and remarks go only on the
                    // reservation's first row; contact rows below leave these columns empty.
                    mExcelView.setCellValue(mRow, mCol, fAdults);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, fChildren);
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(dr[8]).Trim());
                    mCol++;
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(dr[9]).Trim());
                    mCol++;

                    // Remarks land in column 14, matching the heading only when the caller passed
                    // the same flag to the heading writer.
                    if (showRemarks)
                    {
                        mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(dr[10]).Trim());
                        mCol++;
                    }

                    // Jumps past this reservation's contact rows to where the next reservation or
                    // the caller's totals go.
                    mRow = nextRow;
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
