/*
 * Turns the day-end deposit ledger data into a one-section Report with Description, Folio, Capture
 * Date, Effective Date, Dr and Cr columns. doDepositLedgerPrint writes the header lines and the
 * six columns, then appends the rows that LoadData returns, so each row carries six cells in that
 * order. LoadData emits each summary row from itemData.Rows, followed by the detail rows in
 * SubItemData whose SubRowDropDownName equals that summary row's Tag.Description, and colours the
 * details by transaction type. The Folio column gets an empty cell in every row. One
 * ReportBuilder, made in the constructor, serves both methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarletorUtils;
using DayEndAnalysisClass = GarletorUtils.DayEndAnalysisClass;
using TorteBex;
using DatabaseHandlers;
using Newtonsoft.Json;

using System.Linq.Expressions;

namespace TorteBex.Day_End
{
    public class DepositLedger
    {

        /// <summary>
        /// Builder created once per instance and used for every section, column, row and cell this
        /// class makes.
        /// </summary>
        private ReportBuilder mBuilder;

        public DepositLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Each call builds a new Report. The category lines join prefix and value directly, so a
        /// DpLabel of "D1" prints "Deposit Ledger for:D1". Exceptions, for example from a null
        /// itemData or Labels, pass through the catch and are thrown again to the caller.
        /// </summary>
        public Report doDepositLedgerPrint(DayEndAnalysisClass.DepositLedgerPrintingData pDepositLedgerPrintingData)
        {
            try
            {
                List<string> lCatList = new List<string>();
                lCatList.Add("Deposit Ledger for:" + pDepositLedgerPrintingData.itemData.Labels.DpLabel);
                lCatList.Add("Day-end Date:" + pDepositLedgerPrintingData.itemData.Labels.Date);
                // Create the report
                Report lReport = new Report("Deposit Ledger Report", new List<string>(), lCatList, DateTime.Now, DateTime.Now);

                // Create a section

                Report.Section lSection = mBuilder.NewSection();

                // Add columns and data as in main section
                lSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                lSection.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                // The columns must be in place before rows are added; LoadData fills each row's
                // cells in this same six-column order.
                lSection.Rows.AddRange(LoadData(pDepositLedgerPrintingData));

                lReport.AddSection(lSection);

                return lReport;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns one flat list in print order, with each summary row directly above its matched
        /// details. An empty itemData.Rows gives an empty list, whatever SubItemData holds.
        /// </summary>
        private List<Report.Row> LoadData(DayEndAnalysisClass.DepositLedgerPrintingData DepositLedgerPrintingData, bool subrow = false)
        {
            List<Report.Row> lRows = new List<Report.Row>();
            // Add the rows from the main table
            List<DayEndAnalysisClass.DepositLedgerRow> rows = DepositLedgerPrintingData.itemData.Rows;
            Report.Row lRow;
            List<List<DayEndAnalysisClass.DepositLedgerRow>> subitemdatarow = DepositLedgerPrintingData.SubItemData;
            foreach (var row in rows)
            {
                lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, row.FontBold, false, "",
                                                        "", 0, 30);
                lRow.Cells.Add(mBuilder.NewCell(row.OBHeader, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                // Summary rows carry no folio value, so an empty cell keeps CaptureDate under the
                // Capture Date column.
                lRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                // Summary Dr and Cr cells are right-aligned, as the detail cells below are.
                lRow.Cells.Add(mBuilder.NewCell(row.DR, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.right));
                lRow.Cells.Add(mBuilder.NewCell(row.CR, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.right));
                lRows.Add(lRow);
                // As in the debtors and guest ledgers, a summary row with no Tag.Description gets
                // no detail lines.
                foreach (List<DayEndAnalysisClass.DepositLedgerRow> itemdata in subitemdatarow)
                {

                    foreach (DayEndAnalysisClass.DepositLedgerRow rowsdata in itemdata)
                    {

                        // The null check runs for every detail row, so a summary row without a
                        // Tag.Description still walks all the sublists but adds nothing. Example:
                        // Tag.Description "Advance" with sublists [[A named "Advance", B named
                        // "Other"], [C named "Advance"]] gives the summary row, then A, then C.
                        if (row.Tag.Description != null && row.Tag.Description == rowsdata.SubRowDropDownName)
                        {
                            lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, rowsdata.FontBold, false,
                                                        "", "", 0, 30);
                            lRow.Cells.Add(mBuilder.NewCell(rowsdata.Description, -1, Report.EntityTypeEnum.None,
                                                        false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            // Detail rows also leave Folio blank, so their six cells line up with
                            // the columns.
                            lRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            lRow.Cells.Add(mBuilder.NewCell(rowsdata.CaptureDate, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            lRow.Cells.Add(mBuilder.NewCell(rowsdata.EffectiveDate, -1, Report.EntityTypeEnum.None,
                                                        false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                            lRow.Cells.Add(mBuilder.NewCell(rowsdata.DR, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                            lRow.Cells.Add(mBuilder.NewCell(rowsdata.CR, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.right));
                            // Payment rows print green, InterestCharged rows blue and
                            // AllowanceOrWriteOff rows orange; other types keep the style NewRow
                            // set.
                            if (rowsdata.TransTypeID == DayEndAnalysisClass.tranType.Payment)
                            {
                                lRow.Style.FontColor = "green";
                            }
                            else if (rowsdata.TransTypeID == DayEndAnalysisClass.tranType.InterestCharged)
                            {
                                lRow.Style.FontColor = "blue";
                            }
                            else if (rowsdata.TransTypeID == DayEndAnalysisClass.tranType.AllowanceOrWriteOff)
                            {
                                lRow.Style.FontColor = "orange";
                            }
                            lRows.Add(lRow);
                        }
                    }
                }
            }
            return lRows;
        }

    }
}
