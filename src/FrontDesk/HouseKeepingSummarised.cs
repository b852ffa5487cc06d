/*
 * Builds a one-day housekeeping spreadsheet that groups products by the user responsible for them,
 * then converts it to a Report. HouseKeepingSummarisedReport first gets the responsible users with
 * guests in house on the day and writes their names across row 1, starting in column 2. Each
 * chosen section (Stay Overs, Arrivals, Departures) calls printHouseKeepingSum. It lists the
 * matching products under each user's column, adds a last column for products marked -1, and
 * returns the deepest row used so the next section starts below it. Available Products lists
 * unreserved accommodation in columns 1 and 2. All methods share the mExcelView sheet and the mRow
 * and mCol cursors.
 */
using SBase;
using GarletorUtils;
using GarletorUtils.Structs;
using Enums = GarletorUtils.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace TorteBex.FrontDesk
{
    public class HouseKeepingSummarised
    {
        ClosedXML mExcelView;
        int mCol, mRow;

        /// <summary>
        /// One product row from the query: the responsible user id and the trimmed name and
        /// description.
        /// </summary>
        public struct ProductDetailsStruct
        {
            public int mRespUserID;
            public string mProdName;
            public string mProdDesc;

        }

        /// <summary>
        /// Returns the products that match pWhereStr, in the order given by pOrderByStr. The array
        /// is sized from the number of active accommodation and conferencing products in the cache and
        /// grows by one for each query row beyond that size, for example one product with several
        /// matching reservations. Unfilled slots keep default values with mRespUserID 0, which no
        /// user matches.
        /// </summary>
        private HouseKeepingSummarised.ProductDetailsStruct[] getHouseKeepingDetails(DateTime pDate1, DateTime pDate2, string pWhereStr, string pOrderByStr)
        {
            HouseKeepingSummarised.ProductDetailsStruct[] productDetails = null;
            HouseKeepingSummarised.ProductDetailsStruct detailsStruct;
            int productCount = 0;
            int detailsCount = 0;
            // Counts active products of active accommodation or conferencing types, only to size
            // the array. The query does not filter by type, so other products can still come back
            // and make the array grow.
            foreach (SdhProductType productType in GarletorCache.ProductTypes)
            {
                if (productType.IsActive && (productType.ProductTypeType == Enums.ProductTypeTypes.Accommodation || productType.ProductTypeType == Enums.ProductTypeTypes.Conferencing))
                {
                    foreach (SdhProduct product in GarletorCache.Products)
                    {
                        if (product.IsActive && product.ProductTypeID == productType.ProductTypeID)
                            ++productCount;
                    }
                }
            }
            productDetails = new HouseKeepingSummarised.ProductDetailsStruct[productCount];
            try
            {
                // Cancelled reservations are always excluded, as are no-shows. pWhereStr supplies
                // the date and status filter for each section.
                string sqlString = "SELECT GarletorProducts.Name,GarletorProducts.Description,GarletorProducts.Responsible_UserID " + " FROM GarletorProducts (NOLOCK) " + " LEFT OUTER JOIN SdReservations (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID" + " WHERE " + " GarletorProducts.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;
                List<DBParam> dbParamList = new List<DBParam>();
                DBParam dbParam;
                dbParam = new DBParam();
                dbParam.Name = "@Date1";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pDate1.Date;
                dbParamList.Add(dbParam);
                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pDate2.Date;
                dbParamList.Add(dbParam);
                // The reservation filters sit in WHERE, so the LEFT OUTER JOIN keeps only products
                // with a matching reservation, and a product comes back once for each such
                // reservation.
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlString, dbParamList)).Rows)
                {
                    detailsStruct.mProdName = Utils.SQLObjectGetString(row[0]).Trim();
                    detailsStruct.mProdDesc = Utils.SQLObjectGetString(row[1]).Trim();
                    detailsStruct.mRespUserID = Utils.SQLObjectGetId(row[2]);
                    if (detailsCount == productDetails.Length)
                        Array.Resize(ref productDetails, detailsCount + 1);
                    productDetails[detailsCount] = detailsStruct;
                    ++detailsCount;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return productDetails;
        }
        private int[] getDistinctRespUsers(string pWhereStr, DateTime pStartDate)
        {
            int userCount = 0;
            // Sized to the number of cached users. Slots that are not filled stay 0, and callers
            // skip them with their > 0 check.
            int[] respUsers = new int[GarletorCache.Users.Count];
            try
            {
                // It keeps users with a reservation, not cancelled and no no-show, where DateArrival
                // <= start and DateDepart >= start, that is, one in house at any time on that date;
                // only the date part of start is used, as in the sections' filters.
                string sqlString = "SELECT DISTINCT GarletorProducts.Responsible_UserID, (SELECT (SdUsers.Lastname + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName FROM GarletorProducts (NOLOCK) " + " LEFT OUTER JOIN SdReservations (NOLOCK) ON SdReservations.ProductId = GarletorProducts.ProductID" + " WHERE " + " GarletorProducts.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.DateArrival <= @Date1" + " AND SdReservations.DateDepart >= @Date2" + " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + pWhereStr + " ORDER BY UserName";
                List<DBParam> dbParamList = new List<DBParam>();
                DBParam dbParam;
                dbParam = new DBParam();
                dbParam.Name = "@Date1";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pStartDate.Date;
                dbParamList.Add(dbParam);
                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = pStartDate.Date;
                dbParamList.Add(dbParam);
                // DISTINCT over id and name with ORDER BY UserName sets the column order used in
                // every section: users sorted by last name joined to first name.
                DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlString, dbParamList));
                foreach (DataRow row in dataSetTable.Rows)
                {
                    respUsers[userCount] = Utils.SQLObjectGetId(row[0]);
                    ++userCount;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return respUsers;
        }
        /// <summary>
        /// Writes one section's product grid, starting at pStartRow and at the column set by the
        /// caller. Each positive id gets a column filled downward with that user's products in
        /// query order. The next column holds products whose responsible id is -1. Returns the
        /// deepest row written, or the current row if nothing was written. Example: pStartRow 3,
        /// user A with three products and user B with two fill rows 3 to 5 and 3 to 4, so it
        /// returns 5.
        /// </summary>
        private int printHouseKeepingSum(int pStartRow, int[] pRespUsers, string pWhereStr, string pOrderByStr, DateTime pStartDate)
        {
            int lastRow = this.mRow;
            // Both dates are the report day, and the section's pWhereStr compares @Date1 and
            // @Date2 against it.
            HouseKeepingSummarised.ProductDetailsStruct[] productDetails = this.getHouseKeepingDetails(pStartDate, pStartDate, pWhereStr, pOrderByStr);
            if (pRespUsers != null)
            {
                int userIndex = 0;
                while (userIndex < pRespUsers.Length)
                {
                    // Zero slots are unused parts of the array and get no column.
                    if (pRespUsers[userIndex] > 0)
                    {
                        foreach (HouseKeepingSummarised.ProductDetailsStruct detailsStruct in productDetails)
                        {
                            if (pRespUsers[userIndex] == detailsStruct.mRespUserID)
                            {
                                this.mExcelView.setCellValue(this.mRow, this.mCol, detailsStruct.mProdName + " - " + detailsStruct.mProdDesc);
                                // lastRow tracks the deepest row across all columns, while
                                // this.mRow is reset for each column.
                                if (lastRow < this.mRow)
                                    lastRow = this.mRow;
                                ++this.mRow;
                            }
                        }
                        // The column advances for every positive id, even one with no products, so
                        // product columns stay under the names in row 1. This holds only while
                        // every positive id is also in GarletorCache.Users, because the header
                        // loop writes a name only for a match.
                        ++this.mCol;
                        this.mRow = pStartRow;
                    }
                    ++userIndex;
                }
                foreach (HouseKeepingSummarised.ProductDetailsStruct detailsStruct in productDetails)
                {
                    // Products whose responsible id is -1 share one extra column after the user
                    // columns; row 1 has no name above it.
                    if (detailsStruct.mRespUserID == -1)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, detailsStruct.mProdName + " - " + detailsStruct.mProdDesc);
                        if (lastRow < this.mRow)
                            lastRow = this.mRow;
                        ++this.mRow;
                    }
                }
                ++this.mCol;
                this.mRow = pStartRow;
            }
            return lastRow;
        }
        /// <summary>
        /// Every section uses a single day, pStartDate. The user columns in row 1 and the product
        /// columns below must follow the same respUsers order.
        /// </summary>
        public Report HouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            string whereStr = "";
            string orderByStr = "";
            int lastRow = 0;
            int productID = 0;
            // Only products that have a responsible user are considered. The resulting array fixes
            // the column order for the header and for every section.
            int[] respUsers = this.getDistinctRespUsers(" AND GarletorProducts.Responsible_UserID IS NOT NULL ", pStartDate);
            List<int> reservationCounts = null;
            string reportTitle = "Sumarised Housekeeping";
            List<string> detailedDescription = new List<string>();
            detailedDescription.Add("Sumarised Housekeeping");
            detailedDescription.Add("This is a combined list of the arrivals, departures, stayovers and available products based on a user name.");
            detailedDescription.Add("The report is based on reservation statuses.");
            this.mExcelView = new ClosedXML("Sumarised Housekeeping");
            this.mRow = 1;
            // Column 1 holds the section labels and is 20 wide; user columns start at column 2.
            this.mCol = 2;
            this.mExcelView.setColWidth(1, 20);
            this.mExcelView.setRowFontBold(this.mRow);
            if (respUsers != null)
            {
                int userIndex = 0;
                while (userIndex < respUsers.Length)
                {
                    if (respUsers[userIndex] > 0)
                    {
                        // A name is written, at the next column, only when the id matches a cached
                        // user.
                        foreach (GarletorUser user in GarletorCache.Users)
                        {
                            if (respUsers[userIndex] == user.UserID)
                            {
                                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                                this.mExcelView.setColFontSize(this.mCol, 8);
                                this.mExcelView.setColWidth(this.mCol, 20);
                                this.mExcelView.setCellValue(this.mRow, this.mCol, GarletorCache.UserDisplayName(user.UserID));
                                ++this.mCol;
                            }
                        }
                    }
                    ++userIndex;
                }
            }
            if (pRoomingList)
            {
                this.mCol = 2;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Stay Overs");
                ++this.mRow;
                // A stay over departs after the day. Without the status check it must have arrived
                // before the day. With the check, arriving on the day also counts, but the status
                // must be InHouse. Example: a guest arriving on the day is listed only when
                // pCheckResStatus is set and the status is InHouse.
                whereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2";
                if (pCheckResStatus)
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + (int)ReservationStatusTypes.InHouse;
                orderByStr = " Order By GarletorProducts.DispSequence";
                lastRow = this.printHouseKeepingSum(this.mRow, respUsers, whereStr, orderByStr, pStartDate);
                // The next section starts one row below the deepest cell of this grid.
                this.mRow = lastRow;
                ++this.mRow;
            }
            if (pArrivals)
            {
                this.mCol = 2;
                // After an earlier section this leaves a blank row. As the first section, it just
                // moves off the header row, so the label lands in row 2.
                ++this.mRow;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setCellValue(this.mRow, 1, "Arrivals");
                ++this.mRow;
                whereStr = " AND SdReservations.DateArrival=@Date1";
                // With the status check, arrivals must have a status value below InHouse.
                if (pCheckResStatus)
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID<" + (int)ReservationStatusTypes.InHouse;
                orderByStr = " Order By GarletorProducts.DispSequence";
                lastRow = this.printHouseKeepingSum(this.mRow, respUsers, whereStr, orderByStr, pStartDate);
                this.mRow = lastRow;
                ++this.mRow;
            }
            if (pDepartures)
            {
                this.mCol = 2;
                ++this.mRow;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setCellValue(this.mRow, 1, "Departures");
                ++this.mRow;
                // Uses @Date2, which holds the same day as @Date1.
                whereStr = " AND SdReservations.DateDepart=@Date2";
                if (pCheckResStatus)
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + (int)ReservationStatusTypes.InHouse;
                orderByStr = " Order By GarletorProducts.DispSequence";
                lastRow = this.printHouseKeepingSum(this.mRow, respUsers, whereStr, orderByStr, pStartDate);
                this.mRow = lastRow;
                ++this.mRow;
                // One increment moves past the deepest row and the second leaves a blank row,
                // because Available Products adds no spacing of its own.
                ++this.mRow;
            }
            if (pAvailableProducts)
            {
                // This section writes from column 1: the name goes in column 1 and the description
                // in column 2, beside the labels rather than under the user layout.
                this.mCol = 1;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setCellValue(this.mRow, 1, "Available Products");
                ++this.mRow;
                // The count covers the one day from pStartDate to the next day. The list is read
                // by index alongside GarletorCache.Products, so both must be in the same order.
                // The index guard stops at the shorter of the two lists.
                reservationCounts = GarletorCache.ActiveVenue.CountReservationsOnAllProducts(pStartDate, pStartDate.AddDays(1.0), "", "", -1);
                if (reservationCounts != null)
                {
                    for (int productIndex = 0; productIndex < reservationCounts.Count; ++productIndex)
                    {
                        if (productIndex < GarletorCache.Products.Count)
                        {
                            productID = GarletorCache.Products[productIndex].ProductID;
                            // Only active accommodation products with no reservation on the day
                            // are listed as available.
                            if (reservationCounts[productIndex] == 0 && GarletorCache.IsAccommodation(productID) && GarletorCache.Products[productIndex].IsActive)
                            {
                                this.mCol = 1;
                                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                                this.mExcelView.setColFontSize(this.mCol, 8);
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.Products[productIndex].Name);
                                this.mExcelView.setCellValue(this.mRow++, this.mCol, GarletorCache.Products[productIndex].Description);
                            }
                        }
                    }
                }
            }
            // The report covers a single day, so start and end are both pStartDate.
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, reportTitle, detailedDescription, pStartDate, pStartDate);
        }
    }
}
