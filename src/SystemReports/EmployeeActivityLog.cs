/*
 * Builds a tabular employee activity report for a date range. The public method turns the resource
 * ID text into a number, asks GarletorActivityLog for the matching activities, and hands them to a
 * private method that turns them into rows. The one ReportBuilder held by each instance creates
 * the section, its five columns and every row and cell, so the cell order in each row must follow
 * the column order set up in the public method. Rows come out grouped under eleven fixed category
 * headings, with either every category's activities filled in or only those of one chosen
 * category.
 */
using System;
using System.Collections.Generic;
using DatabaseHandlers;
using GarletorUtils.Statics;
using GarletorUtils;
using GarletorUtils.Structs;

namespace TorteBex.SystemReports
{
    /// <summary>
    /// Holds no report data of its own besides the builder; each call to the public method creates
    /// and returns a new Report.
    /// </summary>
    public class EmployeeActivityLog
    {
        #region Class and Global Vars

        /// <summary>
        /// Pairs a numeric activity category code with the heading text printed above that
        /// category's rows. Because it is a struct, adding it to the list stores a copy, so reusing
        /// one local variable for every entry leaves earlier entries unchanged.
        /// </summary>
        private struct Category
        {
            public int ID;
            public string Name;
        }

        /// <summary>
        /// Single factory used for every section, column, row and cell this instance produces; it
        /// is created once in the constructor and shared by both methods.
        /// </summary>
        private ReportBuilder mBuilder;

        #endregion Class and Global Vars

        #region Class Methods

