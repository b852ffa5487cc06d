/*
 * Builds an .xlsx workbook for reports through ClosedXML. Callers write values, formulas and
 * styles cell by cell, row by row or column by column, and every such call goes to whichever sheet
 * the constructor, addSheet or setActiveSheet made current. ClosedXML cannot build charts, so
 * CreateChart only records each chart's placement and cell ranges in mCharts. GetAsStreamBytes
 * then saves the workbook to memory, reopens those bytes with the Open XML SDK and adds each
 * recorded chart as a drawing and chart part on its sheet before returning the bytes. Set number
 * formats before the values that depend on them, and give sheets their final names before
 * recording charts on them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using Color = System.Drawing.Color;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace TorteBex
{
    /// <summary>
    /// The reports' spreadsheet writer over ClosedXML.Excel: one workbook and a current sheet, with
    /// 1-based rows and columns. Sheet names are made safe for Excel (31 characters, none of : \ / ? * [ ]).
    /// </summary>
    public class ClosedXML
    {
        /// <summary>
        /// The one workbook that all sheets belong to; WorkBook exposes it so callers can reach
        /// ClosedXML directly.
        /// </summary>
        private readonly XLWorkbook mWorkBook = new XLWorkbook();
        /// <summary>
        /// The sheet that every cell, row, column, sort, group and page call acts on; only the
        /// constructor, addSheet and setActiveSheet change it.
        /// </summary>
        private IXLWorksheet mSheet;
        /// <summary>
        /// Charts recorded by CreateChart, in call order. They stay recorded, and each
        /// GetAsStreamBytes call adds all of them to its freshly saved copy, so no single result
        /// contains a chart twice.
        /// </summary>
        private readonly List<Chart> mCharts = new List<Chart>();

        /// <summary>
        /// The only chart kind; AddChart always builds a percent-stacked line chart.
        /// </summary>
        public enum ChartTypes { xlLineStacked100 }

        /// <summary>A chart that CreateChart recorded, added to the package when it is saved.</summary>
        private class Chart
        {
            /// <summary>
            /// Rows are kept as digit strings and columns as letters because they go straight into
            /// A1 references such as $C$5. FirstRow is parsed to a number only in AddChart, to find
            /// the row above it.
            /// </summary>
            public string SheetName, FirstRow, LastRow, CategoryCol, Title;
            public string[] SeriesCols;
            /// <summary>
            /// Position and size are in pixels and are converted to EMUs when the anchor is
            /// written.
            /// </summary>
            public int Left, Top, Width, Height;
        }

        public ClosedXML(string pSheetName)
        {
            // The first sheet becomes current at once, so the cell calls work without a call to
            // addSheet.
            mSheet = mWorkBook.Worksheets.Add(SafeSheetName(pSheetName));
        }

        public XLWorkbook WorkBook { get { return mWorkBook; } }

        private static string SafeSheetName(string pName)
        {
            // A null or empty name becomes "Sheet". Each forbidden character becomes a hyphen, so
            // "Sales: Jan/Feb" becomes "Sales- Jan-Feb", and only then is the result cut to 31
            // characters.
            string lName = string.IsNullOrEmpty(pName) ? "Sheet" : pName;
            foreach (char lChar in new[] { ':', '\\', '/', '?', '*', '[', ']' })
                lName = lName.Replace(lChar, '-');
            // Two names that come out the same after replacing and cutting are not told apart
            // here.
            return lName.Length > 31 ? lName.Substring(0, 31) : lName;
        }

        private static XLAlignmentHorizontalValues ToXL(HorizontalAlignment pAlignment)
        {
            // Left and any other value map to Left, so only Center and Right change the default.
            switch (pAlignment)
            {
                case HorizontalAlignment.Center: return XLAlignmentHorizontalValues.Center;
                case HorizontalAlignment.Right: return XLAlignmentHorizontalValues.Right;
                default: return XLAlignmentHorizontalValues.Left;
            }
        }

        private IXLCell Cell(int pRow, int pCol) { return mSheet.Cell(pRow, pCol); }

        /// <summary>Writes the value; into a cell formatted as text ("@") it writes the value's text.</summary>
        public void setCellValue(int pRow, int pCol, object pValue)
        {
            IXLCell lCell = Cell(pRow, pCol);
            // The text check uses the cell's number format at the moment of writing. A value
            // written before the cell's format is "@" stays a number; once the format is "@", 123
            // is written as the text "123". Null is passed on unchanged.
            lCell.Value = XLCellValue.FromObject(pValue != null && lCell.Style.NumberFormat.Format == "@" ? pValue.ToString() : pValue);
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
            // Sets all four outer edges of this one cell to thin lines in the given colour.
            lBorder.OutsideBorder = XLBorderStyleValues.Thin;
            lBorder.OutsideBorderColor = XLColor.FromColor(pColor);
        }

        public void setCellFormula1(int pRow, int pCol, string pFormula) { Cell(pRow, pCol).FormulaA1 = pFormula; }
        public void setCellSumFormula1(int pRow, int pCol, string pFormula) { Cell(pRow, pCol).FormulaA1 = pFormula; }

        /// <summary>Writes =SUM over the range from (pFromRow, pFromCol) to (pToRow, pToCol).</summary>
        public void setCellSumFormula(int pRow, int pCol, int pFromRow, int pFromCol, int pToRow, int pToCol, int pSheet)
        {
            // Both corners go through getCellName, so a range from (2, 3) to (10, 3) gives the
            // cell SUM(C2:C10), referring to cells of the current sheet.
            Cell(pRow, pCol).FormulaA1 = "SUM(" + getCellName(pFromRow, pFromCol) + ":" + getCellName(pToRow, pToCol) + ")";
        }

        /// <summary>
        /// Gives the A1 address of the cell on the current sheet, for example C2 for row 2, column
        /// 3.
        /// </summary>
        public string getCellName(int pRow, int pCol) { return Cell(pRow, pCol).Address.ToString(); }

        public void setColWidth(int pCol, int pWidth) { mSheet.Column(pCol).Width = pWidth; }
        public void setColWidthHidden(int pCol) { mSheet.Column(pCol).Hide(); }
        public void setColAlignment(int pCol, HorizontalAlignment pAlignment) { mSheet.Column(pCol).Style.Alignment.Horizontal = ToXL(pAlignment); }
        public void setColFormat(int pCol, string pNumberFormat) { mSheet.Column(pCol).Style.NumberFormat.Format = pNumberFormat; }
        /// <summary>
        /// Sets "@" on the column so that later setCellValue calls in it write text.
        /// </summary>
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
            // The symbol is wrapped in double quotes so Excel shows it as literal text before the
            // amount: a symbol of R gives "R" #,##0.00, which shows 1234.5 as R 1,234.50. The
            // first call loads the active venue from the database.
            return "\"" + GarletorUtils.GarletorCache.ActiveVenue.CurrencySymbol + "\" #,##0.00";
        }

        public void setPageOrientation(bool pLandscape)
        {
            // Applies only to the current sheet's page setup; other sheets keep their own.
            mSheet.PageSetup.PageOrientation = pLandscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }

        /// <summary>Adds a sheet and makes it the current one.</summary>
        public void addSheet(string pSheetName) { mSheet = mWorkBook.Worksheets.Add(SafeSheetName(pSheetName)); }

        /// <summary>Makes the sheet at the 1-based index the current one.</summary>
        public void setActiveSheet(int pSheetIndex)
        {
            // The index is 1-based and counts sheets in workbook order; later cell calls go to
            // this sheet.
            mSheet = mWorkBook.Worksheet(pSheetIndex);
            // Also makes this sheet the tab that is selected when the file is opened.
            mSheet.SetTabActive();
        }

        /// <summary>
        /// Renames the current sheet with the same cleaning as new sheets. Charts already recorded
        /// on it keep the old name, and AddChart looks them up by that old name.
        /// </summary>
        public void setActiveSheetName(string pSheetName) { mSheet.Name = SafeSheetName(pSheetName); }
        public string getActiveSheetName() { return mSheet.Name; }

        /// <summary>
        /// Marks the rows as one outline level; a later collapseRows hides the grouped rows of the
        /// current sheet.
        /// </summary>
        public void group(int pFromRow, int pToRow) { mSheet.Rows(pFromRow, pToRow).Group(); }
        public void collapseRows() { mSheet.CollapseRows(); }
        /// <summary>
        /// Widths are measured from the contents present now, so call this after the sheet is
        /// filled.
        /// </summary>
        public void adjustToContents() { mSheet.Columns().AdjustToContents(); }

        /// <summary>Sorts the rows of the range by one of its columns; a range with no rows is left as it is.</summary>
        public void Sort(int pFromRow, int pFromCol, int pToRow, int pToCol, int pSortCol, bool pAscending)
        {
            // An empty data block, such as rows 5 to 4 when a report has no lines, is skipped.
            if (pToRow < pFromRow)
                return;
            mSheet.Range(pFromRow, pFromCol, pToRow, pToCol).Sort(pSortCol, pAscending ? XLSortOrder.Ascending : XLSortOrder.Descending);
        }

        /// <summary>
        /// A 100% stacked line chart on the current sheet, at pLeft/pTop with the size given (in
        /// pixels): the categories are column pCategoryCol and each series one of the two series
        /// columns, from row pFirstRow to pLastRow, named by the cell above its first row.
        /// ClosedXML has no charts, so it is added to the package when the workbook is saved.
        /// </summary>
        public void CreateChart(int pLeft, int pTop, int pWidth, int pHeight, string pFirstRow, string pLastRow, string pCategoryCol,
                                string pSeriesCol1, string pSeriesCol2, string pTitle, ChartTypes pChartType)
        {
            // Only the current sheet's name and the raw parameters are stored, and nothing is
            // checked here. When the workbook is saved, a non-numeric row string or a sheet name
            // that no longer exists makes AddChart throw.
            mCharts.Add(new Chart { SheetName = mSheet.Name, FirstRow = pFirstRow, LastRow = pLastRow, CategoryCol = pCategoryCol, Title = pTitle,
                                    SeriesCols = new[] { pSeriesCol1, pSeriesCol2 }, Left = pLeft, Top = pTop, Width = pWidth, Height = pHeight });
        }

        /// <summary>The workbook as .xlsx bytes, saved to a fresh stream each time.</summary>
        public byte[] GetAsStreamBytes()
        {
            // The stream is written twice: first by the ClosedXML save, then by the SDK edits to
            // the same bytes.
            using (MemoryStream lStream = new MemoryStream())
            {
                mWorkBook.SaveAs(lStream);
                // With no charts recorded, the ClosedXML output is returned untouched.
                if (mCharts.Count > 0)
                    using (SpreadsheetDocument lDocument = SpreadsheetDocument.Open(lStream, true))
                        foreach (Chart lChart in mCharts)
                            AddChart(lDocument.WorkbookPart, lChart);
                // ToArray runs after the SDK document is disposed, which is when its changes are
                // written into the stream; reading earlier would miss the charts.
                return lStream.ToArray();
            }
        }

        private static void AddChart(WorkbookPart pWorkbookPart, Chart pChart)
        {
            // First throws InvalidOperationException when no sheet has the recorded name.
            Sheet lSheet = pWorkbookPart.Workbook.Descendants<Sheet>().First(s => s.Name == pChart.SheetName);
            // The sheet's relationship id leads from the workbook to its worksheet part.
            WorksheetPart lWorksheetPart = (WorksheetPart)pWorkbookPart.GetPartById(lSheet.Id);
            DrawingsPart lDrawingsPart = lWorksheetPart.DrawingsPart;
            // A second chart on the same sheet, or a sheet that already has a drawing, reuses the
            // existing drawings part and its Drawing element, so all charts of a sheet sit in one
            // drawing.
            if (lDrawingsPart == null)
            {
                lDrawingsPart = lWorksheetPart.AddNewPart<DrawingsPart>();
                lDrawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing();
                // The drawing goes before the elements that the schema puts after it.
                OpenXmlElement lAfter = lWorksheetPart.Worksheet.ChildElements.FirstOrDefault(e => e is LegacyDrawing || e is LegacyDrawingHeaderFooter || e is Picture ||
                                                                                                  e is OleObjects || e is Controls || e is WebPublishItems || e is TableParts || e is WorksheetExtensionList);
                // The Drawing element links the worksheet to the new part through the relationship
                // id just created.
                Drawing lDrawing = new Drawing { Id = lWorksheetPart.GetIdOfPart(lDrawingsPart) };
                if (lAfter == null)
                    lWorksheetPart.Worksheet.Append(lDrawing);
                else
                    lWorksheetPart.Worksheet.InsertBefore(lDrawing, lAfter);
            }

            // Single quotes inside the name are doubled and the whole name is quoted, so a sheet
            // named Q1's Sales gives the prefix 'Q1''s Sales'!$. The dollar signs make every
            // reference absolute.
            string lSheetRef = "'" + pChart.SheetName.Replace("'", "''") + "'!$";
            // Percent stacking shows each category's series as shares of their total, which is why
            // the value axis below is formatted as 0%.
            C.LineChart lLineChart = new C.LineChart(new C.Grouping { Val = C.GroupingValues.PercentStacked }, new C.VaryColors { Val = false });
            // The loop index is both the series index and its order, so the series are drawn as
            // given: first column, then second.
            for (uint i = 0; i < pChart.SeriesCols.Length; i++)
            {
                string lCol = pChart.SeriesCols[i];
                C.LineChartSeries lSeries = new C.LineChartSeries(new C.Index { Val = i }, new C.Order { Val = i });
                // The title cell is the one just above the data, so FirstRow "5" with column C
                // names the series from $C$4. When the data starts in row 1 there is no row above,
                // and the series gets no title reference.
                if (int.Parse(pChart.FirstRow) > 1)
                    lSeries.Append(new C.SeriesText(new C.StringReference(new C.Formula(lSheetRef + lCol + "$" + (int.Parse(pChart.FirstRow) - 1)))));
                // Categories and values cover the same rows: FirstRow 5, LastRow 20 and category
                // column A give $A$5:$A$20 and, for column C, $C$5:$C$20.
                lSeries.Append(new C.CategoryAxisData(new C.StringReference(new C.Formula(lSheetRef + pChart.CategoryCol + "$" + pChart.FirstRow + ":$" + pChart.CategoryCol + "$" + pChart.LastRow))),
                               new C.Values(new C.NumberReference(new C.Formula(lSheetRef + lCol + "$" + pChart.FirstRow + ":$" + lCol + "$" + pChart.LastRow))),
                               new C.Smooth { Val = false });
                lLineChart.Append(lSeries);
            }
            // Axis ids 1 and 2 must match the CategoryAxis and ValueAxis below, and each axis
            // names the other as its crossing axis; changing one id means changing all of these
            // places.
            lLineChart.Append(new C.ShowMarker { Val = true }, new C.AxisId { Val = 1 }, new C.AxisId { Val = 2 });

            // Each chart gets its own chart part under the sheet's drawings part.
            ChartPart lChartPart = lDrawingsPart.AddNewPart<ChartPart>();
            lChartPart.ChartSpace = new C.ChartSpace(new C.Chart(
                new C.Title(new C.ChartText(new C.RichText(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph(new A.Run(new A.Text(pChart.Title))))), new C.Overlay { Val = false }),
                new C.AutoTitleDeleted { Val = false },
                new C.PlotArea(new C.Layout(), lLineChart,
                    new C.CategoryAxis(new C.AxisId { Val = 1 }, new C.Scaling(new C.Orientation { Val = C.OrientationValues.MinMax }), new C.Delete { Val = false },
                                       new C.AxisPosition { Val = C.AxisPositionValues.Bottom }, new C.TickLabelPosition { Val = C.TickLabelPositionValues.NextTo },
                                       new C.CrossingAxis { Val = 2 }, new C.Crosses { Val = C.CrossesValues.AutoZero }, new C.AutoLabeled { Val = true },
                                       new C.LabelAlignment { Val = C.LabelAlignmentValues.Center }, new C.LabelOffset { Val = 100 }),
                    new C.ValueAxis(new C.AxisId { Val = 2 }, new C.Scaling(new C.Orientation { Val = C.OrientationValues.MinMax }), new C.Delete { Val = false },
                                    new C.AxisPosition { Val = C.AxisPositionValues.Left }, new C.MajorGridlines(), new C.NumberingFormat { FormatCode = "0%", SourceLinked = false },
                                    new C.TickLabelPosition { Val = C.TickLabelPositionValues.NextTo }, new C.CrossingAxis { Val = 1 },
                                    new C.Crosses { Val = C.CrossesValues.AutoZero }, new C.CrossBetween { Val = C.CrossBetweenValues.Between })),
                new C.Legend(new C.LegendPosition { Val = C.LegendPositionValues.Bottom }, new C.Overlay { Val = false }),
                new C.PlotVisibleOnly { Val = true }));

            // Drawing object ids count up from the anchors already in the drawing: the first chart
            // of a sheet gets 2 and the name "Chart 2", the next gets 3.
            uint lID = (uint)lDrawingsPart.WorksheetDrawing.ChildElements.Count + 2;
            // 914400 EMUs per inch at 96 pixels per inch, so a chart 400 pixels wide becomes
            // 3,810,000 EMUs.
            const long EmuPerPixel = 9525;
            // An absolute anchor fixes the chart by page position and size rather than to cells.
            lDrawingsPart.WorksheetDrawing.Append(new Xdr.AbsoluteAnchor(
                new Xdr.Position { X = pChart.Left * EmuPerPixel, Y = pChart.Top * EmuPerPixel },
                new Xdr.Extent { Cx = pChart.Width * EmuPerPixel, Cy = pChart.Height * EmuPerPixel },
                new Xdr.GraphicFrame(new Xdr.NonVisualGraphicFrameProperties(new Xdr.NonVisualDrawingProperties { Id = lID, Name = "Chart " + lID },
                                                                             new Xdr.NonVisualGraphicFrameDrawingProperties()),
                                     new Xdr.Transform(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 }),
                                     new A.Graphic(new A.GraphicData(new C.ChartReference { Id = lDrawingsPart.GetIdOfPart(lChartPart) })
                                                   { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" })) { Macro = "" },
                new Xdr.ClientData()));
        }
    }
}
