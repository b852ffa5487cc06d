/*
 * Turns a workbook held by the ClosedXML wrapper into a Report, with the constructor doing all the
 * work. It creates the Report, then parseExcelToViewer walks the worksheets, and for each one
 * convertSheetToSection reads the used range. The first row of that range becomes the column
 * captions and every later row becomes a data row. Text, bold, underline, horizontal alignment and
 * font and fill colours are copied from each cell, with colours going through getColorFromExcel,
 * which resolves theme colours against the workbook's theme. GetReportViewer hands back the
 * finished report.
 */
using ClosedXML.Excel;
using SBase;
using GarletorUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TorteBex.ReportConverter
{
    class FromExcelReport
    {
        private ClosedXML mExcelView;
        private Report mReportViewer;
        private ReportBuilder mBuilder;
        public FromExcelReport(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate)
        {
            // An empty or null header falls back to the active sheet's name, which is read before
            // setActiveSheet(1) below changes which sheet is active.
            if (string.IsNullOrEmpty(pHeader))
                pHeader = pExcelView.getActiveSheetName();
            mExcelView = pExcelView;
            mReportViewer = new Report(pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate);
            mBuilder = new ReportBuilder();
            mExcelView.setActiveSheet(1);
            parseExcelToViewer();
        }

        /// <summary>
        /// One worksheet fills the report's default sections. Two or more become named pages, one
        /// per sheet in workbook order, with the default page hidden. A workbook with no sheets
        /// takes the second branch and yields no pages.
        /// </summary>
        private void parseExcelToViewer()
        {
            IXLWorksheets lWorksheets = mExcelView.WorkBook.Worksheets;
            if (lWorksheets.Count == 1)
            {
                mReportViewer.HideDefaultPage = false;
                Report.Section lSection = getWorksheetAsSection(1, out IXLWorksheet lWorksheet);
                // Sections whose Rows or Columns list is null are not added.
                if (lSection.Rows != null && lSection.Columns != null)
                    mReportViewer.AddSection(lSection);
            }
            else
            {
                mReportViewer.HideDefaultPage = true;
                for (int i = 1; i <= lWorksheets.Count; i++)
                {
                    Report.Section lSection = getWorksheetAsSection(i, out IXLWorksheet lWorksheet);
                    if (lSection.Rows != null && lSection.Columns != null)
                        mReportViewer.AddPage(lWorksheet.Name, lSection);
                }
            }
        }

        /// <summary>
        /// Sheet positions are 1-based, as the loop above counts them. The sheet is returned
        /// through the out parameter so the caller can use its name as the page name. A missing or
        /// unnamed sheet gives a bare new Section rather than a converted one.
        /// </summary>
        private Report.Section getWorksheetAsSection(int pWorksheetIndex, out IXLWorksheet worksheet)
        {
            Report.Section result = new Report.Section();
            IXLWorksheets lWorksheets = mExcelView.WorkBook.Worksheets;
            worksheet = lWorksheets.Worksheet(pWorksheetIndex);
            if (worksheet != null && !string.IsNullOrEmpty(worksheet.Name))
                result = convertSheetToSection(worksheet);
            return result;
        }

        /// <summary>
        /// The section's columns come only from the first row of the used range, so the number of
        /// captions equals the range width. Each data row likewise has one cell per range column,
        /// blanks included.
        /// </summary>
        private Report.Section convertSheetToSection(IXLWorksheet pWorksheet)
        {
            Report.Section lSection = mBuilder.NewSection();
            bool lIsColumn = true;
            IXLRange lRange;
            try
            {
                // The used range is the bounding box of all used cells. For example, used rows 3
                // to 10 and columns 2 to 5 give a 4-column range: row 3 becomes the captions and
                // rows 4 to 10 the seven data rows, including any empty rows between them.
                int r1 = pWorksheet.FirstRowUsed().RowNumber();
                int c1 = pWorksheet.FirstColumnUsed().ColumnNumber();
                int r2 = pWorksheet.LastRowUsed().RowNumber();
                int c2 = pWorksheet.LastColumnUsed().ColumnNumber();
                lRange = pWorksheet.Range(r1, c1, r2, c2);
            }
            catch (Exception)
            {
                // Any exception while finding the bounds, such as a null from FirstRowUsed on a
                // sheet with no used cells, returns the section with no captions or rows.
                return lSection;
            }

            foreach (IXLRangeRow lRow in lRange.Rows().ToList())
            {
                if (lIsColumn)
                {
                    // Cleared on the first pass, so only the first range row is read as captions.
                    lIsColumn = false;
                    foreach (IXLCell lCell in lRow.Cells().ToList())
                    {
                        string lCellText = lCell.GetFormattedString();
                        bool lCellBold = lCell.Style.Font.Bold;
                        bool lCellUnderline = lCell.Style.Font.Underline != XLFontUnderlineValues.None;
                        // Caption height is passed as 0 and caption width comes from the sheet
                        // column's width, while data cells below pass width 0.
                        int lCellHeight = 0;
                        int lCellWidth = getCellWidthAsPixels(lCell);
                        ReportBuilder.HorizontalAlignment lCellAlignment = getCellAlignment(lCell);
                        getCellColor(lCell.Style.Font, lCell.Style.Fill, out string lFontColor, out string lBackColor);

                        Report.Column lColumn = mBuilder.NewColumn(lCellText, lCellBold, lCellUnderline, lFontColor, lBackColor, lCellHeight, 0, lCellWidth, lCellAlignment);
                        lSection.Columns.Add(lColumn);
                    }
                }
                else
                {
                    // Every data row gets the same fixed arguments, the same ones
                    // EmployeeSettingsReport passes to NewRow.
                    Report.Row lReportRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);
                    foreach (IXLCell lCell in lRow.Cells().ToList())
                    {
                        string lCellText = lCell.GetFormattedString();
                        bool lCellBold = lCell.Style.Font.Bold;
                        bool lCellUnderline = lCell.Style.Font.Underline != XLFontUnderlineValues.None;
                        int lCellWidth = 0;
                        ReportBuilder.HorizontalAlignment lCellAlignment = getCellAlignment(lCell);
                        getCellColor(lCell.Style.Font, lCell.Style.Fill, out string lFontColor, out string lBackColor);
                        Report.Cell lReportCell = mBuilder.NewCell(lCellText, -1, Report.EntityTypeEnum.None, lCellBold, lCellUnderline, lFontColor, lBackColor, lCellWidth, lCellAlignment);
                        lReportRow.Cells.Add(lReportCell);
                    }
                    lSection.Rows.Add(lReportRow);
                }
            }
            return lSection;
        }

        private int startOnFirstDataRow(IXLWorksheet pWorksheet)
        {
            int firstRowNum = pWorksheet.FirstRowUsed().RowNumber();
            if (firstRowNum != 1)
            {
                while (pWorksheet.Row(1).IsEmpty())
                {
                    pWorksheet.Row(1).Delete();
                }
                firstRowNum = pWorksheet.FirstRowUsed().RowNumber();
            }
            return firstRowNum;
        }

        /// <summary>
        /// Get the column width of the cell in pixels, NOT EXCEL UNITS
        /// </summary>
        private int getCellWidthAsPixels(IXLCell cell)
        {
            // The width in Excel units is multiplied by 9 and rounded by Convert.ToInt32 to the
            // nearest integer, ties to even. A width of 8.43 gives 75.87, which is returned as 76.
            double lRatio = 9.0;
            return Convert.ToInt32(cell.WorksheetColumn().Width * lRatio);
        }

        /// <summary>
        /// Only Center and Right are kept; General, Justify and every other Excel value become
        /// left.
        /// </summary>
        private ReportBuilder.HorizontalAlignment getCellAlignment(IXLCell cell)
        {
            switch (cell.Style.Alignment.Horizontal)
            {
                case XLAlignmentHorizontalValues.Center:
                    return ReportBuilder.HorizontalAlignment.center;
                case XLAlignmentHorizontalValues.Right:
                    return ReportBuilder.HorizontalAlignment.right;
                default:
                    return ReportBuilder.HorizontalAlignment.left;
            }
        }

        private void getCellColor(IXLFont pFont, IXLFill pFill, out string outFontColor, out string outBackColor)
        {
            //fontcolor is defaulted to black and background color is defaulted to transparent
            outFontColor = getColorFromExcel(pFont.FontColor, true);
            outBackColor = getColorFromExcel(pFill.BackgroundColor, false);
        }

        /// <summary>
        /// The default set first stays in place for any colour type or theme colour not listed
        /// below.
        /// </summary>
        private string getColorFromExcel(XLColor pExcelColor, bool pIsForeColor)
        {
            string lColor = "";
            if (pIsForeColor)
                lColor = Color.Black.ToHtmlColor();
            else
                lColor = Color.Transparent.ToHtmlColor();


            switch (pExcelColor.ColorType)
            {
                case XLColorType.Color:
                    lColor = pExcelColor.Color.ToHtmlColor();
                    break;
                // Indexed colours are read through the same Color property as direct colours.
                case XLColorType.Indexed:
                    lColor = pExcelColor.Color.ToHtmlColor();
                    break;
                case XLColorType.Theme:
                    // Theme colours are looked up by slot in the theme of mExcelView's workbook.
                    switch (pExcelColor.ThemeColor)
                    {
                        case XLThemeColor.Background1:
                            lColor = mExcelView.WorkBook.Theme.Background1.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Text1:
                            lColor = mExcelView.WorkBook.Theme.Text1.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Background2:
                            lColor = mExcelView.WorkBook.Theme.Background2.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Text2:
                            lColor = mExcelView.WorkBook.Theme.Text2.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Accent1:
                            lColor = mExcelView.WorkBook.Theme.Accent1.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Accent2:
                            lColor = mExcelView.WorkBook.Theme.Accent2.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Accent3:
                            lColor = mExcelView.WorkBook.Theme.Accent3.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Accent4:
                            lColor = mExcelView.WorkBook.Theme.Accent4.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Accent5:
                            lColor = mExcelView.WorkBook.Theme.Accent5.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Accent6:
                            lColor = mExcelView.WorkBook.Theme.Accent6.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.Hyperlink:
                            lColor = mExcelView.WorkBook.Theme.Hyperlink.Color.ToHtmlColor();
                            break;
                        case XLThemeColor.FollowedHyperlink:
                            lColor = mExcelView.WorkBook.Theme.FollowedHyperlink.Color.ToHtmlColor();
                            break;
                    }
                    break;
            }
            return lColor;
        }

        /// <summary>
        /// Returns the report built during construction; no further parsing happens here.
        /// </summary>
        internal Report GetReportViewer()
        {
            return mReportViewer;
        }
    }
}
