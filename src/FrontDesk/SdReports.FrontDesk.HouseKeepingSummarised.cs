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
    /// <summary>
    /// Builds the housekeeping sheet: one column per responsible user listing their rooms under
    /// Stay Overs, Arrivals and Departures, then the free accommodation rooms.
    /// </summary>
    public class HouseKeepingSummarised
    {
        ClosedXML mExcelView;
        int mCol, mRow;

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
            HouseKeepingSummarised.ProductDetailsStruct[] mProductDetails = null;
            HouseKeepingSummarised.ProductDetailsStruct detailsStruct;
            int index1 = 0;
            int index2 = 0;
            foreach (SdhProductType productType in GarletorCache.ProductTypes)
            {
                if (productType.IsActive && (productType.ProductTypeType == Enums.ProductTypeTypes.Accommodation || productType.ProductTypeType == Enums.ProductTypeTypes.Conferencing))
                {
                    foreach (SdhProduct product in GarletorCache.Products)
                    {
                        if (product.IsActive && product.ProductTypeID == productType.ProductTypeID)
                            ++index1;
                    }
                }
            }
            mProductDetails = new HouseKeepingSummarised.ProductDetailsStruct[index1];
            try
            {
                // ReservationStatusID 5 is always excluded, as are no-shows. pWhereStr supplies
                // the date and status filter for each section.
                string str1 = "SELECT GarletorProducts.Name,GarletorProducts.Description,GarletorProducts.Responsible_UserID " + " FROM GarletorProducts (NOLOCK) " + " LEFT OUTER JOIN SdReservations (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID" + " WHERE " + " GarletorProducts.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID<>" + 5.ToString() + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;
                List<DBParam> dbParamList = new List<DBParam>();
                DBParam dbParam;
                dbParam = new DBParam();
                dbParam.Name = "@Date1";
                dbParam.DBType = DbType.DateTime;
                // Only the date part is used for @Date1 and @Date2, so the section filters compare
                // at midnight.
                DateTime date = pDate1.Date;
                dbParam.Value = (object)date;
                dbParamList.Add(dbParam);
                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                date = pDate2.Date;
                dbParam.Value = (object)date;
                dbParamList.Add(dbParam);
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(str1, dbParamList)).Rows)
                {
                    detailsStruct.mProdName = Utils.SQLObjectGetString(row[0]).Trim();
                    detailsStruct.mProdDesc = Utils.SQLObjectGetString(row[1]).Trim();
                    detailsStruct.mRespUserID = Utils.SQLObjectGetId(row[2]);
                    if (index2 == mProductDetails.Length)
                        Array.Resize(ref mProductDetails, index2 + 1);
                    mProductDetails[index2] = detailsStruct;
                    ++index2;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return mProductDetails;
        }
        /// <summary>
        /// Returns the distinct responsible user IDs ordered by user name, padded with 0 up to the
        /// number of cached users. Callers skip entries of 0 or less. More distinct IDs than cached
        /// users would overflow the array.
        /// </summary>
        private int[] getDistinctRespUsers(string pWhereStr, DateTime pStartDate)
        {
            int index1 = 0;
            int[] numArray = new int[GarletorCache.Users.Count];
            try
            {
                // It keeps users with a reservation, not cancelled and no no-show, where DateArrival
                // <= start and DateDepart >= start, that is, one in house at any time on that date;
                // only the date part of start is used, as in the sections' filters.
                string str1 = "SELECT DISTINCT GarletorProducts.Responsible_UserID, (SELECT (SdUsers.Lastname + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName FROM GarletorProducts (NOLOCK) " + " LEFT OUTER JOIN SdReservations (NOLOCK) ON SdReservations.ProductId = GarletorProducts.ProductID" + " WHERE " + " GarletorProducts.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.DateArrival <= @Date1" + " AND SdReservations.DateDepart >= @Date2" + " AND SdReservations.ReservationStatusID<>" + 5.ToString() + " AND SdReservations.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + pWhereStr + " ORDER BY UserName";
                List<DBParam> dbParamList = new List<DBParam>();
                DBParam dbParam;
                dbParam = new DBParam();
                dbParam.Name = "@Date1";
                dbParam.DBType = DbType.DateTime;
                DateTime Date1 = pStartDate.Date;
                dbParam.Value = (object)Date1;
                dbParamList.Add(dbParam);
                dbParam = new DBParam();
                dbParam.Name = "@Date2";
                dbParam.DBType = DbType.DateTime;
                Date1 = pStartDate.Date;
                dbParam.Value = (object)Date1;
                dbParamList.Add(dbParam);
                DataTable dataSetTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(str1, dbParamList));
                foreach (DataRow row in dataSetTable.Rows)
                {
                    numArray[index1] = Utils.SQLObjectGetId(row[0]);
                    ++index1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return numArray;
        }
        /// <summary>
        /// Writes one column per responsible user, starting at the current mCol, and then one more
        /// column for products whose responsible user is -1. Each column restarts at pStartRow. It
        /// returns the last row written, or the entry mRow if nothing was written, so the caller
        /// can continue below the longest column.
        /// </summary>
        private int printHouseKeepingSum(int pStartRow, int[] pRespUsers, string pWhereStr, string pOrderByStr, DateTime pStartDate)
        {
            int mRow = this.mRow;
            HouseKeepingSummarised.ProductDetailsStruct[] mProductDetails = this.getHouseKeepingDetails(pStartDate, pStartDate, pWhereStr, pOrderByStr);
            if (pRespUsers != null)
            {
                int num1 = 0;
                while (num1 < pRespUsers.Length)
                {
                    if (pRespUsers[num1] > 0)
                    {
                        foreach (HouseKeepingSummarised.ProductDetailsStruct detailsStruct in mProductDetails)
                        {
                            if (pRespUsers[num1] == detailsStruct.mRespUserID)
                            {
                                this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(detailsStruct.mProdName + " - " + detailsStruct.mProdDesc));
                                // The local mRow tracks the deepest row across all columns, while
                                // this.mRow is reset for each column.
                                if (mRow < this.mRow)
                                    mRow = this.mRow;
                                ++this.mRow;
                            }
                        }
                        ++this.mCol;
                        // Columns move right only for users greater than 0, so this column order
                        // matches the header row built in HouseKeepingSummarisedReport.
                        this.mRow = pStartRow;
                    }
                    ++num1;
                }
                foreach (HouseKeepingSummarised.ProductDetailsStruct detailsStruct in mProductDetails)
                {
                    if (detailsStruct.mRespUserID == -1)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, (object)(detailsStruct.mProdName + " - " + detailsStruct.mProdDesc));
                        if (mRow < this.mRow)
                            mRow = this.mRow;
                        ++this.mRow;
                    }
                }
                ++this.mCol;
                this.mRow = pStartRow;
            }
            return mRow;
        }
        /// <summary>
        /// Every section uses a single day, pStartDate. The user columns in row 1 and the product
        /// columns below must follow the same pRespUsers order.
        /// </summary>
        public Report HouseKeepingSummarisedReport(DateTime pStartDate, bool pArrivals, bool pRoomingList, bool pDepartures, bool pAvailableProducts, bool pCheckResStatus)
        {
            string pWhereStr = "";
            string pOrderByStr = "";
            int pStartRow = 0;
            int index1 = 0;
            int[] pRespUsers = this.getDistinctRespUsers(" AND GarletorProducts.Responsible_UserID IS NOT NULL ", pStartDate);
            List<int> numArray = null;
            string reportTitle = "Sumarised Housekeeping";
            List<string> detailedDescription = new List<string>();
            detailedDescription.Add("Sumarised Housekeeping");
            detailedDescription.Add("This is a combined list of the arrivals, departures, stayovers and available products based on a user name.");
            detailedDescription.Add("The report is based on reservation statuses.");
            this.mExcelView = new ClosedXML("Sumarised Housekeeping");
            this.mRow = 1;
            this.mCol = 2;
            this.mExcelView.setColWidth(1, 20);
            this.mExcelView.setRowFontBold(this.mRow);
            if (pRespUsers != null)
            {
                int index2 = 0;
                while (index2 < pRespUsers.Length)
                {
                    if (pRespUsers[index2] > 0)
                    {
                        foreach (GarletorUser user in GarletorCache.Users)
                        {
                            if (pRespUsers[index2] == user.UserID)
                            {
                                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                                this.mExcelView.setColFontSize(this.mCol, 8);
                                this.mExcelView.setColWidth(this.mCol, 20);
                                this.mExcelView.setCellValue(this.mRow, this.mCol, GarletorCache.UserDisplayName(user.UserID));
                                ++this.mCol;
                            }
                        }
                    }
                    ++index2;
                }
            }
            if (pRoomingList)
            {
                this.mCol = 2;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Stay Overs");
                ++this.mRow;
                // A stay-over has DateDepart after the day. With status checking on, a guest
                // arriving that day also counts, but only with status 2. With status checking off,
                // the arrival must be before the day.
                pWhereStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2";
                if (pCheckResStatus)
                    pWhereStr = pWhereStr + " AND SdReservations.ReservationStatusID=" + 2.ToString();
                pOrderByStr = " Order By GarletorProducts.DispSequence";
                // The section ends at the row returned for its longest column, and the next
                // section starts one row below that.
                pStartRow = this.printHouseKeepingSum(this.mRow, pRespUsers, pWhereStr, pOrderByStr, pStartDate);
                this.mRow = pStartRow;
                ++this.mRow;
            }
            if (pArrivals)
            {
                this.mCol = 2;
                ++this.mRow;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setCellValue(this.mRow, 1, "Arrivals");
                ++this.mRow;
                pWhereStr = " AND SdReservations.DateArrival=@Date1";
                // With status checking on, arrivals are limited to status IDs below 2.
                if (pCheckResStatus)
                    pWhereStr = pWhereStr + " AND SdReservations.ReservationStatusID<" + 2.ToString();
                pOrderByStr = " Order By GarletorProducts.DispSequence";
                pStartRow = this.printHouseKeepingSum(this.mRow, pRespUsers, pWhereStr, pOrderByStr, pStartDate);
                this.mRow = pStartRow;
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
                pWhereStr = " AND SdReservations.DateDepart=@Date2";
                if (pCheckResStatus)
                    pWhereStr = pWhereStr + " AND SdReservations.ReservationStatusID=" + 2.ToString();
                pOrderByStr = " Order By GarletorProducts.DispSequence";
                pStartRow = this.printHouseKeepingSum(this.mRow, pRespUsers, pWhereStr, pOrderByStr, pStartDate);
                this.mRow = pStartRow;
                ++this.mRow;
                ++this.mRow;
            }
            if (pAvailableProducts)
            {
                this.mCol = 1;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                this.mExcelView.setColFontSize(this.mCol, 8);
                this.mExcelView.setCellValue(this.mRow, 1, "Available Products");
                ++this.mRow;
                DateTime endDate = pStartDate;
                // The count covers the one day from pStartDate to the next day. The list is read
                // by index alongside GarletorCache.Products, so both must be in the same order.
                // The index guard stops at the shorter of the two lists.
                numArray = GarletorCache.ActiveVenue.CountReservationsOnAllProducts(pStartDate, endDate.AddDays(1.0), "", "", -1);
                if (numArray != null && numArray != null)
                {
                    for (int index2 = 0; index2 < numArray.Count; ++index2)
                    {
                        if (index2 < GarletorCache.Products.Count)
                        {
                            index1 = GarletorCache.Products[index2].ProductID;
                            // A product is listed as free only when it has no reservations on that
                            // day, is accommodation and is active.
                            if (numArray[index2] == 0 && GarletorCache.IsAccommodation(index1) && GarletorCache.Products[index2].IsActive)
                            {
                                this.mCol = 1;
                                this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
                                this.mExcelView.setColFontSize(this.mCol, 8);
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, (object)GarletorCache.Products[index2].Name);
                                this.mExcelView.setCellValue(this.mRow++, this.mCol, (object)GarletorCache.Products[index2].Description);
                            }
                        }
                    }
                }
            }
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, reportTitle, detailedDescription, pStartDate, pStartDate);
        }
    }
}
