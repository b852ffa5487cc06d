/*
 * Builds a one-section report that lists every cached application security and whether a given
 * employee holds it. GetEmployeeReport sets up the report and its four columns. getReportDate then
 * supplies one row per security, with its cells in the same order as the columns.
 */
using System;
using System.Collections.Generic;

namespace TorteBex.Other
{
    public class EmployeeSettingsReport
    {
        private ReportBuilder mBuilder;
        public EmployeeSettingsReport()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// The employee's display-name line goes in the third Report argument, the slot
        /// FromExcelReport fills with descriptions, and the second list is left empty. The start
        /// and end dates are both taken from DateTime.Now.
        /// </summary>
        public Report GetEmployeeReport(int pUserID, List<int> pSecurities)
        {
            List<string> lSubHeader = new List<string>();
            lSubHeader.Add("Security settings for employee : " + GarletorUtils.GarletorCache.UserDisplayName(pUserID));
            Report lReport = new Report("Employee Security", new List<string>(), lSubHeader, DateTime.Now, DateTime.Now);
            Report.Section lSection = mBuilder.NewSection();
            lSection.Columns.Add(mBuilder.NewColumn("Allow", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lSection.Columns.Add(mBuilder.NewColumn("S-ID", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lSection.Columns.Add(mBuilder.NewColumn("Name", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 0, ReportBuilder.HorizontalAlignment.left));
            lSection.Rows.AddRange(getReportDate(pUserID, pSecurities));
            lReport.AddSection(lSection);
            return lReport;
        }

        /// <summary>
        /// Returns one row per entry of GarletorCache.AppSecurities, in cache order, whether or not
        /// the employee holds that security.
        /// </summary>
        private List<Report.Row> getReportDate(int pUserID, List<int> pSecurities)
        {
            List<Report.Row> list = new List<Report.Row>();
            string lValue = "";
            foreach (GarletorUtils.Structs.AppSecurityInfo Info in GarletorUtils.GarletorCache.AppSecurities)
            {
                Report.Row lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                // Find yields the matching ID, or 0 when the ID is absent from pSecurities, so
                // only a listed ID above zero reads "Yes". For example, ID 12 in the list gives 12
                // and "Yes", while ID 12 missing gives 0 and "No".
                var lRoleFound = pSecurities.Find(S => S == Info.mAppSecuretyID);
                if (lRoleFound > 0) { lValue = "Yes"; } else { lValue = "No"; }
                lRow.Cells.Add(mBuilder.NewCell(lValue.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(Info.mAppSecuretyID.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(Info.mName.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(Info.mDescription.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                list.Add(lRow);
            }
            return list;
        }
    }
}
