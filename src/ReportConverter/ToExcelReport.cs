/*
 * Writes a Report into a new workbook held by the ClosedXML wrapper, all during construction, and
 * GetBytes only serializes the result. Every print method writes at the shared cursor mRow and
 * mCol and then moves it on, so their call order fixes the sheet layout: the header block first,
 * then the default sections, then each page. Rows with sub-rows get those sub-rows written beneath
 * them and grouped. getColorFromViewer turns the Report's colour strings into colours, and a
 * colour that fails to parse is skipped.
 */
using ClosedXML.Excel;
using GarletorUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Color = System.Drawing.Color;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace TorteBex.ReportConverter
{
    public class ToExcelReport
    {
        public ClosedXML mExcelView;

        private Report mReport;
        private int mCol = 1;
        private int mRow = 1;
        public ToExcelReport(Report pReport)
        {
            mReport = pReport;
            mExcelView = new ClosedXML(mReport.Header);
            mCol = 1;
            mRow = 1;
            convertToExcel();
        }

        /// <summary>
        /// When there are pages, lPage tracks the index of the sheet being written. If the default
        /// page is shown, its sections go under the header, and each page then calls addSheet with
        /// its name, resets mRow to 1 and raises lPage, so two pages end at lPage 2 and 3. If it is
        /// hidden, the first page passes its name to setActiveSheetName and is written below the
        /// header because mRow is not reset.
        /// </summary>
        private void convertToExcel()
        {
            printHeader();
            if (mReport.Pages != null && mReport.Pages.Count > 0)
            {
                int lPage = 1;
                bool lDefaultPageUsed = false;
                if (mReport.HideDefaultPage == false)
                {
                    printSections(mReport.Sections);
                    autoFitColumnWidths();
                    lDefaultPageUsed = true;
                }
                foreach (Report.Page lReportPage in mReport.Pages)
                {
                    mCol = 1;
                    if (lDefaultPageUsed == true)
                    {
                        mExcelView.addSheet(lReportPage.Name);
                        mRow = 1;
                        lPage++;
                    }
                    else
                    {
                        mExcelView.setActiveSheetName(lReportPage.Name);
                        lDefaultPageUsed = true;
                    }
                    printSections(lReportPage.Sections);
                    // The sheet just written is made active before its columns are fitted, and
                    // sheet 1 is made active again after the loop.
                    mExcelView.setActiveSheet(lPage);
                    autoFitColumnWidths();
                }
                mExcelView.setActiveSheet(1);
            }
            else
            {
                printSections(mReport.Sections);
                autoFitColumnWidths();
            }
        }

        /// <summary>
        /// Column 1, which holds every header line, is fixed at 20 after the fit, whatever its
        /// content.
        /// </summary>
        private void autoFitColumnWidths()
        {
            mExcelView.adjustToContents();
            mExcelView.setColWidth(1, 20);
        }

        /// <summary>
        /// With no sub-headers or descriptions, this writes the venue name at row 1 (bold, size
        /// 10), the header at row 3, the two "Generated" lines at rows 4 and 5 and an empty cell at
        /// row 6. That leaves mRow at 9 for the first section's captions.
        /// </summary>
        private void printHeader()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Name);
            mRow++;
            mRow++;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, mReport.Header);
            mRow++;
            foreach (string subheader in mReport.SubHeaders)
            {
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, subheader);
                mRow++;
            }
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Generated for " + mReport.StartDate + " to " + mReport.EndDate);
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Generated on " + mReport.DateGenerated);
            mRow++;
            mExcelView.setCellValue(mRow, mCol, "");
            mRow++;
            foreach (string description in mReport.Description)
            {
                mExcelView.setCellValue(mRow, mCol, description);
                mRow++;

            }
            mRow++;
            mRow++;
        }
        /// <summary>
        /// printRows leaves mRow on the row after the last one written, so the two steps leave two
        /// empty rows between sections.
        /// </summary>
        private void printSections(List<Report.Section> pSections)
        {
            foreach (Report.Section lSection in pSections)
            {
                printColumns(lSection);
                printRows(lSection.Rows);
                mRow++;
                mRow++;
            }
        }
        private void printColumns(Report.Section pSection)
        {
            mCol = 1;
            foreach (Report.Column column in pSection.Columns)
            {
                mExcelView.setCellValue(mRow, mCol, column.Text);
                // Called while mRow still points at the caption row and mCol at this column.
                setColumnStyles(column.Style);
                mCol++;
            }
            mRow++;
        }

        private void printRows(List<Report.Row> pRows)
        {
            foreach (Report.Row lRow in pRows)
            {
                // Row styles are set before the cells are written and styled, so where a cell
                // style sets the same property, the cell's value is written last.
                setRowStyles(lRow.Style);
                printRowCells(lRow.Cells);
                // For example, a row at 10 with two sub-rows writes them at rows 11 and 12, groups
                // rows 11 to 12, and the next row goes to 13.
                int lStartGroupSection = mRow + 1;
                //check if has subrows, then call print rows again.
                if (lRow.SubRows != null && lRow.SubRows.Count > 0)
                {
                    // Sub-rows begin on the next row. printRows leaves mRow on the row after the
                    // last of them, so it steps back onto that row for the mRow++ below.
                    mRow++;
                    printRows(lRow.SubRows);
                    mRow--;
                    // The group ends on the last sub-row written, nested ones included.
                    mExcelView.group(lStartGroupSection, mRow);
                    mExcelView.collapseRows();
                }
                mRow++;
            }
        }

        private void printRowCells(List<Report.Cell> pRowCells)
        {
            // Starts each row at column 1 and leaves mRow unchanged; printRows advances it.
            mCol = 1;
            foreach (Report.Cell lRowCell in pRowCells)
            {
                mExcelView.setCellValue(mRow, mCol, lRowCell.Text);
                setCellStyles(lRowCell.Style);
                mCol++;
            }
        }
        private void setRowStyles(Report.RowStyle pRowStyle)
        {
            //font styles
            if (pRowStyle.Bold == true)
                mExcelView.setRowFontBold(mRow);
            if (pRowStyle.FontSize > 0)
                mExcelView.setRowFontSize(mRow, pRowStyle.FontSize);
            if (pRowStyle.Underline == true)
                mExcelView.setRowFontUnderline(mRow);
            //colors
            if (!string.IsNullOrEmpty(pRowStyle.FontColor))
            {
                try
                {
                    Color lColor = getColorFromViewer(pRowStyle.FontColor);
                    mExcelView.setRowFontColor(mRow, lColor);
                }
                catch
                {

                }
            }
            if (!string.IsNullOrEmpty(pRowStyle.BackColor))
            {
                try
                {
                    Color lColor = getColorFromViewer(pRowStyle.BackColor);
                    // Only a colour whose Name is "Transparent", as Color.FromName gives for that
                    // name, is skipped, so no fill is set for it.
                    if (lColor.Name != "Transparent")
                        mExcelView.setRowColor(mRow, lColor);
                }
                catch
                {

                }
            }
            // Height, like FontSize, is applied only when above 0.
            if (pRowStyle.Height > 0)
                mExcelView.setRowHeight(mRow, pRowStyle.Height);
        }

        private void setCellStyles(Report.CellStyle pCellStyle)
        {
            if (pCellStyle.Bold == true)
                mExcelView.setCellFontBold(mRow, mCol);
            if (!string.IsNullOrEmpty(pCellStyle.Alignment))
            {
                // Only the exact lowercase strings "left", "center" and "right" are applied; any
                // other value sets no alignment.
                switch (pCellStyle.Alignment)
                {
                    case "left":
                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                        break;
                    case "center":
                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Center);
                        break;
                    case "right":
                        mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Right);
                        break;
                }
            }
            if (pCellStyle.FontSize > 0)
                mExcelView.setCellFontSize(mRow, mCol, pCellStyle.FontSize);
            if (!string.IsNullOrEmpty(pCellStyle.FontColor))
            {
                try
                {
                    Color lColor = getColorFromViewer(pCellStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, lColor);
                }
                catch
                {

                }
            }
            if (!string.IsNullOrEmpty(pCellStyle.BackColor))
            {
                try
                {
                    Color lColor = getColorFromViewer(pCellStyle.BackColor);
                    if (lColor.Name != "Transparent")
                        mExcelView.setCellColor(mRow, mCol, lColor);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Each call bolds the whole caption row. Alignment, font size and underline go to the
        /// whole sheet column through the setCol calls, while colours go to the caption cell only.
        /// </summary>
        private void setColumnStyles(Report.ColStyle pColStyle)
        {
            mExcelView.setRowFontBold(mRow);
            if (!string.IsNullOrEmpty(pColStyle.Alignment))
            {
                switch (pColStyle.Alignment)
                {
                    case "left":
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        break;
                    case "center":
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
                        break;
                    case "right":
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                        break;
                }
            }
            if (pColStyle.FontSize > 0)
                mExcelView.setColFontSize(mCol, pColStyle.FontSize);
            if (pColStyle.Underline == true)
                mExcelView.setColFontUnderline(mCol);
            if (!string.IsNullOrEmpty(pColStyle.FontColor))
            {
                try
                {
                    Color lColor = getColorFromViewer(pColStyle.FontColor);
                    mExcelView.setCellFontColor(mRow, mCol, lColor);
                }
                catch
                {

                }
            }
            if (!string.IsNullOrEmpty(pColStyle.BackColor))
            {
                try
                {
                    Color lColor = getColorFromViewer(pColStyle.BackColor);
                    if (lColor.Name != "Transparent")
                        mExcelView.setCellColor(mRow, mCol, lColor);
                }
                catch
                {

                }
            }
            // The width is set here, before autoFitColumnWidths runs after the sections are
            // printed.
            if (pColStyle.Width > 0)
                mExcelView.setColWidth(mCol, pColStyle.Width);
        }
        /// <summary>
        /// Strings containing "#" are parsed by ColorConverter, for example "#FF0000" as red, and a
        /// malformed one throws, which the callers catch. Any other string goes to Color.FromName,
        /// which does not throw for an unknown name but returns a colour with all ARGB parts 0.
        /// </summary>
        private Color getColorFromViewer(string pStringColor)
        {
            Color lColor;
            if (pStringColor.Contains("#"))
            {
                lColor = (Color)new ColorConverter().ConvertFromString(pStringColor);
            }
            else
            {
                lColor = Color.FromName(pStringColor);
            }
            return lColor;

        }

        /// <summary>
        /// Returns the workbook bytes from the wrapper; the conversion itself already ran in the
        /// constructor.
        /// </summary>
        internal byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }
    }
}
