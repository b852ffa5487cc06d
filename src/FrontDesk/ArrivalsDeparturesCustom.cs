/*
 * Builds a spreadsheet report of reservations whose arrival or departure date falls within a date
 * range, with an optional Arrivals section and an optional Departures section, each followed by a
 * totals row for adults and children. The public report method builds the SQL filter and grouping
 * fragments for a section and writes its title. It then calls printHouseListHeader for the eleven
 * column headings, followed by getReservations, which queries the active venue and writes one row
 * per reservation while summing guests. All three methods share a row/column cursor and the
 * running totals through fields, so each depends on where the previous call left the cursor. The
 * finished sheet goes to Converter to produce the returned Report.
 */
namespace TorteBex.FrontDesk
{
    using SBase;
    using TorteBex.ReportConverter;
    using GarletorUtils;
    using GarletorUtils.Structs;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    /// Holds per-report state in instance fields, so one instance should build one report at a
    /// time; a second call replaces the sheet and resets the cursor.
    /// </summary>
    public class ArrivalsDeparturesCustom
    {
        private int mNights;
        /// <summary>
        /// Running guest totals for the section being written; getReservations zeroes them, so each
        /// section's totals cover only its own rows.
        /// </summary>
        private int mAdults;
        private int mChildren;
        /// <summary>
        /// Sheet being built; each call to ArrivalsDeparturesCustomReport creates a new one.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Shared write cursor: every method writes at mRow/mCol and advances them, leaving the
        /// position the next step expects.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// pArrivals and pDepartures choose which sections appear, arrivals first. pResStatus
        /// narrows each section by reservation status. If neither section flag is set, an empty
        /// sheet is converted.
        /// </summary>
        public Report ArrivalsDeparturesCustomReport(DateTime pStartDate, DateTime pEndDate, bool pResStatus, bool pArrivals, bool pDepartures)
        {
            string reportTitle;
            List<string> reportDescription = new List<string>();

            reportTitle = "Arrivals and Departures (Custom)";
            reportDescription.Add("This report generates a list of all reservations where the arrival or departure date falls on or between the user specified time period.");
            reportDescription.Add("If the 'Check Reservation Statuses' check box is ticked, the report will only display in house arrivals and departures.");
            reportDescription.Add("User is given the option of displaying further additional columns.");

            this.mExcelView = new ClosedXML("Arrivals and Departures (Custom)");
            
            string whereStr = "";
            string orderByStr = "";

            // Starts the cursor on row 2, so row 1 stays empty and the first section title sits on
            // row 2.
            this.mRow = 1;
            this.mRow++;
            this.mCol = 1;
            if (pArrivals)
            {
                // Cancelled reservations are already excluded inside getReservations.
                // Repeating that condition here changes nothing.
                whereStr = " AND SdReservations.DateArrival>=@Date1 AND SdReservations.DateArrival<=@Date2 AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled;
                // With the status check on, arrivals keep only status IDs numerically below the
                // InHouse value.
                if (pResStatus)
                {
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID<" + (int)ReservationStatusTypes.InHouse;
                }
                // This holds a GROUP BY over the listed reservation columns followed by the ORDER
                // BY (arrival, then departure, ascending). getReservations appends it after the
                // where fragment, so the AND conditions must come before it.
                orderByStr = " Group by SdReservations.GroupName,SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ProductID, SdReservations.ContactID, SdReservations.ReservationID, SdReservations.Adults  , SdReservations.Child1, SdReservations.Child2, SdReservations.Child3, SdReservations.StartTime, SdReservations.ETA, SdReservations.Is24Hours, SdReservations.ETD, SdReservations.EndTime  , SdReservations.RateNameID, SdReservations.Other_AccountID,SdReservations.Agent_AccountID  , SdReservations.UserField1, SdReservations.ReservationText3ID, SdReservations.UserField3,SdReservations.Remarks,SdReservations.BalanceGuest,SdReservations.BalanceCompany,SdReservations.Responsible_UserID  , SdReservations.ReservationStatusID,SdReservations.MarketCategoryID,SdReservations.ReservationReasonID,SdReservations.DateCreated,SdReservations.Conf_ReservationID,SdReservations.IsConfRoom  Order By SdReservations.DateArrival ASC, SdReservations.DateDepart ASC";
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Arrivals");
                this.mRow++;
                // The header has to be written first: it advances mRow to the first data row and
                // resets mCol to 1, which getReservations writes from.
                this.printHouseListHeader();
                this.getReservations(pStartDate, pEndDate, true, whereStr, orderByStr);

                // getReservations leaves mRow two rows past the last data row (or past the header
                // when there are none), and this step steps back one. Totals then sit directly under
                // the data. For example, data on rows 4–6 leaves mRow at 8, and the totals go on row 7.
                this.mRow--;
                this.mExcelView.setRowFontBold(this.mRow);
                // The label goes in column 5 so the two totals line up under the Adults (6) and
                // Children (7) headings.
                this.mExcelView.setCellValue(this.mRow, 5, "Totals");
                this.mExcelView.setCellValue(this.mRow, 6, this.mAdults);
                this.mExcelView.setCellValue(this.mRow, 7, this.mChildren);
                // Moving one row down places the next section's title directly beneath these
                // totals, with no blank row between them.
                this.mRow++;
                this.mCol = 1;


            }

            if (pDepartures)
            {
                // Same structure as the arrivals filter, but the date range is tested against the
                // departure date.
                whereStr = " AND SdReservations.DateDepart>=@Date1 AND SdReservations.DateDepart<=@Date2 AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled;
                if (pResStatus)
                {
                    // For departures, the status check keeps only reservations whose status equals
                    // InHouse.
                    whereStr = whereStr + " AND SdReservations.ReservationStatusID=" + (int)ReservationStatusTypes.InHouse;
                }
                // Same grouping and ordering as the arrivals section, apart from spacing, so both
                // sections list reservations in the same order.
                orderByStr = " Group by SdReservations.GroupName,SdReservations.DateArrival, SdReservations.DateDepart, SdReservations.ProductID, SdReservations.ContactID, SdReservations.ReservationID, SdReservations.Adults  , SdReservations.Child1, SdReservations.Child2, SdReservations.Child3, SdReservations.StartTime, SdReservations.ETA, SdReservations.Is24Hours, SdReservations.ETD, SdReservations.EndTime  ,SdReservations.RateNameID, SdReservations.Other_AccountID,SdReservations.Agent_AccountID  , SdReservations.UserField1, SdReservations.ReservationText3ID, SdReservations.UserField3,SdReservations.Remarks,SdReservations.BalanceGuest,SdReservations.BalanceCompany,SdReservations.Responsible_UserID  , SdReservations.ReservationStatusID,SdReservations.MarketCategoryID,SdReservations.ReservationReasonID,SdReservations.DateCreated,SdReservations.Conf_ReservationID,SdReservations.IsConfRoom  Order By SdReservations.DateArrival ASC, SdReservations.DateDepart ASC";
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Departures");
                this.mRow++;
                this.printHouseListHeader();
                this.getReservations(pStartDate, pEndDate, true, whereStr, orderByStr);

                this.mRow--;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Totals");
                this.mExcelView.setCellValue(this.mRow, 6, this.mAdults);
                this.mExcelView.setCellValue(this.mRow, 7, this.mChildren);
                this.mRow++;
                this.mCol = 1;

            }

            // The date range is passed along with the title and description so the converted
            // report carries them.
            return Converter.ConvertFromExcel(mExcelView, reportTitle, reportDescription, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the eleven column headings on the current row and sets width 15, font size 8,
        /// left alignment and a number format on each column. Because the formatting applies to
        /// whole columns, the departures call reapplies the same settings, and only the header text
        /// row is new.
        /// </summary>
        private void printHouseListHeader()
        {
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            // The first two columns get a day/month/year date format; the remaining columns use
            // "@", the text format.
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Arrival");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Departure");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Product");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Mobile");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Adults");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Children");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Group Name");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            // This heading comes from the active venue's ReservationText4 setting, so its text
            // varies by venue.
            this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.ActiveVenue.ReservationText4);
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Remarks");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFontSize(this.mCol, 8);
            this.mExcelView.setColAlignment(this.mCol, HorizontalAlignment.Left);
            this.mExcelView.setColFormat(this.mCol, "@");
            // The last heading likewise takes its text from the venue's ReservationText1 setting.
            this.mExcelView.setCellValue(this.mRow, this.mCol++, GarletorCache.ActiveVenue.ReservationText1);
            // Leaves the cursor at column 1 of the row below the headings, where the first data
            // row is written.
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Runs one query combining the fixed conditions (active flag, not a no-show, active venue,
        /// not cancelled, product set) with the caller's where and grouping fragments. Each result
        /// row is written across eleven columns, and adults and children are accumulated into the
        /// totals fields.
        /// </summary>
        private void getReservations(DateTime pDate1, DateTime pDate2, bool pIsActive, string pWhereStr, string pOrderByStr)
        {
            this.mNights = 0;
            this.mCol = 1;

            try
            {
                string selectString;
                List<DBParam> lstParams;
                DBParam param;

                // Totals are reset here, not in the caller, so the arrivals and departures totals
                // never mix.
                this.mAdults = this.mChildren = 0;
                // Only the date range is sent as parameters; booleans go in through SQLBoolean and
                // IDs and enum values are concatenated as integers. Shared table names for
                // contacts and countries are resolved through GarletorCache. Result columns are
                // read by position below, so adding or removing a selected expression shifts every
                // later index.
                selectString = "SELECT SdReservations.ReservationID,SdReservations.ProductID,SdReservations.ContactID,SdReservations.DateArrival,SdReservations.DateDepart,SdReservations.Adults,SdReservations.Child1,SdReservations.Child2,SdReservations.Child3,CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETA ELSE SdReservations.StartTime END,CASE WHEN Is24Hours=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " THEN ETD ELSE SdReservations.EndTime END,SdReservations.RateNameID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.GroupName,(SELECT TOP 1 " + GarletorCache.GetSharedTableName("SlCountries") + ".Name FROM " + GarletorCache.GetSharedTableName("SlCountries") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SlCountries") + ".CountryID = (SELECT " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) )AS Country, SdReservations.UserField1,(SELECT T.Name FROM GarletorReservationText3s T (NOLOCK) WHERE T.ReservationText3ID=SdReservations.ReservationText3ID),SdReservations.UserField3,(Select TOP 1 Postings from GarletorProducts (NOLOCK) where GarletorProducts.ProductID = SdReservations.ProductID),(case when IsConfRoom = 1 then(select remarks from SdReservations R1 where R1.Conf_ReservationID = SdReservations.Conf_ReservationID and IsConference = 1) else Remarks end),BalanceGuest AS gbalance,BalanceCompany AS cbalance,(SELECT TOP 1 (ISNULL(SdUsers.Firstname,'') + ' ' + ISNULL(SdUsers.Lastname,'')) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = SdReservations.Responsible_UserID) AS RespEmp,(SELECT TOP 1 GarletorReservationStatuses.Description FROM GarletorReservationStatuses WHERE GarletorReservationStatuses.ReservationStatusID = SdReservations.ReservationStatusID AND SdReservations.ReservationStatusID IS NOT NULL ) AS ReservationStatus, (SELECT TOP 1 Name FROM GarletorMarketCategories WHERE GarletorMarketCategories.MarketCategoryID = SdReservations.MarketCategoryID AND SdReservations.MarketCategoryID IS NOT NULL ) AS MarketCat,(SELECT TOP 1 reason.Description FROM GarletorReservationReasons AS reason WHERE reason.ReservationReasonID=SdReservations.ReservationReasonID) AS ResReason,(SELECT TOP 1 " + GarletorCache.GetSharedTableName("SdContacts") + ".EmailAddress FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID), (SELECT COUNT(*) FROM SxReservationContacts (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID NOT IN (SELECT ReservationID FROM SdReservations R (NOLOCK) WHERE R.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " OR NoShow =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ")), SdReservations.DateCreated, (SELECT TOP 1 " + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),  (SELECT " + GarletorCache.GetSharedTableName("SdContacts") + ".TelNumberCell FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID),  (Select Name FROM GarletorProducts (NOLOCK) WHERE GarletorProducts.ProductID = SdReservations.ProductID), (Select MC.Name FROM GarletorMarketCategories MC WHERE SdReservations.MarketCategoryID = MC.MarketCategoryID) FROM SdReservations (NOLOCK)  LEFT OUTER JOIN GarletorProducts (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID WHERE  SdReservations.IsActive= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsActive) + " AND SdReservations.NoShow= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatusTypes.Cancelled + " AND SdReservations.ProductID IS NOT NULL" + pWhereStr + pOrderByStr;
                lstParams = new List<DBParam>();
                param = new DBParam();
                param.Name = "@Date1";
                param.DBType = DbType.DateTime;
                // The time part is dropped, so a start of 5 March 14:30 is compared as 5 March
                // 00:00; the end date is truncated the same way.
                param.Value = pDate1.Date;
                lstParams.Add(param);
                param = new DBParam();
                param.Name = "@Date2";
                param.DBType = DbType.DateTime;
                param.Value = pDate2.Date;
                lstParams.Add(param);
                // Rows arrive in the ORDER BY order supplied by the caller, and each one takes a
                // single sheet row.
                foreach (DataRow row in HelperClass.GetDataSetTable(HelperClass.GetDataSet2(selectString, lstParams)).Rows)
                {
                    this.mExcelView.setRowWrapText(this.mRow);
                    // Dates are written as preformatted text strings rather than date values.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[3]).ToString("dd/MM/yyyy"));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetDateTime(row[4]).ToString("dd/MM/yyyy"));
                    // Index 32 is the product-name subquery, 30 the contact's first and last name,
                    // and 31 the contact's cell number.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[32]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[30]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[31]));
                    // Convert.ToInt16 throws on a database null, so a null adult or child count
                    // aborts the loop and reaches the catch below.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt16(row[5]));
                    // Children are the sum of the three child columns; for example, Child1=1,
                    // Child2=0, Child3=2 gives 3.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Convert.ToInt16(row[6]) + Convert.ToInt16(row[7]) + Convert.ToInt16(row[8]));
                    // Index 14 is GroupName, 18 is UserField3, 20 is the remarks CASE expression,
                    // and 33 is the final market-category-name subquery.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[14]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[18]));
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, Utils.SQLObjectGetString(row[20]));
                    // The postfix increment on mRow moves the cursor to the next row once the
                    // eleventh cell is written.
                    this.mExcelView.setCellValue(this.mRow++, this.mCol++, Utils.SQLObjectGetString(row[33]));
                    this.mAdults += Convert.ToInt16(row[5]);
                    this.mChildren += Convert.ToInt16(row[6]) + Convert.ToInt16(row[7]) + Convert.ToInt16(row[8]);
                    // Resetting the column here lets the next row start at column 1 again.
                    this.mCol = 1;
                }
                // This adds the extra row that the caller steps back over before writing totals.
                this.mRow++;
            }
            catch (Exception ex)
            {
                // The exception is rethrown as a plain Exception with the same message and the
                // original kept as its inner exception, so callers see the base type only.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
