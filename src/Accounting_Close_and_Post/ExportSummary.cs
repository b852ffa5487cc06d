/*
 * Produces a "Sales" report for one accounting export as a single twelve-column section. The
 * heading carries a period line built from this export's close date and the previous export's
 * close date. doExportSummaryPrint sets up the section, and LoadData fills it with one row per
 * item plus the sub-item rows linked to each item. In those rows, top-level amount cells are
 * right-aligned and sub-row amounts carry the active venue's currency symbol. A single
 * ReportBuilder, made in the constructor, supplies every section, column, row and cell.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using DatabaseHandlers;
using GarletorUtils;
using GarletorUtils.DayEndAnalysisClass;


namespace TorteBex.Accounting_Close_and_Post
{
    public class ExportSummary
    {
        /// <summary>
        /// Shared by both methods and the only field; the export ID and printing data arrive fresh
        /// on each call.
        /// </summary>
        private ReportBuilder mBuilder;

        public ExportSummary()
        {
            mBuilder = new ReportBuilder();
        }
        /// <summary>
        /// A null pGuestLedgerPrintingData fails inside LoadData when its itemData is read. A
        /// failed date lookup stops the call before any columns are built.
        /// </summary>
        public Report doExportSummaryPrint(int pExportID, AccountingSummaryExportPrintingData pGuestLedgerPrintingData)
        {
            try
            {

                DateTime closedEndBusinessPeriodDate = GarletorAccountingExports.GetClosedAccountingDate(pExportID);
                // Ensures a start value exists when no earlier export is looked up.
                DateTime closedStartBusinessPeriodDate = closedEndBusinessPeriodDate;
                if (pExportID > 1)
                {
                    // The close date of the export numbered one lower is taken as the point this
                    // period follows.
                    closedStartBusinessPeriodDate = GarletorAccountingExports.GetClosedAccountingDate(pExportID - 1);
                }

                List<string> parameters = new List<string>();
                // Export 1 prints "Up until" its close date. Any later export prints a range that
                // starts one second after the previous close; for example, a previous close at
                // 18:30:00 gives a range from 18:30:01 to this export's close. Both values use
                // culture-dependent DateTime.ToString.
                parameters.Add("Period Closed Off : " + (pExportID == 1 ? "Up until " + closedEndBusinessPeriodDate.ToString() : closedStartBusinessPeriodDate.AddSeconds(1).ToString() + " to " + closedEndBusinessPeriodDate.ToString()));

                // The title is fixed. The period text is the only parameter, the following list is
                // empty, and both timestamps come from the clock when the report is built.
                Report report = new Report("Sales", parameters, new List<string>(), DateTime.Now, DateTime.Now);

                Report.Section section = mBuilder.NewSection();
                // Columns are added in display order, and each row adds its cells in that same
                // order. Any change to this list must be mirrored in both row blocks of LoadData.
                // Debtor is given 150 and all other columns 90.
                section.Columns.Add(mBuilder.NewColumn("Debtor", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Code", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("GL Description", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                section.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Bank Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Excl. Tax", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Incl. Tax", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Tax %", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                section.Columns.Add(mBuilder.NewColumn("Total Credit", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));

                // The rows arrive in print order, with each item immediately followed by its
                // matched sub-items.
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
        /// Walks itemData.Rows once, emitting a row per entry. After an entry with a non-null
        /// Debtor, it emits rows for every sub-item whose SubRowDropDownName equals that entry's
        /// Tag.Description. No items means an empty result.
        /// </summary>
        private List<Report.Row> LoadData(AccountingSummaryExportPrintingData pGuestLedgerPrintingData, bool subrow = false)
        {

            List<Report.Row> lData = new List<Report.Row>();
            List<AccountingSummaryExportRow> lGuestLedgerPrintingData = pGuestLedgerPrintingData.itemData.Rows;

            // LOAD ALL ROW DATA 
            foreach (AccountingSummaryExportRow lItem in lGuestLedgerPrintingData)
            {
                Report.Row lNewRow;
                // Bold is taken from the item's own FontBold flag.
                lNewRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, lItem.FontBold, false, "", "", 0, 30);
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                // The top-level amount cells, including Tax %, are right-aligned to sit under
                // their right-aligned headings. The text and date cells stay left-aligned.
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                lNewRow.Cells.Add(mBuilder.NewCell(lItem.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                lData.Add(lNewRow);
                // Tag is read only past this check, so rows without a Debtor neither need a Tag
                // nor get sub-rows.
                if (lItem.Debtor != null)
                {

                    // Each parent triggers a full scan of every sub-item list, so the cost is
                    // items times total sub-items. A sub-item can be printed under several parents
                    // that share the same Tag.Description.
                    foreach (List<AccountingSummaryExportRow> lSubRow in pGuestLedgerPrintingData.SubItemData)
                    {


                        foreach (AccountingSummaryExportRow lSubItem in lSubRow)
                        {
                            // Example: a parent tagged "Rooms" with one matching sub-item in each
                            // of two lists gets two rows beneath it, in list order.
                            if (lItem.Tag.Description == lSubItem.SubRowDropDownName)
                            {
                                // Sub-rows are always plain weight, regardless of the parent's
                                // FontBold.
                                lNewRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.Debtor, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.GLCode, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.GLDescription, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.BankDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // From here to Total Credit, each sub-row amount is the venue's
                                // CurrencySymbol joined directly to the value's text, with no
                                // space between; the tax percentage is a rate and has none. The
                                // symbol is read from the active venue in GarletorCache at the
                                // time of printing.
                                lNewRow.Cells.Add(mBuilder.NewCell(GarletorCache.ActiveVenue.CurrencySymbol +lSubItem.ExclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(GarletorCache.ActiveVenue.CurrencySymbol + lSubItem.Tax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(GarletorCache.ActiveVenue.CurrencySymbol + lSubItem.InclTax, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(lSubItem.TaxPercentage, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lNewRow.Cells.Add(mBuilder.NewCell(GarletorCache.ActiveVenue.CurrencySymbol + lSubItem.TotalCredit, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Appending here keeps each group of sub-rows directly after its
                                // parent and any earlier matches.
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
