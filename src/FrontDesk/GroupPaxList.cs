/*
 * Builds the Group Pax List report: for each day in a date range, one row per group with the
 * guests and reservations staying over that night, a subtotal for each day and grand totals at the
 * end. GroupPaxListReport sets up the four columns and takes its rows from GetPaxListGroupReport.
 * That method runs one SQL batch that returns a result table per day and copies every row into
 * groupPaxDetails records. It then walks those records in order, writing a subtotal and a spacer
 * row whenever the date changes. Both methods use the one ReportBuilder made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SBase;
using GarletorUtils;
using DatabaseHandlers;
using System.Data.SqlTypes;
using GarletorUtils.Structs;

namespace TorteBex.FrontDesk
{
    public class GroupPaxList
    {

        /// <summary>
        /// Made once per instance and used for the section, columns, rows and cells of every report
        /// this instance builds.
        /// </summary>
        private ReportBuilder mBuilder;
        public GroupPaxList()
        {
            this.mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// The range is inclusive at both ends and is cut to whole days before it reaches the
        /// query; the Report header receives the dates exactly as passed in.
        /// </summary>
        public Report GroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> detailedDescription = new List<string>();
            detailedDescription.Add("Group Pax List");
            detailedDescription.Add("This report generates a list of all group pax numbers associated with Stay Over Reservations, that fall within the user specified time period.");

            Report groupPaxList = new Report("Group Pax List", new List<string>(), detailedDescription, pStartDate, pEndDate);

            Report.Section section = this.mBuilder.NewSection();
            // The four columns must stay in the same order as the four cells added to every
            // detail, subtotal and totals row below: date, group, pax, room count.
            section.Columns.Add(this.mBuilder.NewColumn("Date", true, false, "", "", 0, 0, 20, ReportBuilder.HorizontalAlignment.left));
            section.Columns.Add(this.mBuilder.NewColumn("Group Name", true, false, "", "", 0, 0, 30, ReportBuilder.HorizontalAlignment.left));
            section.Columns.Add(this.mBuilder.NewColumn("Pax", true, false, "", "", 0, 0, 20, ReportBuilder.HorizontalAlignment.center));
            section.Columns.Add(this.mBuilder.NewColumn("RN", true, false, "", "", 0, 0, 200, ReportBuilder.HorizontalAlignment.center));
            section.Rows.AddRange(this.GetPaxListGroupReport(pStartDate, pEndDate));
            groupPaxList.AddSection(section);
            return groupPaxList;
        }
        /// <summary>
        /// One query row: the day, the group name, the guests of that group staying that night, and
        /// the count of its reservations.
        /// </summary>
        private struct groupPaxDetails
        {
            public DateTime CurrentDate;
            public string GroupName;
            public int Pax;
            public int RN;
        }
        private List<Report.Row> GetPaxListGroupReport(DateTime pStartdate, DateTime pEndDate)
        {
            // Left unassigned here, but all four fields are set before each Add. Add copies the
            // struct, so filling it for the next row does not change entries already in the list.
            GroupPaxList.groupPaxDetails item;
            List<GroupPaxList.groupPaxDetails> listGroups = new List<GroupPaxList.groupPaxDetails>();
            DateTime currentDate = SqlDateTime.MinValue.Value;

            int subtotalpax = 0;
            int subtotalrns = 0;
            int totalpax = 0;
            int totalrns = 0;
            bool firstrecord = true;
            List<Report.Row> rowList = new List<Report.Row>();
            // The batch steps @Date from @StartDate to @EndDate one day at a time and runs a
            // SELECT for each day, so the data set holds one table per day, in date order. A
            // reservation counts on a day when DateArrival <= day < DateDepart: a stay arriving on
            // the 1st and departing on the 3rd counts on the 1st and 2nd only. Each row groups by
            // group reservation, summing adults and children and counting reservations, and takes
            // only active, non-conference, non-no-show reservations of the active venue.
            string sqlQry = "DECLARE @Date AS DateTime " + "SET @Date = @StartDate; WHILE (@Date <= @EndDate) BEGIN SELECT @Date AS [Date],R.GroupName," + "(SELECT isnull(SUM(groupPax.Adults + groupPax.Child1 + groupPax.Child2 + groupPax.Child3),0) FROM SdReservations groupPax (NOLOCK) WHERE groupPax.Group_ReservationID = R.Group_ReservationID AND groupPax.DateDepart > @Date AND groupPax.DateArrival <= @Date AND groupPax.Group_ReservationID = R.Group_ReservationID" + " AND groupPax.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND groupPax.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() + ") AS GroupPax," + "(SELECT isnull(COUNT(groupRN.ReservationID),0) FROM SdReservations groupRN (NOLOCK) WHERE groupRN.Group_ReservationID = R.Group_ReservationID AND groupRN.DateDepart > @Date AND groupRN.DateArrival <= @Date AND groupRN.Group_ReservationID = R.Group_ReservationID" + " AND groupRN.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND groupRN.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() + ") AS GroupRN FROM SdReservations R (NOLOCK) WHERE Group_ReservationID IS NOT NULL AND R.DateDepart > @Date AND R.DateArrival<=@Date AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() + " GROUP BY R.Group_ReservationID, R.GroupName " + "SET @Date = (DATEADD(D, 1, @Date)) END";
            try
            {
                List<DBParam> sqlPar = new List<DBParam>();
                DBParam parStart = new DBParam();
                parStart.Name = "@StartDate";
                parStart.DBType = DbType.DateTime;
                // Both bounds are cut to midnight so that @Date, stepped a day at a time from
                // @StartDate, lands exactly on @EndDate and the last day is included.
                parStart.Value = pStartdate.Date;
                sqlPar.Add(parStart);
                DBParam parEnd = new DBParam();
                parEnd.Name = "@EndDate";
                parEnd.DBType = DbType.DateTime;
                parEnd.Value = pEndDate.Date;
                sqlPar.Add(parEnd);
                // Tables come in day order, so listGroups ends up grouped by date; the subtotal
                // loop below depends on that grouping.
                foreach (DataTable table in HelperClass.GetDataSet2(sqlQry, sqlPar).Tables)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        item.CurrentDate = Utils.SQLObjectGetDateTime(row[0]);
                        item.GroupName = Utils.SQLObjectGetString(row[1]);
                        // Both subqueries wrap their result in isnull(..., 0), so Convert.ToInt32
                        // always receives a number rather than DBNull.
                        item.Pax = Convert.ToInt32(row[2]);
                        item.RN = Convert.ToInt32(row[3]);
                        listGroups.Add(item);
                    }
                }
                HelperClass.GetDataSetTable(HelperClass.GetDataSet2(sqlQry, sqlPar));
                foreach (GroupPaxList.groupPaxDetails grpLstRecord in listGroups)
                {
                    // A change of date closes the previous day's block. currentDate starts at the
                    // SQL minimum date, so the first record always counts as a change.
                    if (grpLstRecord.CurrentDate != currentDate)
                    {
                        if (!firstrecord)
                        {

                            // Closes the previous day. currentDate still holds that day here
                            // because it is only updated further down, after the subtotal has been
                            // written. Example: groups with 4 pax and 2 rooms and with 3 pax and 1
                            // room on one day give a subtotal row of 7 and 3.
                            Report.Row subtotalRow = this.mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);

                            subtotalRow.Cells.Add(this.mBuilder.NewCell(currentDate.ToString("dd/MM/yyyy"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            subtotalRow.Cells.Add(this.mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            subtotalRow.Cells.Add(this.mBuilder.NewCell(subtotalpax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));
                            subtotalRow.Cells.Add(this.mBuilder.NewCell(subtotalrns.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));

                            rowList.Add(subtotalRow);

                            Report.Row spacerRow = this.mBuilder.NewEmptyRow(4);
                            rowList.Add(spacerRow);
                        }
                        else
                            firstrecord = false;
                        // The counters are reset only after the subtotal has used them, so each
                        // subtotal covers just its own day's rows.
                        currentDate = grpLstRecord.CurrentDate;
                        subtotalpax = 0;
                        subtotalrns = 0;
                    }

                    Report.Row row = this.mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);

                    // The grand totals add every row across all days, so they equal the sum of the
                    // daily subtotals.
                    totalpax = totalpax + grpLstRecord.Pax;
                    subtotalpax = subtotalpax + grpLstRecord.Pax;
                    totalrns = totalrns + grpLstRecord.RN;
                    subtotalrns = subtotalrns + grpLstRecord.RN;

                    row.Cells.Add(this.mBuilder.NewCell(grpLstRecord.CurrentDate.ToString("dd/MM/yyyy"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    row.Cells.Add(this.mBuilder.NewCell(grpLstRecord.GroupName, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    row.Cells.Add(this.mBuilder.NewCell(grpLstRecord.Pax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));
                    row.Cells.Add(this.mBuilder.NewCell(grpLstRecord.RN.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));

                    rowList.Add(row);

                }
                // The loop only writes a subtotal when the date changes, so the last day's
                // subtotal is written here, when there were any rows.
                if (!firstrecord)
                {
                    Report.Row subtotalRow = this.mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);

                    subtotalRow.Cells.Add(this.mBuilder.NewCell(currentDate.ToString("dd/MM/yyyy"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    subtotalRow.Cells.Add(this.mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    subtotalRow.Cells.Add(this.mBuilder.NewCell(subtotalpax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));
                    subtotalRow.Cells.Add(this.mBuilder.NewCell(subtotalrns.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));

                    rowList.Add(subtotalRow);

                    Report.Row spacerRow = this.mBuilder.NewEmptyRow(4);
                    rowList.Add(spacerRow);
                }

                // This row is always added. With no data it is the only row, showing 0 and 0.
                Report.Row totalsRow = this.mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);

                totalsRow.Cells.Add(this.mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                totalsRow.Cells.Add(this.mBuilder.NewCell("Totals :", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                totalsRow.Cells.Add(this.mBuilder.NewCell(totalpax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));
                totalsRow.Cells.Add(this.mBuilder.NewCell(totalrns.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.center));

                rowList.Add(totalsRow);
            }
            catch (Exception ex)
            {
                // Errors are logged and raised, so no partial list is shown as the report.
                Utils.WriteLog(ex, Utils.LogType.Error);
                throw new Exception(ex.Message, ex);
            }
            return rowList;
        }
    }
}
