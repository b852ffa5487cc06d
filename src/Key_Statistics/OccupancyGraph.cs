/*
 * Computes occupancy and accommodation revenue for each day of a date range from the reservation
 * and transaction tables. CalcOccupancyGraph returns the totals in an OccGraphStruct, while the
 * constructor also lays them out as a worksheet with two charts. Both copy the filters from the
 * struct into fields; printOccInfo then builds the shared WHERE fragments and hands them to
 * getOccInfo, which runs two queries per day and collects one OccItem per day. viewOccDetails sums
 * those items into the struct, and on the full path printOccDetails writes the table, printGraph
 * charts it and GetBytes returns the workbook. The filter fields, mViewOnly and the mRow cursor
 * are shared state that one step sets and a later step reads.
 */
using DatabaseHandlers;
using SBase;
using GarletorUtils;
using GarletorUtils.Structs;
using SdlUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace TorteBex.Key_Statistics
{
    /// <summary>
    /// Both the constructor and CalcOccupancyGraph overwrite every filter field before querying, so
    /// filters never carry over between calls; mViewOnly keeps whatever the last call set.
    /// </summary>
    public class OccupancyGraph
    {
        /// <summary>
        /// Workbook the report is written into. The constructor creates it before the first query
        /// runs, and only the full path writes to it, so CalcOccupancyGraph adds nothing to what
        /// GetBytes returns.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// First reported day. The queries use only its date part, while the sheet labels add days
        /// to the full value.
        /// </summary>
        private DateTime mStartDate;
        /// <summary>
        /// Last second of the chosen end day, so the day arithmetic in getOccInfo includes the end
        /// date.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// True when only totals are wanted, in which case getOccInfo skips the sheet and charts.
        /// Every call sets it, and it stays set afterwards.
        /// </summary>
        private bool mViewOnly;
        //params
        private int Nationality;
        /// <summary>
        /// Filter ids copied from OccGraphStruct. For Nationality, ResType, ResStatus, UserCat and
        /// Business, any value of -1 or below adds no condition, while 0 and above adds an equality
        /// test.
        /// </summary>
        private int ResType;
        private int ResStatus;
        private int UserCat;
        private int Business;
        /// <summary>
        /// For BookedBy and PayResp, -1 adds no condition, values above -1 match that account id,
        /// and values below -1 match reservations whose account is NULL.
        /// </summary>
        private int BookedBy;
        private int PayResp;
        /// <summary>
        /// Cell cursor used while writing the sheet. printOccDetails leaves mRow one past the
        /// totals row, and printGraph derives the last chart row from it.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Single product id, used only when ProductCheckBox is set and the id is 0 or above;
        /// otherwise the product-type list filters instead.
        /// </summary>
        private int Product;
        private bool ProductCheckBox;
        /// <summary>
        /// When false, complimentary reservation types are left out of the counts and their rooms
        /// and beds are taken off each day's capacity. When true, they count like any other
        /// reservation.
        /// </summary>
        private bool checkBoxInclCompTypes;

        /// <summary>
        /// Carries the filters into the class and the computed totals back out; viewOccDetails
        /// fills the totals in place through ref.
        /// </summary>
        public struct OccGraphStruct
        {
            /// <summary>
            /// TotalRooms and TotalBeds hold the capacity of a single day as counted by
            /// getTotalRooms, not multiplied by the number of days.
            /// </summary>
            public int TotalRooms;
            public int AdultNight;
            public int ChildrenNight;
            public int TotalBeds;
            /// <summary>
            /// Occupied room nights summed over all days; BedNights likewise sums adults plus
            /// children per day.
            /// </summary>
            public int RoomNights;
            public int BedNights;
            public decimal AccValue;
            /// <summary>
            /// RoomOcc is room nights over summed daily room capacity, and BedOcc is guests over
            /// summed daily bed capacity. Both are on a 0 to 100 scale and unrounded.
            /// </summary>
            public decimal RoomOcc;
            public decimal BedOcc;
            /// <summary>
            /// Copied into ProductCheckBox; together with Room it can select a single product.
            /// </summary>
            public bool Product;
            public bool Complimentary;
            public int Type;
            public int BusSource;
            public int Nationality;
            public int ReservationStatus;
            public int BookedBy;
            public int PayResp;
            /// <summary>
            /// Copied into UserCat and matched against the contact's market category.
            /// </summary>
            public int ResText1;
            /// <summary>
            /// Copied into Product.
            /// </summary>
            public int Room;
            /// <summary>
            /// Product types to count and filter by. Their TypeID values go into the SQL, and in
            /// getTotalRooms only entries above zero match.
            /// </summary>
            public List<TypeStruct> ProductTypes;
        }
        /// <summary>
        /// Figures for one day of the range. getOccInfo keeps one element per day, with index 0
        /// being the start date.
        /// </summary>
        public struct OccItem
        {
            public int mAdults;
            public int mChildren;
            public int mRooms;
            /// <summary>
            /// Capacity for that day: the totals from getTotalRooms, minus complimentary rooms and
            /// their MaxPax when those are excluded.
            /// </summary>
            public int mMaxRooms;
            public int mMaxPax;
            public decimal mAccValue;
        }
        /// <summary>
        /// Initializes an new instance of Occupancy Graph Class.
        /// </summary>
        /// <param name="pStartDate">Start date.</param>
        /// <param name="pEndDate">End date.</param>
        public OccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            // The filters are copied into fields before any SQL is built, because getResSQLString,
            // getTransSQLString and getTotalRooms read the fields rather than the struct.
            checkBoxInclCompTypes = pOccGraphStruct.Complimentary;
            Nationality = pOccGraphStruct.Nationality;
            ResType = pOccGraphStruct.Type;
            ResStatus = pOccGraphStruct.ReservationStatus;
            UserCat = pOccGraphStruct.ResText1;
            Business = pOccGraphStruct.BusSource;
            BookedBy = pOccGraphStruct.BookedBy;
            PayResp = pOccGraphStruct.PayResp;
            Product = pOccGraphStruct.Room;
            ProductCheckBox = pOccGraphStruct.Product;
            mStartDate = pStartDate;
            // For end day D this gives D 23:59:59, so a range from D-2 to D yields three days.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mCol = mRow = 1;
            mStartDate = pStartDate;
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            List<string> lParams = new List<string>() { "Occupancy Graph" };
            //Create Excel
            mExcelView = new ClosedXML("OccupancyGraph");
            // Full report path: getOccInfo fills the struct and also writes the table and charts
            // into mExcelView.
            mViewOnly = false;
            printOccInfo(pOccGraphStruct.ProductTypes, ref pOccGraphStruct);
        }

        /// <summary>
        /// Runs the same per-day queries with sheet output switched off. It returns the passed
        /// struct with its totals fields filled, and leaves the instance's workbook as the
        /// constructor wrote it.
        /// </summary>
        public OccGraphStruct CalcOccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            checkBoxInclCompTypes = pOccGraphStruct.Complimentary;
            Nationality = pOccGraphStruct.Nationality;
            ResType = pOccGraphStruct.Type;
            ResStatus = pOccGraphStruct.ReservationStatus;
            UserCat = pOccGraphStruct.ResText1;
            Business = pOccGraphStruct.BusSource;
            BookedBy = pOccGraphStruct.BookedBy;
            PayResp = pOccGraphStruct.PayResp;
            Product = pOccGraphStruct.Room;
            ProductCheckBox = pOccGraphStruct.Product;
            mStartDate = pStartDate;
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mViewOnly = true;
            // viewOccDetails writes the totals into this parameter through ref, and the return
            // below hands that value back.
            printOccInfo(pOccGraphStruct.ProductTypes, ref pOccGraphStruct);
            //return data instead
            return pOccGraphStruct;
        }

        /// <summary>
        /// Builds the reservation and transaction WHERE fragments from the current fields, then
        /// runs the day-by-day calculation over the stored date range.
        /// </summary>
        private void printOccInfo(List<TypeStruct> pProductTypes, ref OccGraphStruct pOccGraphStruct)
        {
            getOccInfo(mStartDate, mEndDate, getResSQLString(pProductTypes), getTransSQLString(pProductTypes), pProductTypes, ref pOccGraphStruct);
        }

        private void getOccInfo(DateTime pStartDate, DateTime pEndDate, string pResWhereStr, string pTransWhereStr, List<TypeStruct> pProductTypes, ref OccGraphStruct pOccGraphStruct)
        {
            // One slot per calendar day. With start at D 00:00 and end at D+2 23:59:59 the span is
            // 2 days 23:59:59, so Days gives 2 and the array has 3 items. An end well before the
            // start makes the length negative and the allocation throws.
            OccItem[] lItemArray = new OccItem[(pEndDate - pStartDate).Days + 1];
            string lQuery;
            string lRevenueQuery;
            int lIndex = 0;
            // Midnight of the first day. Each iteration adds j days to it for @Date, so the time
            // part of the start never reaches the queries.
            DateTime lDateIncr = pStartDate.Date;
            mCol = 1;

            int rTotalRooms;
            int rTotalMaxPax;
            // Capacity for one day, before complimentary reservations are taken off; the same
            // figure is used for every day of the range.
            getTotalRooms(out rTotalRooms, out rTotalMaxPax, pProductTypes);

            try
            {
                for (int j = 0; j < lItemArray.Length; j++)
                {
                    // Revenue for the day: the sum of uncancelled transactions dated that day that
                    // belong to both a product and a reservation. Reservation filters and the
                    // product and no-show conditions are appended below.
                    lRevenueQuery = "SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE Cancel_TransactionID IS NULL AND DateEffective=@Date AND ProductID IS NOT NULL AND ReservationID IS NOT NULL";
                    //Add where string
                    string lReservationWhereStr = string.Empty;
                    // The reservation filters are rebuilt here without a leading AND because they
                    // sit inside their own WHERE in a subquery. They match getResSQLString except
                    // that no product condition is added.
                    if (Nationality > -1)
                    {
                        lReservationWhereStr += " SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + GarletorCache.GetSharedTableName("SlCountries") + ".CountryID WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + Nationality.ToString() + " )";
                    }

                    if (ResType > -1)
                    {
                        // AND goes only between conditions, so the first condition that applies
                        // starts the string bare.
                        if (!string.IsNullOrEmpty(lReservationWhereStr))
                        {
                            lReservationWhereStr += " AND";
                        }
                        lReservationWhereStr += " SdReservations.ReservationTypeID = " + ResType.ToString();
                    }

                    if (ResStatus > -1)
                    {
                        if (!string.IsNullOrEmpty(lReservationWhereStr))
                        {
                            lReservationWhereStr += " AND";
                        }
                        lReservationWhereStr += " SdReservations.ReservationStatusID = " + ResStatus.ToString();
                    }

                    if (UserCat > -1)
                    {
                        if (!string.IsNullOrEmpty(lReservationWhereStr))
                        {
                            lReservationWhereStr += " AND";
                        }
                        lReservationWhereStr += " SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + UserCat.ToString() + " )";
                    }

                    if (Business > -1)
                    {
                        if (!string.IsNullOrEmpty(lReservationWhereStr))
                        {
                            lReservationWhereStr += " AND";
                        }
                        lReservationWhereStr += " SdReservations.ReferalID = " + Business.ToString();
                    }

                    // Three cases: -1 adds nothing, 0 or above matches that account, and any lower
                    // value matches a NULL account.
                    if (BookedBy != -1)
                    {
                        if (!string.IsNullOrEmpty(lReservationWhereStr))
                        {
                            lReservationWhereStr += " AND";
                        }
                        if (BookedBy > -1)
                        {
                            lReservationWhereStr += " SdReservations.Other_AccountID = " + BookedBy.ToString();
                        }
                        else
                        {
                            lReservationWhereStr += " SdReservations.Other_AccountID IS NULL";
                        }
                    }

                    if (PayResp != -1)
                    {
                        if (!string.IsNullOrEmpty(lReservationWhereStr))
                        {
                            lReservationWhereStr += " AND";
                        }
                        if (PayResp > -1)
                        {
                            lReservationWhereStr += " SdReservations.Agent_AccountID = " + PayResp.ToString();
                        }
                        else
                        {
                            lReservationWhereStr += " SdReservations.Agent_AccountID IS NULL";
                        }
                    }

                    // With no filter set, no reservation subquery is added here, and only the
                    // fragment from getTransSQLString limits reservations.
                    if (!string.IsNullOrEmpty(lReservationWhereStr))
                    {
                        lRevenueQuery += " AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE " + lReservationWhereStr + ")";
                    }
                    // Adds the no-show exclusion and the product or product-type limit built by
                    // getTransSQLString.
                    lRevenueQuery += pTransWhereStr;

                    // Columns 0 to 2 are the number of reservations covering the day (used as
                    // rooms), total adults, and total children across the three child fields.
                    lQuery = " SELECT COUNT(*),SUM(SdReservations.Adults),SUM(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3)";

                    // Columns 3 and 4 exist only when complimentary types are excluded. They hold
                    // the number of complimentary reservations and the sum of their room types'
                    // MaxPax for the day, and the row reader below reads them only in that case.
                    if (!checkBoxInclCompTypes)
                        lQuery = lQuery + ",(SELECT COUNT(*) FROM SdReservations AS subR (NOLOCK) WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date)) AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + 5 + pResWhereStr.Replace("SdReservations.", "subR.")
                            + " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")),"
                            + "(SELECT SUM(maxBN) FROM (SELECT (SELECT MaxPax FROM SdlProductTypes (NOLOCK) WHERE ProductTypeID = (SELECT p.ProductTypeID FROM SdlProducts AS p (NOLOCK) WHERE p.ProductID = subR.ProductID)) AS maxBN "
                            + " FROM SdReservations AS subR (NOLOCK) WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date)) AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + 5 + pResWhereStr.Replace("SdReservations.", "subR.")
                            + " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")) AS bedsData)";

                    // A reservation covers @Date when it arrives on or before that day and departs
                    // after it, or when it arrives and departs on that day. For arrival D and
                    // departure D+2 it counts on D and D+1 but not on D+2. Inactive rows,
                    // no-shows, status id 5 and other venues are left out.
                    lQuery = lQuery + " FROM SdReservations (NOLOCK) WHERE ((SdReservations.DateDepart>@Date AND SdReservations.DateArrival<=@Date) OR (SdReservations.DateDepart=@Date AND SdReservations.DateArrival=@Date)) AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.ReservationStatusID<>" + 5 + " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + pResWhereStr;

                    // Here the main counts keep only active, non-complimentary types, so
                    // complimentary bookings appear only in columns 3 and 4.
                    if (!checkBoxInclCompTypes)
                        lQuery = lQuery + " AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";

                    // Every matching row shares the same IsActive and VenueID, so the grouping
                    // yields at most one row. When nothing matches it yields none, and the
                    // defaults set below remain.
                    lQuery = lQuery + " GROUP BY SdReservations.IsActive,SdReservations.VenueID";
                    List<DBParam> lParams = new List<DBParam>();
                    DBParam lParam = new DBParam();
                    lParam.Name = "@Date";
                    lParam.DBType = DbType.DateTime;
                    // Both queries share this parameter list, so they see the same day.
                    lParam.Value = lDateIncr.AddDays(j);
                    lParams.Add(lParam);
                    DataTable lResultTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lQuery, lParams));
                    DataTable lTransactTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lRevenueQuery, lParams));

                    // Defaults for a day with no matching rows: zero use and the full capacity
                    // from getTotalRooms. lIndex advances with j, so slot j is day j.
                    lItemArray[lIndex].mRooms = 0;
                    lItemArray[lIndex].mAdults = 0;
                    lItemArray[lIndex].mChildren = 0;
                    lItemArray[lIndex].mAccValue = 0;
                    lItemArray[lIndex].mMaxRooms = rTotalRooms;
                    lItemArray[lIndex].mMaxPax = rTotalMaxPax;

                    if (lResultTable.Rows.Count > 0)
                    {
                        foreach (DataRow lRow in lResultTable.Rows)
                        {
                            // A cell for which Utils.SQLObjectGetId returns -1 is stored as 0.
                            lItemArray[lIndex].mRooms = (Utils.SQLObjectGetId(lRow[0]) == -1) ? 0 : Convert.ToInt32(lRow[0]);
                            lItemArray[lIndex].mAdults = (Utils.SQLObjectGetId(lRow[1]) == -1) ? 0 : Convert.ToInt32(lRow[1]);
                            lItemArray[lIndex].mChildren = (Utils.SQLObjectGetId(lRow[2]) == -1) ? 0 : Convert.ToInt32(lRow[2]);
                            // Complimentary rooms and beds are taken off capacity rather than
                            // counted as used. With 20 rooms, 2 complimentary and 9 other
                            // reservations, mRooms is 9 and mMaxRooms is 18, giving 50% for the
                            // day.
                            lItemArray[lIndex].mMaxRooms = rTotalRooms - (checkBoxInclCompTypes ? 0 : ((Utils.SQLObjectGetId(lRow[3]) == -1) ? 0 : Convert.ToInt32(lRow[3])));
                            lItemArray[lIndex].mMaxPax = rTotalMaxPax - (checkBoxInclCompTypes ? 0 : ((Utils.SQLObjectGetId(lRow[4]) == -1) ? 0 : Convert.ToInt32(lRow[4])));
                        }
                    }
                    if (lTransactTable.Rows.Count > 0)
                    {
                        foreach (DataRow lRow in lTransactTable.Rows)
                        {
                            // SUM without grouping returns one row even with no transactions; its
                            // NULL value goes through Utils.SQLObjectGetDecimal.
                            lItemArray[lIndex].mAccValue = Utils.SQLObjectGetDecimal(lRow[0]);
                        }
                    }
                    lIndex++;
                }
                // Both branches fill the struct; only the full report writes the sheet.
                if (mViewOnly)
                {
                    viewOccDetails(lItemArray, pProductTypes, ref pOccGraphStruct);
                }
                else
                {
                    viewOccDetails(lItemArray, pProductTypes, ref pOccGraphStruct);
                    // The table must be written before the charts, because printOccDetails leaves
                    // mRow where printGraph expects it.
                    printOccDetails(lItemArray);
                    printGraph();
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception with the same message and the
                // original as InnerException, so callers see only the base type.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the reservation where string from the selected filters and product types.
        /// </summary>
        private string getResSQLString(List<TypeStruct> pProductTypes)
        {
            // Each clause begins with " AND", so the result can follow fixed conditions directly,
            // and an empty result adds nothing. getOccInfo reuses it in the complimentary
            // subqueries by renaming every "SdReservations." to "subR.", so clauses must name
            // reservation columns only through that prefix.
            string lWhereStr = "";
            if (Nationality > -1)
            {
                lWhereStr += " AND SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + GarletorCache.GetSharedTableName("SlCountries") + ".CountryID WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + Nationality.ToString() + " )";
            }

            if (ResType > -1)
            {
                lWhereStr += " AND SdReservations.ReservationTypeID = " + ResType.ToString();
            }

            if (ResStatus > -1)
            {
                lWhereStr += " AND SdReservations.ReservationStatusID = " + ResStatus.ToString();
            }

            if (UserCat > -1)
            {
                lWhereStr += " AND SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + UserCat.ToString() + " )";
            }

            if (Business > -1)
            {
                lWhereStr += " AND SdReservations.ReferalID = " + Business.ToString();
            }

            // -1 adds nothing here; only values above or below it add a condition.
            if (BookedBy > -1)
            {
                lWhereStr += " AND SdReservations.Other_AccountID = " + BookedBy.ToString();
            }
            else if (BookedBy < -1)
            {
                lWhereStr += " AND SdReservations.Other_AccountID IS NULL";
            }

            if (PayResp > -1)
            {
                lWhereStr += " AND SdReservations.Agent_AccountID = " + PayResp.ToString();
            }
            else if (PayResp < -1)
            {
                lWhereStr += " AND SdReservations.Agent_AccountID IS NULL";
            }

            // With the product option set, one product is selected; when Product is -1 or below,
            // or without the option, the product-type list decides.
            if (ProductCheckBox)
            {
                if (Product > -1)
                {
                    lWhereStr += " AND SdReservations.ProductID = " + Product.ToString();
                }
                else
                {
                    // The type list becomes one bracketed OR group. For TypeIDs 3 and 7 it gives "
                    // AND (SdReservations.ProductID IN (... = 3) OR SdReservations.ProductID IN
                    // (... = 7))", with the closing bracket added on the last item. An empty list
                    // adds no product condition.
                    for (int j = 0; j < pProductTypes.Count; j++){
                        if (j == 0){
                            lWhereStr = lWhereStr + " AND (SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                        }
                        else{
                            lWhereStr = lWhereStr + " OR SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                        }
                        if (j == pProductTypes.Count - 1){
                            lWhereStr = lWhereStr + ")";
                        }
                    }
                }
            }
            else
            {
                // Same OR group, used when the product option is off.
                for (int j = 0; j < pProductTypes.Count; j++){
                    if (j == 0){
                        lWhereStr = lWhereStr + " AND (SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                    }
                    else{
                        lWhereStr = lWhereStr + " OR SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                    }
                    if (j == pProductTypes.Count - 1){
                        lWhereStr = lWhereStr + ")";
                    }
                }
            }
            return lWhereStr;
        }

        /// <summary>
        /// Builds the transaction where string, limited to reservations that are not no-shows and to the selected products.
        /// </summary>
        private string getTransSQLString(List<TypeStruct> pProductTypes)
        {
            string lWhereStr = "";
            // This fragment carries only the no-show and product conditions; getOccInfo adds the
            // reservation filters separately.
            lWhereStr += " AND ReservationID IN (SELECT ReservationID FROM SdReservations (NOLOCK) WHERE NoShow=" + DatabaseHandler.SQLBoolean(false) + ")";

            if (ProductCheckBox)
            {
                if (Product > -1)
                {
                    // ProductID here is the transaction's own column, left unqualified.
                    lWhereStr += " AND ProductID = " + Product.ToString();
                }
                else
                {
                    for (int j = 0; j < pProductTypes.Count; j++)
                    {
                        if (j == 0)
                        {
                            lWhereStr = lWhereStr + " AND (ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                        }
                        else
                        {
                            lWhereStr = lWhereStr + " OR ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                        }
                        if (j == pProductTypes.Count - 1)
                        {
                            lWhereStr = lWhereStr + ")";
                        }
                    }
                }
            }
            else
            {
                // Same bracketed OR group as in getResSQLString, matched against the transaction's
                // ProductID; an empty list adds no product condition.
                for (int j = 0; j < pProductTypes.Count; j++)
                {
                    if (j == 0)
                    {
                        lWhereStr = lWhereStr + " AND (ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                    }
                    else
                    {
                        lWhereStr = lWhereStr + " OR ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[j].TypeID.ToString() + ")";
                    }
                    if (j == pProductTypes.Count - 1)
                    {
                        lWhereStr = lWhereStr + ")";
                    }
                }
            }
            return lWhereStr;
        }

        /// <summary>
        /// Counts rooms, and the total MaxPax of their types, among cached products that are
        /// active, accommodation and not hidden. Both outputs stay zero when the product cache is
        /// null.
        /// </summary>
        private void getTotalRooms(out int totalRooms, out int totalMaxPax, List<TypeStruct> pProductTypes)
        {
            totalRooms = 0;
            totalMaxPax = 0;

            if (GarletorCache.Products != null){
                foreach (SdhProduct P in GarletorCache.Products){
                    if (P.IsActive && GarletorCache.IsAccommodation(P.ProductID) && !P.IsHidden){
                        // With no single product chosen, only products whose type appears in the
                        // list with a TypeID above zero count, or all when the option is set and the
                        // list is empty, as in the queries.
                        if ((ProductCheckBox && Product > -1) ? P.ProductID == Product : ((ProductCheckBox && pProductTypes.Count == 0) || pProductTypes.Find(PT => PT.TypeID == P.ProductTypeID).TypeID > 0)){
                            totalRooms++;
                            // The first active type with the product's ProductTypeID supplies
                            // MaxPax, and a product with no such type still counts as a room but
                            // adds no beds. Two rooms of a type with MaxPax 2 and one with MaxPax
                            // 4 give 3 and 8.
                            foreach (SdhProductType PT in GarletorCache.ProductTypes){
                                if (PT.ProductTypeID == P.ProductTypeID && PT.IsActive){
                                    totalMaxPax += PT.MaxPax;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the daily items into the struct's night counts and occupancy percentages.
        /// TotalRooms and TotalBeds get one day's capacity, while the percentages divide by
        /// capacities summed over the days, which already have complimentary use taken off.
        /// </summary>
        private void viewOccDetails(OccItem[] pItemArray, List<TypeStruct> pProductTypes, ref OccGraphStruct pOccGraphStruct)
        {
            int lAdultCount = 0;
            int lChildrenCount = 0;
            int lRoomCount = 0;
            int lAdultsAndChildrenCount = 0;
            decimal lAccValue = 0;
            decimal lCount;
            int lMaxRooms = 0;
            int lMaxPax = 0;

            //get max Rooms/Beds
            int rTotalRooms;
            int rTotalMaxPax;
            // Recomputed from the same fields and cache that getOccInfo used. Here it only decides
            // whether each percentage is computed or set to zero.
            getTotalRooms(out rTotalRooms, out rTotalMaxPax, pProductTypes);
            for (int j = 0; j < pItemArray.Length; j++)
            {
                lAdultCount += pItemArray[j].mAdults;
                lChildrenCount += pItemArray[j].mChildren;
                lRoomCount += pItemArray[j].mRooms;
                lAdultsAndChildrenCount += (pItemArray[j].mAdults + pItemArray[j].mChildren);
                lAccValue += pItemArray[j].mAccValue;
                lMaxRooms += pItemArray[j].mMaxRooms;
                lMaxPax += pItemArray[j].mMaxPax;
            }

            pOccGraphStruct.AdultNight = lAdultCount;
            pOccGraphStruct.ChildrenNight = lChildrenCount;
            pOccGraphStruct.AccValue = lAccValue;
            pOccGraphStruct.RoomNights = lRoomCount;
            pOccGraphStruct.BedNights = lAdultsAndChildrenCount;
            pOccGraphStruct.TotalRooms = rTotalRooms;
            pOccGraphStruct.TotalBeds = rTotalMaxPax;

            if (rTotalRooms > 0)
            {
                // For 3 days with 10 rooms each and 15 room nights: 100 × 15 / 30 = 50. The
                // divisor falls back to 1 when the summed capacity is zero, and the result is not
                // rounded.
                lCount = (100 * Convert.ToDecimal(lRoomCount)) / Convert.ToDecimal((lMaxRooms == 0) ? 1 : lMaxRooms);
                pOccGraphStruct.RoomOcc = lCount;
            }
            else
            {
                lCount = 0.00M;
                pOccGraphStruct.RoomOcc = lCount;
            }
            if (rTotalMaxPax > 0)
            {
                // Same rule for beds: adults plus children over summed daily MaxPax, so 24 guests
                // over 48 bed places gives 50.
                lCount = (100 * Convert.ToDecimal(lAdultsAndChildrenCount)) / Convert.ToDecimal((lMaxPax == 0) ? 1 : lMaxPax);
                pOccGraphStruct.BedOcc = lCount;
            }
            else
            {
                lCount = 0.00M;
                pOccGraphStruct.BedOcc = lCount;
            }
        }


        /// <summary>
        /// Writes a header row at row 47, one row per day, and a Grand Totals row. The chart ranges
        /// in printGraph depend on this layout.
        /// </summary>
        private void printOccDetails(OccItem[] pItemArray)
        {
            int lAdultCount = 0;
            int lChildrenCount = 0;
            int lRoomCount = 0;
            int lAdultsAndChildrenCount = 0;
            double lMaxRooms = 0;
            double lMaxPax = 0;

            decimal lAccValue = 0;

            mExcelView.setPageOrientation(true);
            mCol = 1;
            mRow = 47;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);
            // A hidden column after Room Nights holds free rooms (capacity minus rooms) for the
            // room chart; a second one after Bed Nights holds free bed places.
            mExcelView.setColWidthHidden(mCol);
            mExcelView.setColFormat(mCol++, "0");

            mExcelView.setCellValue(mRow, mCol, "Bed Nights");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);
            mExcelView.setColWidthHidden(mCol);
            mExcelView.setColFormat(mCol++, "0");

            mExcelView.setCellValue(mRow, mCol, "Adults Per Night");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);

            mExcelView.setCellValue(mRow, mCol, "Children Per Night");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            mExcelView.setCellValue(mRow, mCol, "Room Nights %");
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);

            mExcelView.setCellValue(mRow, mCol, "Bed Nights %");
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 10);

            mExcelView.setCellValue(mRow++, mCol, "Acc Value");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);
            for (int x = 0; x < pItemArray.Length; x++)
            {
                mCol = 1;

                // Columns per day: 1 date, 2 rooms, 3 hidden free rooms, 4 guests, 5 hidden free
                // beds, 6 adults, 7 children, 8 room %, 9 bed %, 10 revenue.
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(x).ToString("dd/MM/yyyy"));
                mExcelView.setCellValue(mRow, mCol++, pItemArray[x].mRooms);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[x].mMaxRooms - pItemArray[x].mRooms);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[x].mAdults + pItemArray[x].mChildren);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[x].mMaxPax - (pItemArray[x].mAdults + pItemArray[x].mChildren));
                mExcelView.setCellValue(mRow, mCol++, pItemArray[x].mAdults);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[x].mChildren);
                // Daily percentage with the zero-capacity guard, so 9 rooms of 18 gives "50.00".
                // It is written as formatted text, as is the revenue.
                mExcelView.setCellValue(mRow, mCol++, (Convert.ToDouble(pItemArray[x].mRooms) / Convert.ToDouble((pItemArray[x].mMaxRooms == 0) ? 1 : pItemArray[x].mMaxRooms) * 100).ToString("0.00"));
                mExcelView.setCellValue(mRow, mCol++, (Convert.ToDouble((pItemArray[x].mAdults + pItemArray[x].mChildren)) / Convert.ToDouble((pItemArray[x].mMaxPax == 0) ? 1 : pItemArray[x].mMaxPax) * 100).ToString("0.00"));
                mExcelView.setCellValue(mRow++, mCol, pItemArray[x].mAccValue.ToString("0.00"));

                lAdultCount += pItemArray[x].mAdults;
                lChildrenCount += pItemArray[x].mChildren;
                lRoomCount += pItemArray[x].mRooms;
                lAdultsAndChildrenCount += (pItemArray[x].mAdults + pItemArray[x].mChildren);
                lAccValue += pItemArray[x].mAccValue;
                lMaxRooms += pItemArray[x].mMaxRooms;
                lMaxPax += pItemArray[x].mMaxPax;
            }
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Grand Totals");
            mExcelView.setCellValue(mRow, mCol++, lRoomCount);
            // The hidden free-room and free-bed columns are skipped and left empty in the totals
            // row.
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lAdultsAndChildrenCount);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lAdultCount);
            mExcelView.setCellValue(mRow, mCol++, lChildrenCount);
            // Totals percentages divide the summed occupancy by the summed daily capacity, using 1
            // when it is zero, as the daily rows do. For example, 15 of 30 gives "50.00".
            mExcelView.setCellValue(mRow, mCol++, (Convert.ToDouble(lRoomCount) / Convert.ToDouble((lMaxRooms == 0) ? 1 : lMaxRooms) * 100).ToString("0.00"));
            mExcelView.setCellValue(mRow, mCol++, (Convert.ToDouble(lAdultsAndChildrenCount) / Convert.ToDouble((lMaxPax == 0) ? 1 : lMaxPax) * 100).ToString("0.00"));
            mExcelView.setCellValue(mRow++, mCol, lAccValue.ToString("0.00"));
        }

        /// <summary>
        /// Draws two charts over the daily rows: room occupancy from columns A to C and bed
        /// occupancy from columns A, D and E, each pairing used places with free ones.
        /// </summary>
        private void printGraph()
        {
            // Rows run from 48, the first day, to mRow - 2, the last day. For 3 days, data fills
            // rows 48 to 50, the totals go in row 51, mRow ends at 52, and the range is 48 to 50.
            mExcelView.CreateChart(5, 60, 650, 450, "48", Convert.ToString(mRow - 2), "A", "B", "C", "Room Occupancy for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy"), ClosedXML.ChartTypes.xlLineStacked100);
            mExcelView.CreateChart(650, 60, 650, 450, "48", Convert.ToString(mRow - 2), "A", "D", "E", "Bed Occupancy for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy"), ClosedXML.ChartTypes.xlLineStacked100);
        }
        /// <summary>
        /// Returns the workbook as bytes, with the content the constructor wrote.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
