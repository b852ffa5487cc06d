/*
 * Builds a two-section spreadsheet report of reservations for a date range and converts it into a
 * Report: first a bookings list, then, after one blank row, a cancellations list.
 * BookingsAndCancellationsReport creates a fresh sheet and writes the bookings title and column
 * titles. BookingsCancellations then runs two parameterised SQL queries and writes one sheet row
 * per booking and per cancellation that has a reason. Placement on the sheet lives in shared
 * fields: mRow tracks the bookings section, and mCancelledRow is seeded from mRow only after every
 * booking row is written, so the header and data steps must run in that order. The pFilter flag
 * decides whether both lists are filtered and sorted by arrival date or by creation and
 * cancellation dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SBase;
using System.Windows.Forms;
using TorteBex.ReportConverter;
using System.Data;
using System.Drawing;
using ClosedXML.Excel;
using GarletorUtils;
using GarletorUtils.Structs;
using DatabaseHandlers;
using static SBase.Utils;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// Keeps per-report sheet state in instance fields, so two reports built at the same time on
    /// one instance would share mExcelView, mRow and mCol. Each call to
    /// BookingsAndCancellationsReport replaces the sheet and resets the bookings row.
    /// </summary>
    public class BookingsAndCancellations
    {
        /// <summary>
        /// Sheet the whole report is written into. It is replaced on each report call and handed to
        /// Converter.ConvertFromExcel once both sections are written.
        /// </summary>
        ClosedXML mExcelView;

        /// <summary>
        /// Current 1-based column. Every writer resets it to 1 at the start of a row and
        /// post-increments it after each cell, so the order of calls in the code fixes the column
        /// layout.
        /// </summary>
        int mCol;
        /// <summary>
        /// Row cursor of the bookings section. The title is on row 1, the column titles on row 2
        /// and data from row 3; after the loop it ends one past the last booking row.
        /// </summary>
        int mRow;
        /// <summary>
        /// Row cursor of the cancellations section. It is set from mRow after the bookings loop, so
        /// the cancellations header always follows the last booking row.
        /// </summary>
        int mCancelledRow;

        /// <summary>
        /// Both dates are taken as whole days, and pFilter true switches both queries to
        /// arrival-date filtering and ordering. Returns the Report converted from the finished
        /// sheet, together with the single description line below.
        /// </summary>
        public Report BookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            string lReportName;
            List<string> lOptionsChosen = new List<string>();

            lReportName = "Bookings And Cancellations";

            // Single description line, passed unchanged to the converter with the report.
            lOptionsChosen.Add("This report generates a list of all newly created and cancelled reservations " +
                               "where the reservation created or cancelled date falls between the user specified time period. " +
                               "Start & End dates are inclusive");

            // A new sheet is created for each call, and mRow starts again above its first row;
            // mCancelledRow is set from mRow as the sections are written.
            mExcelView = new ClosedXML("Bookings And Cancellations");
            mRow = 0;

            // The header must come first: it leaves mRow on the column-title row, and
            // BookingsCancellations steps past that row before writing data.
            printBookingsHeaderInfo();
            BookingsCancellations(pStartDate, pEndDate, pFilter);
            // Conversion runs after both sections are written. The start and end dates reach the
            // converter as given, not widened to whole days as they are in the queries.
            return Converter.ConvertFromExcel(mExcelView, lReportName, lOptionsChosen, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes the bookings title cell (bold, thin black border) and 17 column titles, in the
        /// exact order the bookings loop fills them. Each title also sets its column width.
        /// Arrival, Departure and Date Created get a dd/MM/yyyy column format.
        /// </summary>
        private void printBookingsHeaderInfo()
        {
            mCol = 1;
            // mRow starts at 0 on each call, so the title lands on row 1 and the column titles on
            // row 2.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellBordersThin(mRow, mCol, Color.Black);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Bookings");
            mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
            // The column titles go on the next row, and mRow is left pointing at it. The caller
            // increments it before writing the first booking.
            mRow++;

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Arrival");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Departure");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            // Adults and Children are the only centred columns, matching the centred counts
            // written per booking row.
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol, "Adults");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol, "Children");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest Balance");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Company Balance");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Username");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Business Source");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Date Created");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            // Accommodation Value, BN, Conference Value and Extras Value are columns 14 to 17. The
            // values the loop puts in columns 14 and 17 depend on the reservation's active flag.
            mExcelView.setCellValue(mRow, mCol, "Accommodation Value");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "BN");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Conference Value");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Extras Value");
            mExcelView.setCellAlignment(mRow, mCol++, HorizontalAlignment.Left);

            // Sets mCancelledRow to the column-title row. BookingsCancellations overwrites it
            // after the bookings loop, so this value does not decide where the cancellations
            // section goes.
            mCancelledRow = mRow;
        }

        /// <summary>
        /// Runs the bookings and cancellations queries, then writes one row per booking result and
        /// one per cancellation whose cancel reason is not empty. Both SQL strings are built by
        /// concatenation, with shared table names and product-type enum values inlined, while the
        /// dates go through DBParam parameters. Result columns are read by position, so the SELECT
        /// list order must stay in step with the lRow indexes used in the loops.
        /// </summary>
        private void BookingsCancellations(DateTime pStartDate, DateTime pEndDate, bool pFilter)
        {
            string lTableGuests = "";
            // The contacts and accounts table names are looked up at run time and pasted into the
            // SQL, so the subqueries read whichever table names the cache returns.
            lTableGuests = GarletorCache.GetSharedTableName("SdContacts");
            // Positions read by the bookings loop: 0 id, 1 product description, 2 and 3 arrival
            // and departure, 4 guest surname, 5 adults, 6 children total, 7 account name, 8
            // uncancelled total with no AccountID, 9 uncancelled total with an AccountID, 10 name
            // of the Cancel_UserID user, 11 referral name, 12 created, 13 cancel date, 14 cancel
            // reason, 15 uncancelled accommodation total, 16 days times people, 17 cancelled
            // accommodation tied to the cancel reason, 18 IsActive, 19 conference total, 20
            // cancelled accommodation on the linked conference reservation, 21 and 22 uncancelled
            // and cancelled additions.
            string lSql = "SELECT SdReservations.ReservationID,(SELECT Description from GarletorProducts (NOLOCK) where ProductID = SdReservations.ProductID) as Description,SdReservations.DateArrival,SdReservations.DateDepart,(SELECT ISNULL(" + lTableGuests + ".Lastname,'') FROM " +
                       lTableGuests + " (NOLOCK) WHERE " +
                       lTableGuests + ".Contactid=SdReservations.ContactID) AS guest,SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,(SELECT " +
                       GarletorCache.GetSharedTableName("SdAccounts")  + ".Name FROM " +
                       GarletorCache.GetSharedTableName("SdAccounts")  + " (NOLOCK) WHERE " +
                       GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS account,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp,(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS username,GarletorReferals.Name,SdReservations.DateCreated,CancelDate,CancelReason,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NULL AND T.ReservationID = SdReservations.ReservationID AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType = " + (int)GarletorProductType.ProductTypes.PT_ACCOMM + ")))),(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) FROM SdReservations AS BNResers (NOLOCK) WHERE BNResers.ReservationID=SdReservations.ReservationID),(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType = " + (int)GarletorProductType.ProductTypes.PT_ACCOMM + ")))) ,SdReservations.IsActive ,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE T.ReservationID = SdReservations.ReservationID AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN(SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType= " + (int)GarletorProductType.ProductTypes.PT_CONFERENCE + ")))) ,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE T.ReservationID = SdReservations.Conf_ReservationID AND T.ProductID = SdReservations.ProductID AND T.Cancel_TransactionID IS NOT NULL AND SdReservations.IsConfRoom = 0 AND SdReservations.IsConference = 0  AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN(SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType= " + (int)GarletorProductType.ProductTypes.PT_ACCOMM + ")))),(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NULL AND T.ReservationID = SdReservations.ReservationID AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType = " + (int)GarletorProductType.ProductTypes.PT_ADDITIONS + ")))),(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType = " + (int)GarletorProductType.ProductTypes.PT_ADDITIONS + ")))) FROM SdReservations (NOLOCK) INNER JOIN GarletorReferals (NOLOCK) ON GarletorReferals.ReferalID=SdReservations.ReferalID WHERE ";

            // pFilter true filters bookings by arrival date, otherwise by creation date. The
            // reservation's active flag is not part of this filter, so cancelled reservations can
            // also be listed as bookings.
            if (pFilter)
            {
                lSql += "SdReservations.DateArrival>=@StartDate AND SdReservations.DateArrival<=@EndDate";
            }
            else
            {
                lSql += "SdReservations.DateCreated>=@StartDate AND SdReservations.DateCreated<=@EndDate";
            }

            // No-shows, conference-room reservations and closed reservations are left out.
            // SQLBoolean supplies the database's literal for false.
            lSql += " AND SdReservations.NoShow =" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.IsConfRoom =" + DatabaseHandler.SQLBoolean(false) +
                    " AND SdReservations.ReservationStatusID !=" + (int)GarletorConstants.ReservationStatus.RESERVATION_CLOSED;
            // The sort key follows the same date column the filter used.
            if (pFilter)
            {
                lSql += " ORDER BY SdReservations.DateArrival ASC";
            }
            else
            {
                lSql += " ORDER BY SdReservations.DateCreated ASC";
            }

            // Bookings sql parameters
            List<DBParam> lBookingParameters = new List<DBParam>();
            DBParam lP = new DBParam();

            lP.Name = "@StartDate";
            lP.DBType = DbType.DateTime;
            // The time of day is dropped, so the range opens at midnight of the start day.
            lP.Value = pStartDate.Date;
            lBookingParameters.Add(lP);
            lP = new DBParam();

            lP.Name = "@EndDate";
            lP.DBType = DbType.DateTime;
            // The end is widened to 23:59:59 on its own day so the last day is covered. For
            // example, an end of 31 March 14:00 becomes 31 March 23:59:59.
            lP.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            lBookingParameters.Add(lP);
             
            // The query runs before the try block, so a database error propagates as thrown,
            // without the rewrapping below.
            System.Data.DataTable lBookings = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lSql, lBookingParameters));

            // Cancelled bookings sql
            string lCancellationsSql = "";

            // The cancelled-transaction subqueries link transactions to a cancellation by reason
            // text. Either the transaction's change reason equals the reservation's cancel reason,
            // or the texts are the system auto-cancel pair. That pair's wording differs between
            // the transaction and the reservation, so an equality test alone would miss it, hence
            // the separate OR branch.
            lTableGuests = GarletorCache.GetSharedTableName("SdContacts");
            // Positions 0 to 14 match the bookings query. After that come: 15 cancelled
            // accommodation tied to the cancel reason, 16 days times people, 17 cancelled
            // conference under 'Conference Cancelled' or auto-cancel, 18 cancelled accommodation
            // on the linked conference reservation, 19 cancelled additions tied to the cancel
            // reason, and 20 cancelled additions under 'Conference Cancelled' or auto-cancel.
            lCancellationsSql = "SELECT SdReservations.ReservationID,(SELECT Description from GarletorProducts (NOLOCK) where ProductID = SdReservations.ProductID) as Description,SdReservations.DateArrival,SdReservations.DateDepart,(SELECT ISNULL(" + lTableGuests + ".Lastname,'') FROM " +
                    lTableGuests + " (NOLOCK) WHERE " +
                    lTableGuests + ".Contactid=SdReservations.ContactID) AS guest,SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) AS children,(SELECT " +
                    GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " +
                    GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " +
                    GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdReservations.Other_AccountID) AS account,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NULL) AS guest,(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID IS NOT NULL) AS comp,(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) AS username,GarletorReferals.Name,SdReservations.DateCreated,CancelDate,CancelReason,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType =" + (int)GarletorProductType.ProductTypes.PT_ACCOMM + ")))),(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * (BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) FROM SdReservations AS BNResers (NOLOCK) WHERE BNResers.ReservationID=SdReservations.ReservationID) ,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND((T.ChangeReason = 'Conference Cancelled') OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN(SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType =" + (int)GarletorProductType.ProductTypes.PT_CONFERENCE + ")))) ,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE T.ReservationID = SdReservations.Conf_ReservationID AND T.ProductID = SdReservations.ProductID AND T.Cancel_TransactionID IS NOT NULL AND SdReservations.IsConfRoom = 0 AND SdReservations.IsConference = 0  AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN(SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType= " + (int)GarletorProductType.ProductTypes.PT_ACCOMM + ")))),(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND ((T.ChangeReason = SdReservations.CancelReason) OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType =" + (int)GarletorProductType.ProductTypes.PT_ADDITIONS + ")))) ,(SELECT SUM(T.Amount) FROM SdTransactions T WHERE Cancel_TransactionID IS NOT NULL AND T.ReservationID = SdReservations.ReservationID AND((T.ChangeReason = 'Conference Cancelled') OR(T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) AND(((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = T.ProductID) IN(SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType =" + (int)GarletorProductType.ProductTypes.PT_ADDITIONS + ")))) FROM SdReservations (NOLOCK) INNER JOIN GarletorReferals (NOLOCK) ON GarletorReferals.ReferalID=SdReservations.ReferalID WHERE ";

            // pFilter true again filters by arrival date, otherwise by cancel date. With the flag
            // off, a reservation created before the range but cancelled inside it appears here and
            // not among the bookings.
            if (pFilter)
            {
                lCancellationsSql += "SdReservations.DateArrival>=@Start AND SdReservations.DateArrival<=@End";
            }
            else
            {
                lCancellationsSql += "SdReservations.CancelDate>=@Start AND SdReservations.CancelDate<=@End";
            }

            // Only inactive reservations count as cancellations, with the same no-show,
            // conference-room and closed-status exclusions as the bookings.
            lCancellationsSql += " AND SdReservations.IsActive =" + DatabaseHandler.SQLBoolean(false) +
                     " AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) +
                     " AND SdReservations.IsConfRoom =" + DatabaseHandler.SQLBoolean(false) +
                     " AND SdReservations.ReservationStatusID !=" + (int)GarletorConstants.ReservationStatus.RESERVATION_CLOSED;

            if (pFilter)
            {
                lCancellationsSql += " ORDER BY SdReservations.DateArrival ASC";
            }
            else
            {
                lCancellationsSql += " ORDER BY SdReservations.CancelDate ASC";
            }

            List<DBParam> lCancellationParameters = new List<DBParam>();
            DBParam lP2 = new DBParam();

            // These parameter names (@Start, @End) differ from the bookings query's names, so each
            // SQL string must be paired with its own parameter list.
            lP2.Name = "@Start";
            lP2.DBType = DbType.DateTime;
            lP2.Value = pStartDate.Date;
            lCancellationParameters.Add(lP2);
            lP2 = new DBParam();

            lP2.Name = "@End";
            lP2.DBType = DbType.DateTime;
            // Same whole-day widening as the bookings end date.
            lP2.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            lCancellationParameters.Add(lP2);

            System.Data.DataTable lCancellations = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(lCancellationsSql, lCancellationParameters));

            // Any exception while writing rows is rethrown as a new System.Exception carrying the
            // same message, with the original as InnerException. Callers therefore see the base
            // type, not the original exception type.
            try
            {
                // Steps off the column-title row: with the titles on row 2, the first booking
                // lands on row 3.
                mRow++;
                foreach (System.Data.DataRow lRow in lBookings.Rows)
                {
                    mCol = 1;
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    // Cells are written left to right in header order. Inserting or removing a
                    // cell here shifts every later column, so the change must be mirrored in
                    // printBookingsHeaderInfo.
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetId((lRow[0])));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString((lRow[1])));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    // Arrival and departure are written as DateTime.ToString text, which uses the
                    // current culture's format.
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(lRow[2]).ToString());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(lRow[3]).ToString());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(lRow[4]));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetId(lRow[5]));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetId(lRow[6]));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    // Booked By shows the account name, or the word Guest when the name comes back
                    // empty.
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(lRow[7]) != "" ? SQLObjectGetString(lRow[7]) : "Guest");
                    // The guest and company balances, in columns 9 and 10, get the sheet's
                    // currency format and right alignment.
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[8]));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[9]));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    // Username comes from the reservation's Cancel_UserID lookup.
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(lRow[10]));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetString(lRow[11]));
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    // Date Created also gets a per-cell dd/MM/yyyy format, on top of the column
                    // format set in the header.
                    mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDateTime(lRow[12]).ToString());
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);

                    // Accommodation Value takes the first case that applies. If lRow[20]
                    // (cancelled accommodation on the linked conference reservation) is nonzero,
                    // it is used. Otherwise an active reservation uses lRow[15] (uncancelled
                    // accommodation total), and an inactive one uses lRow[17] (cancelled
                    // accommodation tied to its cancel reason). Example: with [20]=0, an active
                    // row with [15]=1200 shows 1200; the same row inactive with [17]=800 shows
                    // 800.
                    if (SQLObjectGetDecimal(lRow[20]) != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[20]));
                    }
                    else if (SQLGetObjectBoolean(lRow[18]) == true)
                    {
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[15]));
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[17]));
                    }

                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    // BN, column 15, is the day count from arrival to departure times adults plus
                    // the three child counts. For example, 3 days with 2 adults and 1 child gives
                    // 9.
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetId(lRow[16]));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                    // Conference Value, lRow[19], sums conference-type transactions whether or not
                    // they are cancelled.
                    mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[19]));
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                    // Extras Value uses uncancelled additions (lRow[21]) for an active reservation
                    // and cancelled additions (lRow[22]) otherwise, keyed on the same IsActive
                    // flag as the accommodation choice.
                    if (SQLGetObjectBoolean(lRow[18]) == true)
                    {
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[21]));
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, SQLObjectGetDecimal(lRow[22]));
                    }
                    // After the loop mRow is one past the last booking; with no bookings it stays
                    // on row 3.
                    mRow++;
                }

                // Cancellations start from the row after the last booking, and the header method
                // increments before writing, which leaves that row blank. With two bookings on
                // rows 3 and 4: row 5 is blank, the title is on 6, the column titles on 7 and the
                // first cancellation on 8.
                mCancelledRow = mRow;
                printCancelledBookingsHeaderInfo();
                // The header method leaves mCancelledRow on the column-title row, so this steps
                // past it to the first data row.
                mCancelledRow++;
                foreach (System.Data.DataRow lRow in lCancellations.Rows)
                {
                    // Rows with an empty cancel reason are skipped entirely and use no sheet row.
                    if (SQLObjectGetString(lRow[14]) != "")
                    {
                        mCol = 1;
                        // The first ten cells match the bookings layout. From column 11 the order
                        // differs (Username, Date Cancelled, Reason, Business Source, Date
                        // Created), so a field can sit in a different column than in the bookings
                        // section; Business Source is column 12 there and 14 here.
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetId((lRow[0])));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetString((lRow[1])));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDateTime(lRow[2]).ToString());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDateTime(lRow[3]).ToString());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetString(lRow[4]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Center);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetId(lRow[5]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Center);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetId(lRow[6]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetString(lRow[7]) != "" ? SQLObjectGetString(lRow[7]) : "Guest");
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[8]));
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[9]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetString(lRow[10]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        // Date Cancelled comes from lRow[13] and, like the other dates, is written
                        // as text.
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDateTime(lRow[13]).ToString());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetString(lRow[14]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetString(lRow[11]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellFormat(mCancelledRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDateTime(lRow[12]).ToString());
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);

                        // Accommodation Value uses lRow[18] (cancelled accommodation on the linked
                        // conference reservation) when nonzero, otherwise lRow[15] (cancelled
                        // accommodation tied to the cancel reason). For example, [18]=0 and
                        // [15]=900 gives 900.
                        if (SQLObjectGetDecimal(lRow[18]) != 0)
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[18]));
                        }
                        else
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[15]));
                        }

                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        // Column 17 here is Conference Value, from lRow[17]. In the bookings
                        // section it comes after BN; this section puts it before BN to match its
                        // own header.
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[17]));
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        // BN, column 18, is computed as in the bookings section: the day count
                        // times the head count.
                        mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetId(lRow[16]));
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        // Extras Value prefers additions cancelled under 'Conference Cancelled' or
                        // auto-cancel (lRow[20]) when nonzero, and otherwise uses those tied to
                        // the reservation's cancel reason (lRow[19]).
                        if (SQLObjectGetDecimal(lRow[20]) != 0)
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[20]));
                        }
                        else
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, SQLObjectGetDecimal(lRow[19]));
                        }
                        // Advanced only for rows that were written, so skipped cancellations leave
                        // no gaps.
                        mCancelledRow++;
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes the Cancellations title and 19 column titles, in the order the cancellations loop
        /// fills them. It first increments mCancelledRow, which leaves the row it was given blank,
        /// and it ends with mCancelledRow on the column-title row. It calls setColWidth on columns
        /// 1 to 19, of which 1 to 17 were already sized by the bookings header.
        /// </summary>
        private void printCancelledBookingsHeaderInfo()
        {
            mCol = 1;
            mCancelledRow++;
            // The border uses a literal column 1, which is the same cell as mCol at this point.
            mExcelView.setCellBordersThin(mCancelledRow, 1, Color.Black);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Cancellations");
            mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
            mCancelledRow++;

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Folio");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Room Description");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Arrival");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Departure");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Guest");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol, "Adults");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol, "Children");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Booked By");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Guest Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Company Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Username");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Date Cancelled, column 12, gets the dd/MM/yyyy column format like Arrival and
            // Departure; Date Created, column 15, gets no column format in this header.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol, "Date Cancelled");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Reason");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Business Source");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Date Created");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Accommodation Value, Conference Value, BN and Extras Value are columns 16 to 19.
            // This order differs from the bookings header, where BN sits between accommodation and
            // conference.
            mExcelView.setCellValue(mCancelledRow, mCol, "Accommodation Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Conference Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "BN");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol, "Extras Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++, HorizontalAlignment.Left);
        }
    }
}
