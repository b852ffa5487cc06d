using System;
using System.Drawing;
using System.IO;
using ClosedXML.Excel;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace TorteBex
{
    /// <summary>
    /// The reports' spreadsheet writer over ClosedXML.Excel: one workbook and a current sheet, with
    /// 1-based rows and columns. Sheet names are made safe for Excel (31 characters, none of : \ / ? * [ ]).
    /// </summary>
    public class ClosedXML
    {
        private readonly XLWorkbook mWorkBook = new XLWorkbook();
        private IXLWorksheet mSheet;

        public ClosedXML(string pSheetName)
        {
            mSheet = mWorkBook.Worksheets.Add(SafeSheetName(pSheetName));
        }

        public XLWorkbook WorkBook { get { return mWorkBook; } }

        private static string SafeSheetName(string pName)
        {
            string lName = string.IsNullOrEmpty(pName) ? "Sheet" : pName;
            foreach (char lChar in new[] { ':', '\\', '/', '?', '*', '[', ']' })
                lName = lName.Replace(lChar, '-');
            return lName.Length > 31 ? lName.Substring(0, 31) : lName;
        }

        private static XLAlignmentHorizontalValues ToXL(HorizontalAlignment pAlignment)
        {
            switch (pAlignment)
            {
                case HorizontalAlignment.Center: return XLAlignmentHorizontalValues.Center;
                case HorizontalAlignment.Right: return XLAlignmentHorizontalValues.Right;
                default: return XLAlignmentHorizontalValues.Left;
            }
        }

        private IXLCell Cell(int pRow, int pCol) { return mSheet.Cell(pRow, pCol); }

        public void setCellValue(int pRow, int pCol, object pValue)
        {
            Cell(pRow, pCol).Value = XLCellValue.FromObject(pValue);
        }

        public void setCellFormat(int pRow, int pCol, string pNumberFormat) { Cell(pRow, pCol).Style.NumberFormat.Format = pNumberFormat; }
        public void setCellAlignment(int pRow, int pCol, HorizontalAlignment pAlignment) { Cell(pRow, pCol).Style.Alignment.Horizontal = ToXL(pAlignment); }
        public void setCellFontBold(int pRow, int pCol) { Cell(pRow, pCol).Style.Font.Bold = true; }
        public void setCellFontSize(int pRow, int pCol, int pFontSize) { Cell(pRow, pCol).Style.Font.FontSize = pFontSize; }
        public void setCellFontColor(int pRow, int pCol, Color pColor) { Cell(pRow, pCol).Style.Font.FontColor = XLColor.FromColor(pColor); }
        public void setCellColor(int pRow, int pCol, Color pColor) { Cell(pRow, pCol).Style.Fill.BackgroundColor = XLColor.FromColor(pColor); }

        public void setCellBordersThin(int pRow, int pCol, Color pColor)
        {
            IXLBorder lBorder = Cell(pRow, pCol).Style.Border;
            lBorder.OutsideBorder = XLBorderStyleValues.Thin;
            lBorder.OutsideBorderColor = XLColor.FromColor(pColor);
        }

        public void setCellFormula1(int pRow, int pCol, string pFormula) { Cell(pRow, pCol).FormulaA1 = pFormula; }
        public void setCellSumFormula1(int pRow, int pCol, string pFormula) { Cell(pRow, pCol).FormulaA1 = pFormula; }

        /// <summary>Writes =SUM over the range from (pFromRow, pFromCol) to (pToRow, pToCol).</summary>
        public void setCellSumFormula(int pRow, int pCol, int pFromRow, int pFromCol, int pToRow, int pToCol, int pSheet)
        {
            Cell(pRow, pCol).FormulaA1 = "SUM(" + getCellName(pFromRow, pFromCol) + ":" + getCellName(pToRow, pToCol) + ")";
        }

        public string getCellName(int pRow, int pCol) { return Cell(pRow, pCol).Address.ToString(); }

        public void setColWidth(int pCol, int pWidth) { mSheet.Column(pCol).Width = pWidth; }
        public void setColWidthHidden(int pCol) { mSheet.Column(pCol).Hide(); }
        public void setColAlignment(int pCol, HorizontalAlignment pAlignment) { mSheet.Column(pCol).Style.Alignment.Horizontal = ToXL(pAlignment); }
        public void setColFormat(int pCol, string pNumberFormat) { mSheet.Column(pCol).Style.NumberFormat.Format = pNumberFormat; }
        public void setColFormatText(int pCol) { setColFormat(pCol, "@"); }
        public void setColFontSize(int pCol, int pFontSize) { mSheet.Column(pCol).Style.Font.FontSize = pFontSize; }
        public void setColFontBold(int pCol) { mSheet.Column(pCol).Style.Font.Bold = true; }
        public void setColFontUnderline(int pCol) { mSheet.Column(pCol).Style.Font.Underline = XLFontUnderlineValues.Single; }

        public void setRowFontBold(int pRow) { mSheet.Row(pRow).Style.Font.Bold = true; }
        public void setRowFontSize(int pRow, int pFontSize) { mSheet.Row(pRow).Style.Font.FontSize = pFontSize; }
        public void setRowFontUnderline(int pRow) { mSheet.Row(pRow).Style.Font.Underline = XLFontUnderlineValues.Single; }
        public void setRowFontColor(int pRow, Color pColor) { mSheet.Row(pRow).Style.Font.FontColor = XLColor.FromColor(pColor); }
        public void setRowColor(int pRow, Color pColor) { mSheet.Row(pRow).Style.Fill.BackgroundColor = XLColor.FromColor(pColor); }
        public void setRowHeight(int pRow, int pHeight) { mSheet.Row(pRow).Height = pHeight; }
        public void setRowWrapText(int pRow) { mSheet.Row(pRow).Style.Alignment.WrapText = true; }
        public void setRowAlignment(int pRow, HorizontalAlignment pAlignment) { mSheet.Row(pRow).Style.Alignment.Horizontal = ToXL(pAlignment); }
        public void setRowFormat(int pRow, string pNumberFormat) { mSheet.Row(pRow).Style.NumberFormat.Format = pNumberFormat; }

        /// <summary>The number format for amounts, with the active venue's currency symbol.</summary>
        public string getCurrencyFormat()
        {
            return "\"" + GarletorUtils.GarletorCache.ActiveVenue.CurrencySymbol + "\" #,##0.00";
        }

        public void setPageOrientation(bool pLandscape)
        {
            mSheet.PageSetup.PageOrientation = pLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        /// <summary>Adds a sheet and makes it the current one.</summary>
        public void addSheet(string pSheetName) { mSheet = mWorkBook.Worksheets.Add(SafeSheetName(pSheetName)); }

        /// <summary>Makes the sheet at the 1-based index the current one.</summary>
        public void setActiveSheet(int pSheetIndex)
        {
            mSheet = mWorkBook.Worksheet(pSheetIndex);
            mSheet.SetTabActive();
        }

        public void setActiveSheetName(string pSheetName) { mSheet.Name = SafeSheetName(pSheetName); }
        public string getActiveSheetName() { return mSheet.Name; }

        public void group(int pFromRow, int pToRow) { mSheet.Rows(pFromRow, pToRow).Group(); }
        public void collapseRows() { mSheet.CollapseRows(); }
        public void adjustToContents() { mSheet.Columns().AdjustToContents(); }

        /// <summary>Sorts the rows of the range by one of its columns; a range with no rows is left as it is.</summary>
        public void Sort(int pFromRow, int pFromCol, int pToRow, int pToCol, int pSortCol, bool pAscending)
        {
            if (pToRow < pFromRow)
                return;
            mSheet.Range(pFromRow, pFromCol, pToRow, pToCol).Sort(pSortCol, pAscending ? XLSortOrder.Ascending : XLSortOrder.Descending);
        }

        /// <summary>The workbook as .xlsx bytes, saved to a fresh stream each time.</summary>
        public byte[] GetAsStreamBytes()
        {
            using (MemoryStream lStream = new MemoryStream())
            {
                mWorkBook.SaveAs(lStream);
                return lStream.ToArray();
            }
        }
    }
}
