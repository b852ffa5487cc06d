/*
 * Turns the day-end debtors ledger data into a one-section Report with Description, Folio,
 * Effective Date, Dr and Cr columns. doDebtorLedgerPrint builds the header lines and the five
 * columns, then asks LoadData for the rows and adds them in one block, so each row must carry five
 * cells in column order. LoadData walks the summary rows in itemData.Rows and, after each one,
 * inserts the matching detail rows found in SubItemData, colouring them by transaction type. Both
 * methods share the one ReportBuilder held by the instance.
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
    public class DebtorsLedger
    {

        /// <summary>
        /// Single builder made in the constructor and used by both methods for every section,
        /// column, row and cell this instance creates.
        /// </summary>
        private ReportBuilder mBuilder;

        public DebtorsLedger()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Builds a new report on each call. Each category line joins a fixed prefix and the label
        /// with no space between them, so a GuestLabel of "Smith" prints "Debtors (AR) Ledger
        /// for:Smith". Any exception, for example from a null itemData or Labels, passes through
        /// the catch and is thrown again to the caller.
        /// </summary>
        public Report doDebtorLedgerPrint(DayEndAnalysisClass.DebtorLedgerPrintingData pDebtorLedgerPrintingData)
        {
            try
            {
                List<string> lCatList = new List<string>();
                lCatList.Add("Debtors (AR) Ledger for:" + pDebtorLedgerPrintingData.itemData.Labels.GuestLabel);
                lCatList.Add("Day-end Date:" + pDebtorLedgerPrintingData.itemData.Labels.Date);
                // Create the report
                Report lReport = new Report("Debtor Ledger Report", new List<string>(), lCatList, DateTime.Now, DateTime.Now);

                // Create a section

                Report.Section lSection = mBuilder.NewSection();

                // Add columns and data as in main section
                lSection.Columns.Add(mBuilder.NewColumn("Description", true, false, "", "", 0, 0, 150, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Folio", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Effective Date", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.left));
                lSection.Columns.Add(mBuilder.NewColumn("Dr", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                lSection.Columns.Add(mBuilder.NewColumn("Cr", true, false, "", "", 0, 0, 90, ReportBuilder.HorizontalAlignment.right));
                // Rows are added only after all five columns exist; LoadData fills each row's
                // cells in this same column order.
                lSection.Rows.AddRange(LoadData(pDebtorLedgerPrintingData));

                lReport.AddSection(lSection);

                return lReport;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns summary and detail rows as one flat list in print order, with each summary row
        /// directly above its matched details. An empty itemData.Rows gives an empty list, whatever
        /// SubItemData holds.
        /// </summary>
        private List<Report.Row> LoadData(DayEndAnalysisClass.DebtorLedgerPrintingData DebtorLedgerPrintingData, bool subrow = false)
        {
            List<Report.Row> lRows = new List<Report.Row>();
            // Add the rows from the main table
            List<DayEndAnalysisClass.DebtorLedgerRow> rows = DebtorLedgerPrintingData.itemData.Rows;
            Report.Row lRow;
            List<List<DayEndAnalysisClass.DebtorLedgerRow>> subitemdatarow =  DebtorLedgerPrintingData.SubItemData;
            foreach (var row in rows)
            {

                // The summary row takes its bold setting from the data, and its first cell shows
                // Header where detail rows show Description.
                lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, row.FontBold, false, "",
                                                        "", 0, 30);
                lRow.Cells.Add(mBuilder.NewCell(row.Header, -1, Report.EntityTypeEnum.None, false, false, "", "",
                                                        0, ReportBuilder.HorizontalAlignment.left));
                lRow.Cells.Add(mBuilder.NewCell(row.Folio, -1, Report.EntityTypeEnum.None, false, false, "", "",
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
                    // Every detail row in every sublist is checked again for each summary row, so
                    // the work grows as summary rows times detail rows. A detail row prints once
                    // under each summary row whose Tag.Description equals its SubRowDropDownName,
                    // and not at all if none match. Matches keep the order of SubItemData.
                    // Example: a summary row with Tag.Description "Room", and two sublists that
                    // each hold one row named "Room", gives the summary row followed by two detail
                    // rows.
                    foreach (List<DayEndAnalysisClass.DebtorLedgerRow> itemdata in subitemdatarow)
                    {
                        foreach (DayEndAnalysisClass.DebtorLedgerRow rowsdata in itemdata)
                        {
                            if (row.Tag.Description == rowsdata.SubRowDropDownName)
                            {
                                lRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, rowsdata.FontBold, false,
                                                        "", "", 0, 30);
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.Description, -1, Report.EntityTypeEnum.None,
                                                        false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.Folio, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.EffectiveDate, -1, Report.EntityTypeEnum.None,
                                                        false, false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.DR, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                lRow.Cells.Add(mBuilder.NewCell(rowsdata.CR, -1, Report.EntityTypeEnum.None, false,
                                                        false, "", "", 0, ReportBuilder.HorizontalAlignment.left));
                                // Payment rows print green, InterestCharged rows blue and
                                // AllowanceOrWriteOff rows orange; any other transaction type
                                // keeps the style NewRow gave it.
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
