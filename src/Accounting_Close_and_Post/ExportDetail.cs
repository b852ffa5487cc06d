/*
 * Builds a printable "Sales" report for one accounting export as a single section with twelve
 * fixed columns. doExportDetailPrint looks up this export's close date and the previous export's
 * close date to write a period line. It then lays out the columns and calls LoadData to turn each
 * item row into a report row, followed by the sub-item rows tied to it. Both methods take every
 * section, column, row and cell from the one ReportBuilder held by the instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


using DatabaseHandlers;
using GarletorUtils;
using GarletorUtils.DayEndAnalysisClass;

namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportDetail
    {
        /// <summary>
        /// Created once in the constructor and shared by both methods; it is the only state the
        /// class keeps between calls.
        /// </summary>
        private ReportBuilder mBuilder;

        public ExportDetail()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// pGuestLedgerPrintingData must not be null, because LoadData reads its itemData.Rows and
        /// SubItemData without a check. The date lookups run before any rows are built.
        /// </summary>
        public Report doExportDetailPrint(int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            try
            {

                DateTime closedEndBusinessPeriodDate = GarletorAccountingExports.GetClosedAccountingDate(pExportID);
                // Starting equal to the end means the variable has a value even when there is no
                // earlier export to read.
                DateTime closedStartBusinessPeriodDate = closedEndBusinessPeriodDate;
                // Only IDs above 1 look up a predecessor, and only ID 1 gets the "Up until"
                // wording below.
                if (pExportID > 1)
                {
                    closedStartBusinessPeriodDate = GarletorAccountingExports.GetClosedAccountingDate(pExportID - 1);
                }

                List<string> parameters = new List<string>();
                // Moving the start one second past the previous close keeps the two periods from
                // sharing an instant. For example, a previous close at 06:00:00 gives a range from
                // 06:00:01 to this export's close. DateTime.ToString formats both values with the
                // current culture.
                parameters.Add("Period Closed Off : " + (pExportID == 1 ? "Up until " + closedEndBusinessPeriodDate.ToString() : closedStartBusinessPeriodDate.AddSeconds(1).ToString()+" to "+closedEndBusinessPeriodDate.ToString()) );

                // The period line is the only parameter, the next list is empty, and both
                // timestamps are read from the clock when the report is built.
                Report report = new Report("Sales", parameters, new List<string>(), DateTime.Now, DateTime.Now);

                Report.Section section = mBuilder.NewSection();
                // LoadData adds cells to each row in this same column order. Adding, removing or
                // moving a column here therefore needs the matching change in both row blocks
                // there, or values land under the wrong heading. Debtor is 150 wide and every
                // other column is 90.
                section.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                // From here on the headings are right-aligned, but the cells beneath them set
                // their own alignment in LoadData.
                section.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Bank Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Total Credit", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));

                // The rows come back already in print order, with each item followed by its
                // matching sub-items.
                section.Rows.AddRange(LoadData(pGuestLedgerPrintingData, false));
                report.AddSection(section);

                return report;
            }
            catch (Exception lEx)
            {
                throw lEx;
            }
        }

        /// <summary>
        /// Each entry of itemData.Rows yields exactly one row. An entry with a non-null Debtor is
        /// followed by one row for each sub-item whose SubRowDropDownName equals its
        /// Tag.Description. An empty itemData.Rows yields an empty list.
        /// </summary>
        private List<Report.Row> LoadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData, bool subrow = false)
        {

            List<Report.Row> lData = new List<Report.Row>();
            List<AccountingSummaryExportRow> lGuestLedgerPrintingData = pGuestLedgerPrintingData.itemData.Rows;

            // LOAD ALL ROW DATA 
            foreach (AccountingSummaryExportRow lItem in lGuestLedgerPrintingData)
            {
                Report.Row lNewRow;
                // The item's FontBold flag decides whether the whole row is bold.
                lNewRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, lItem.FontBold, false, "", "", 0, 30);
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lData.Add(lNewRow);
                // Items with no Debtor get no sub-rows, and their Tag is never read, so Tag only
                // needs a value when Debtor is set.
                if (lItem.Debtor != null)
                {

                    // Every sub-item list is scanned in full for each parent. The work therefore
                    // grows with the item count times the total sub-item count. If several parents
                    // share a Tag.Description, the same sub-items repeat under each of them.
                    foreach (List<AccountingSummaryExportRow> lSubRow in pGuestLedgerPrintingData.SubItemData)
                    {


                        foreach (AccountingSummaryExportRow lSubItem in lSubRow)
                        {
                            // Example: a parent tagged "Bar", with two "Bar" sub-items in the
                            // first list and one in the third, gets those three rows directly
                            // beneath it, in that order.
                            if (lItem.Tag.Description == lSubItem.SubRowDropDownName)
                            {
                                // Sub-rows are never bold, whatever the parent's FontBold is.
                                lNewRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lData.Add(lNewRow);
                            }
                        }
                    }
                }


            }
            return lData;
        }
        
      
        

    }
}