        public EmployeeActivityLog()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// pIncludeDates is passed unchanged to the activity lookup. pSelectedCategory is -1 for
        /// all categories, or one category code to show only that category's activities.
        /// </summary>
        public Report EmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, String pResID, Boolean pIncludeDates, int pSelectedCategory)
        {
            // -1 is the value used whenever no usable number can be read from pResID, and it is
            // passed to the lookup as is.
            int resID = -1;
            try
            {
                // Null or empty text skips the conversion and keeps -1. For example, "42" gives
                // 42, while "abc" makes Convert.ToInt32 throw a FormatException that the catch
                // turns into -1.
                if (!(String.IsNullOrEmpty(pResID)))
                    resID = Convert.ToInt32(pResID);
            }
            catch
            {
                // Any conversion failure lands here, including text too large for an int (an
                // OverflowException), so the report still runs with -1 instead of throwing.
                resID = -1;
            }

            // These three strings go to the Report as subtitles, in this order, under the fixed
            // title.
            List<String> subTitles = new List<String>();
            subTitles.Add("Employee Activity Log");
            subTitles.Add("Generates a log of all active employee(s) activities for user specified dates.");
            subTitles.Add("Log is divided into the categories: Reservation, System, Transaction, Conference & Stock.");
            // The second argument is a new empty list, and the date range is passed through so the
            // report carries the same dates used for the lookup.
            Report rReport = new Report("Employee Activity Log", new List<string>(), subTitles, pStartDate, pEndDate);

            // Everything goes into one section; grouping by category is done with heading rows
            // inside it, not with extra sections.
            Report.Section rSection = mBuilder.NewSection();
            // Column order is Username, Activity Date, Reference, Category, Description; every row
            // built in EmployeeLogReport adds exactly five cells in this order.
            rSection.Columns.Add(mBuilder.NewColumn("Username", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            rSection.Columns.Add(mBuilder.NewColumn("Activity Date", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            rSection.Columns.Add(mBuilder.NewColumn("Reference", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            rSection.Columns.Add(mBuilder.NewColumn("Category", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            rSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            // The activities are fetched with an empty string as the fourth argument and turned
            // into rows in one step. Whatever order GetActivities returns is kept within each
            // category.
            rSection.Rows.AddRange(this.EmployeeLogReport(GarletorActivityLog.GetActivities(pStartDate, pEndDate, resID, "", pIncludeDates), pSelectedCategory));
            rReport.AddSection(rSection);
            return rReport;
        }
        /// <summary>
        /// Returns heading and detail rows for the given activities. On null input it returns an
        /// empty list; on an empty list it still returns the eleven heading rows with nothing under
        /// them.
        /// </summary>
        private List<Report.Row> EmployeeLogReport(List<ActivityDetails> pActivities, int pSelectedCategory)
        {
            List<Report.Row> rRows = new List<Report.Row>();
            // Returning here leaves the section with its columns but no rows at all, not even
            // headings.
            if (pActivities == null)
                return rRows;

            // The order entries are added in is the order headings appear in the report, not
            // numeric code order: Contact (4) comes first and Invoice (5) comes eighth.
            List<Category> categories  = new List<Category>();
            Category category;

            category                    = new Category();
            category.ID                 = 4;
            category.Name               = "Contact";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 6;
            category.Name               = "POS";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 1;
            category.Name               = "Reservation";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 2;
            category.Name               = "System";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 3;
            category.Name               = "Transaction";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 7;
            category.Name               = "Conference";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 8;
            category.Name               = "Stock";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 5;
            category.Name               = "Invoice";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 9;
            category.Name               = "Rates";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 10;
            category.Name               = "Account";
            categories.Add(category);

            category                    = new Category();
            category.ID                 = 11;
            category.Name               = "Reviews";
            categories.Add(category);

            // -1 selects the unfiltered branch; any other value, whether or not it is a listed
            // code, goes to the filtered branch.
            if (pSelectedCategory == -1)
            {
                foreach (Category cat in categories)
                {
                    // Heading rows pass true as the third argument, where detail rows pass false;
                    // the last argument, 30, is the same for both kinds.
                    Report.Row rRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);
                    rRow.Cells.Add(mBuilder.NewCell(cat.Name, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    // The four empty cells pad the heading row out to the five section columns,
                    // with the category name under Username.
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRows.Add(rRow);

                    // The whole activity list is scanned once for each of the eleven categories,
                    // so each activity is looked at eleven times. The one heading whose code
                    // matches picks it up.
                    foreach (ActivityDetails activity in pActivities)
                    {
                        // Every code in the list is positive, so the first test is true for each
                        // heading and the choice rests on the equality check below.
                        if (cat.ID >= 0 || activity.Category <= 0)
                        {
                            // An activity whose Category is not one of the eleven codes, for
                            // example 0 or 12, matches no heading and does not appear in the
                            // report.
                            if (activity.Category == cat.ID)
                            {
                                rRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                                rRow.Cells.Add(mBuilder.NewCell(activity.UserName, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Day and month are two-digit and time uses the 24-hour clock. The
                                // '/' characters are replaced by the current culture's date
                                // separator.
                                rRow.Cells.Add(mBuilder.NewCell(activity.ActionDate.ToString("dd/MM/yyyy HH:mm:ss"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Reference is blank when Tag is zero or negative, and shows Tag's
                                // number otherwise.
                                rRow.Cells.Add(mBuilder.NewCell(activity.Tag > 0 ? activity.Tag.ToString() : "", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                                // The Category cell text comes from the same code as the heading,
                                // so it repeats the heading name the row sits under.
                                if (activity.Category == 6) // POS
                                    rRow.Cells.Add(mBuilder.NewCell("POS", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 1) // Reservation
                                    rRow.Cells.Add(mBuilder.NewCell("Reservation", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 2) // System
                                    rRow.Cells.Add(mBuilder.NewCell("System", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 3) // Transation
                                    rRow.Cells.Add(mBuilder.NewCell("Transaction", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 4) // Contact
                                    rRow.Cells.Add(mBuilder.NewCell("Contact", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 7) // Conference
                                    rRow.Cells.Add(mBuilder.NewCell("Conference", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 8) // Stock
                                    rRow.Cells.Add(mBuilder.NewCell("Stock", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 5) // Invoice
                                    rRow.Cells.Add(mBuilder.NewCell("Invoice", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 9) // Rates
                                    rRow.Cells.Add(mBuilder.NewCell("Rates", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 10) // Account
                                    rRow.Cells.Add(mBuilder.NewCell("Account", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 11) // Reviews
                                    rRow.Cells.Add(mBuilder.NewCell("Reviews", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else
                                    rRow.Cells.Add(mBuilder.NewCell("Unknown", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                                // Description fills the fifth cell, completing the five-column
                                // layout, before the detail row goes under its heading.
                                rRow.Cells.Add(mBuilder.NewCell(activity.Description, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                rRows.Add(rRow);
                            }
                        }
                    }
                }
            }
            else
            {
                // Headings are still written for all eleven categories here, so the report keeps
                // its full layout even when only one category has detail rows.
                foreach (Category cat in categories)
                {
                    // Same heading row as in the unfiltered branch: category name plus four blank
                    // cells.
                    Report.Row rRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);
                    rRow.Cells.Add(mBuilder.NewCell(cat.Name, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                    rRows.Add(rRow);

                    // As above, the full list is scanned once per heading, but rows are added only
                    // under the selected heading.
                    foreach (ActivityDetails activity in pActivities)
                    {
                        if (cat.ID >= 0 || activity.Category <= 0)
                        {
                            // Both conditions must hold. With pSelectedCategory 3, only activities
                            // with code 3 appear, under the Transaction heading, and the other ten
                            // headings stay empty. A value matching no listed code, such as 12,
                            // leaves every heading empty.
                            if (activity.Category == cat.ID && cat.ID == pSelectedCategory)
                            {
                                rRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                                rRow.Cells.Add(mBuilder.NewCell(activity.UserName, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Same day-first, 24-hour format as the unfiltered branch, so rows
                                // look alike whichever branch built them.
                                rRow.Cells.Add(mBuilder.NewCell(activity.ActionDate.ToString("dd/MM/yyyy HH:mm:ss"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Tag zero or below gives an empty Reference cell, as in the
                                // unfiltered branch.
                                rRow.Cells.Add(mBuilder.NewCell(activity.Tag > 0 ? activity.Tag.ToString() : "", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                                // The code here always equals pSelectedCategory, so every detail
                                // row in this branch shows the selected category's name.
                                if (activity.Category == 6) // POS
                                    rRow.Cells.Add(mBuilder.NewCell("POS", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 1) // Reservation
                                    rRow.Cells.Add(mBuilder.NewCell("Reservation", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 2) // System
                                    rRow.Cells.Add(mBuilder.NewCell("System", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 3) // Transaction
                                    rRow.Cells.Add(mBuilder.NewCell("Transaction", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 4) // Contact
                                    rRow.Cells.Add(mBuilder.NewCell("Contact", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 7) // Conference
                                    rRow.Cells.Add(mBuilder.NewCell("Conference", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 8) // Stock
                                    rRow.Cells.Add(mBuilder.NewCell("Stock", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 5) // Invoice
                                    rRow.Cells.Add(mBuilder.NewCell("Invoice", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 9) // Rates
                                    rRow.Cells.Add(mBuilder.NewCell("Rates", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 10) // Account
                                    rRow.Cells.Add(mBuilder.NewCell("Account", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else if (activity.Category == 11) // Reviews
                                    rRow.Cells.Add(mBuilder.NewCell("Reviews", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                else
                                    rRow.Cells.Add(mBuilder.NewCell("Unknown", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));

                                // Fifth and last cell; the row is then added under the selected
                                // heading.
                                rRow.Cells.Add(mBuilder.NewCell(activity.Description, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                rRows.Add(rRow);
                            }
                        }
                    }
                }
            }
            // Heading rows come first in the list order above, each followed directly by its
            // detail rows, and the caller adds them to the section in this order.
            return rRows;
        }
        #endregion Class Methods
    }
}
