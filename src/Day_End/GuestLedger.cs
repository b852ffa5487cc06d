/*
 * Turns the day-end guest ledger data into a one-section Report with Description, Folio, Capture
 * Date, Effective Date, Dr and Cr columns. doGuestLedgerPrint writes two category lines and the
 * six columns, then adds the rows built by LoadData. LoadData emits each summary row from
 * itemData.Rows and, when its Tag.Description is set, follows it with every detail row across the
 * SubItemData sublists whose SubRowDropDownName matches. The Folio column is always given an empty
 * cell. Both methods draw every report part from the single ReportBuilder made in the constructor.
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
    public class GuestLedger
    {

        /// <summary>
        /// Created in the constructor and reused for every section, column, row and cell built by
        /// this instance.
        /// </summary>
        private ReportBuilder mBuilder;

        public GuestLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Produces a new Report per call. The labels are appended straight after the colon, so a
        /// GuestLabel of "Room 12" prints "Guest Ledger for:Room 12". Any exception, for example
        /// from a null itemData or Labels, is caught and thrown again to the caller.
        /// </summary>
        public Report doGuestLedgerPrint(DayEndAnalysisClass.GuestLedgerPrintingData pGuestLedgerPrintingData)
        {
            try
            {
                List<string> lCatList = new List<string>();
                lCatList.Add("Guest Ledger for:" + pGuestLedgerPrintingData.itemData.Labels.GuestLabel);
                lCatList.Add("Day-end Date:" + pGuestLedgerPrintingData.itemData.Labels.Date);
                // Create the report
                Report lReport = new Report("Guest Ledger Report", new List<string>(), lCatList, DateTime.Now, DateTime.Now);

                // Create a section

                Report.Section lSection = mBuilder.NewSection();

                // Add columns and data as in main section
                lSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Capture Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                lSection.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                // Rows are appended only after the six columns are defined, and LoadData adds
                // exactly six cells per row in the same order.
                lSection.Rows.AddRange(LoadData(pGuestLedgerPrintingData));

                lReport.AddSection(lSection);

                return lReport;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns summary and detail rows as one flat list in print order. With no summary rows,
        /// the section has no rows even if SubItemData has entries.
        /// </summary>
        private List<Report.Row> LoadData(DayEndAnalysisClass.GuestLedgerPrintingData pGuestLedgerPrintingData, bool subrow = false)
        {
            List<Report.Row> lRows = new List<Report.Row>();
            // Add the rows from the main table
            List<DayEndAnalysisClass.GuestLedgerRow> lRowsdata = pGuestLedgerPrintingData.itemData.Rows;
            Report.Row lRow;
            List<List<DayEndAnalysisClass.GuestLedgerRow>> subitemdatarow = pGuestLedgerPrintingData.SubItemData;
            foreach (var row in lRowsdata)
            {

                // Summary rows take their bold setting from the data and show Header in the
                // Description column.
                lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, row.FontBold, false, "",
                                                        "", 0, 30);
                lRow.Cells.Add(mBuilder.NewCell(row.Header, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                // The guest summary row has no folio value, so an empty cell keeps the later cells
                // under their own columns.
                lRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.CaptureDate, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.EffectiveDate, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.DR, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.CR, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRows.Add(lRow);
                // Add child rows
                if (row.Tag.Description != null)
                {
                    // All sublists are scanned for each summary row, so the cost is summary rows
                    // times detail rows. A detail row prints under every summary row it matches,
                    // in SubItemData order, and is dropped if it matches none.
                    foreach (List<DayEndAnalysisClass.GuestLedgerRow> itemdata in subitemdatarow)
                    {
                        foreach (DayEndAnalysisClass.GuestLedgerRow rowsdata in itemdata)
                        {
                            // Example: summary Tag.Description "Bar" and sublists [[X named
                            // "Bar"], [Y named "Spa", Z named "Bar"]] give the summary row, then
                            // X, then Z.
                            if (row.Tag.Description == rowsdata.SubRowDropDownName)
                            {
                                lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, rowsdata.FontBold, false,
                                                        "", "", 0, 30);
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.Description, -1, Report.EntityTypeEnum.None,
                                                        false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Detail rows also leave Folio empty, so their six cells match the
                                // six columns.
                                lRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.CaptureDate, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.EffectiveDate, -1, Report.EntityTypeEnum.None,
                                                        false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.DR, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.CR, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Payment rows print green, InterestCharged rows blue and
                                // AllowanceOrWriteOff rows orange; rows of any other type keep the
                                // style NewRow gave them.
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

            }
            return lRows;
        }

    }
}
