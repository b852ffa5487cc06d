/*
 * Exports stored guest online comments for a date range into a spreadsheet and converts the result
 * to a Report. GuestOnlineCommentsReport creates the ClosedXML sheet and sets the shared row and
 * column cursors to 1. guestOnlineComments then writes a header row and one row per comment,
 * newest first. The sheet and cursors are fields, so guestOnlineComments relies on that setup
 * having been done first.
 */
using SBase;
using GarletorUtils;
using GarletorUtils.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace TorteBex.FrontDesk
{
    public class GuestOnlineComments
    {
        ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by both methods; after writing, mRow is one past the last row used.
        /// </summary>
        int mCol, mRow;

        /// <summary>
        /// Writes five header cells in mRow, each column left-aligned text with its width, then the
        /// data rows from the next row down.
        /// </summary>
        private void guestOnlineComments(DateTime pStartDate, DateTime pEndDate)
        {
            mCol = 1;
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Created Date");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Guest Name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Folio #");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 10);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Room");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Comments");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 100);
            mCol++;
            mRow++;

            // Both bounds are inclusive and keep their time of day, so an end date at midnight
            // leaves out the rest of that day. The guest name joins first and last name through
            // ISNULL, so a missing part becomes an empty string.
            string sqlStr = "SELECT " +
                " G.DateCreated, " +
                " (SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS C (NOLOCK) WHERE G.ContactID=C.ContactID) AS GuestName, " +
                " G.ReservationID, " +
                " (SELECT P.Name + ' - ' + P.Description FROM GarletorProducts AS P (NOLOCK) WHERE Res.ProductID=P.ProductID) AS Room, G.Comments " +
                " FROM GuestOnlineComments AS G WITH (NOLOCK) " +
                " INNER JOIN SdReservations AS Res WITH (NOLOCK) ON G.ReservationID=Res.ReservationID " +
                " WHERE G.DateCreated>=@StartDate AND G.DateCreated<=@EndDate " +
                " ORDER BY G.DateCreated DESC, G.ReservationID DESC";
            List<DBParam> sqlPar = new List<DBParam>();
            DBParam par;
            par = new DBParam(); par.Name = "@StartDate"; par.DBType = DbType.DateTime; par.Value = pStartDate;
            sqlPar.Add(par);
            par = new DBParam(); par.Name = "@EndDate"; par.DBType = DbType.DateTime; par.Value = pEndDate;
            sqlPar.Add(par);
            DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlStr, sqlPar));
            // With no table or no rows, the sheet keeps only the header row.
            if (table != null && (table.Rows.Count > 0))
            {
                foreach (DataRow row in table.Rows)
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(row[0]));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[1]));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(row[2]));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(row[3]));
                    // The last column does not advance mCol; it is set back to 1 at the start of
                    // the next row.
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(row[4]));
                    // Wraps the text in this row, and the post-increment then moves the cursor to
                    // the next row.
                    mExcelView.setRowWrapText(mRow++);
                }
            }
        }

        public Report GuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            string reportTitle = "GOS - Service Requests";
            List<string> detailedDescription = new List<string>();

            detailedDescription.Add("GOS - Service Requests");
            detailedDescription.Add("This report lists all service requests by guests from the 'Guest Online' Website, between a user specified time period.");

            // Create Excel File
            mExcelView = new ClosedXML(reportTitle);
            mCol = 1;
            mRow = 1;
            guestOnlineComments(pStartDate, pEndDate);
            // End Excel File

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportTitle, detailedDescription, pStartDate, pEndDate);
        }
    }
}
