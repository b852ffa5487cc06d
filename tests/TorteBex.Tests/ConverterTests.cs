/*
 * Converts reports to and from Excel. One test checks the header block, bold column row and page
 * sheets that ConvertToExcel writes, read back through ClosedXML. The others build sheets with the
 * project's ClosedXML wrapper class and check the Report that ConvertFromExcel makes of them. One
 * sheet becomes one section on the default page. Several sheets become named pages and hide the
 * default page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using TorteBex.ReportConverter;
using Xunit;
using HorizontalAlignment = System.Windows.Forms.HorizontalAlignment;

namespace TorteBex.Tests
{
    public class ConverterTests
    {
        public ConverterTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void ConvertToExcel_WritesTheHeaderBlockSectionsAndPagesAsSheets()
        {
            ReportBuilder lBuilder = new ReportBuilder();
            // The report is built with one subheader and one description line, then a date range
            // that must come out as "Generated for 01/03/2024 to 02/03/2024".
            Report lReport = new Report("Night Audit", new List<string> { "All rooms" }, new List<string> { "Rooms sold per night." },
                                        new DateTime(2024, 3, 1), new DateTime(2024, 3, 2));
            Report.Section lSection = lBuilder.NewSection();
            lSection.Columns.Add(lBuilder.NewColumn("Room"));
            lSection.Columns.Add(lBuilder.NewColumn("Guest"));
            Report.Row lRow = lBuilder.NewRow();
            lRow.Cells.Add(lBuilder.NewCell("101"));
            lRow.Cells.Add(lBuilder.NewCell("Anna Smith"));
            lSection.Rows.Add(lRow);
            lReport.AddSection(lSection);
            // Adding the section as a page as well yields a second worksheet, so the workbook has
            // two sheets.
            lReport.AddPage("Arrivals: today", lSection);

            using (XLWorkbook lBook = new XLWorkbook(new MemoryStream(Converter.ConvertToExcel(lReport))))
            {
                Assert.Equal(2, lBook.Worksheets.Count);
                IXLWorksheet lSheet = lBook.Worksheet(1);
                string[] lColumnA = lSheet.Column(1).CellsUsed().Select(c => c.GetString()).ToArray();
                // Column A opens with the fixed hotel line, the header, the subheader and the date
                // range. The fifth used cell is the "Generated on" stamp; the description follows
                // somewhere after it.
                Assert.Equal(new[] { "Hotel Torte", "Night Audit", "All rooms", "Generated for 01/03/2024 to 02/03/2024" }, lColumnA.Take(4));
                Assert.Contains("Rooms sold per night.", lColumnA);
                Assert.StartsWith("Generated on ", lColumnA[4]);
                IXLCell lRoom = lSheet.CellsUsed().First(c => c.GetString() == "Room");
                Assert.Equal("Guest", lRoom.CellRight().GetString());
                Assert.Equal("Anna Smith", lRoom.CellBelow().CellRight().GetString());
                Assert.True(lRoom.Style.Font.Bold);
                IXLWorksheet lPage = lBook.Worksheet(2);
                // Excel forbids ':' in sheet names, so the page name "Arrivals: today" is expected
                // as "Arrivals- today".
                Assert.Equal("Arrivals- today", lPage.Name);
                // On a page sheet the column row is row 1, so the first data cell is at row 2,
                // column 1.
                Assert.Equal("101", lPage.Cell(2, 1).GetString());
            }
        }

        [Fact]
        public void ConvertFromExcel_OneSheetIsOneSectionWithItsColumnsStylesAndRows()
        {
            ClosedXML lSheet = new ClosedXML("Rooms");
            // The data starts at row 2, column 2. The converter must take the first used row as
            // the column row and the next as data, whatever the offset.
            lSheet.setCellValue(2, 2, "Room");
            lSheet.setCellValue(2, 3, "Rate");
            lSheet.setRowFontBold(2);
            // A column width of 10 is expected back as a style width of 90.
            lSheet.setColWidth(3, 10);
            lSheet.setCellValue(3, 2, "101");
            lSheet.setCellValue(3, 3, 950.5m);
            lSheet.setCellAlignment(3, 3, HorizontalAlignment.Right);
            lSheet.setCellFontColor(3, 2, Color.Red);
            lSheet.setCellColor(3, 2, Color.Yellow);

            // An empty header makes the converter use the sheet name "Rooms" as the report header.
            Report lReport = Converter.ConvertFromExcel(lSheet, "", new List<string> { "Rates" }, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

            Assert.Equal("Rooms", lReport.Header);
            Assert.False(lReport.HideDefaultPage);
            Assert.Null(lReport.Pages);
            Report.Section lSection = Assert.Single(lReport.Sections);
            Assert.Equal(new[] { "Room", "Rate" }, lSection.Columns.Select(c => c.Text));
            Assert.True(lSection.Columns[0].Style.Bold);
            Assert.Equal(90, lSection.Columns[1].Style.Width);
            Report.Row lRow = Assert.Single(lSection.Rows);
            Assert.Equal("101", lRow.Cells[0].Text);
            Assert.Equal("right", lRow.Cells[1].Style.Alignment);
            Assert.Equal(Color.Red.ToArgb(), ColorTranslator.FromHtml(lRow.Cells[0].Style.FontColor).ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), ColorTranslator.FromHtml(lRow.Cells[0].Style.BackColor).ToArgb());
            // A cell given no font colour is expected to read back as black.
            Assert.Equal(Color.Black.ToArgb(), ColorTranslator.FromHtml(lRow.Cells[1].Style.FontColor).ToArgb());
        }

        [Fact]
        public void ConvertFromExcel_SeveralSheetsArePagesAndTheDefaultPageIsHidden()
        {
            ClosedXML lSheets = new ClosedXML("Arrivals");
            lSheets.setCellValue(1, 1, "Guest");
            lSheets.setCellValue(2, 1, "Anna Smith");
            // Adding a sheet moves the following writes to it, so Departures gets its own header
            // and two data rows.
            lSheets.addSheet("Departures");
            lSheets.setCellValue(1, 1, "Guest");
            lSheets.setCellValue(2, 1, "Ben Jones");
            lSheets.setCellValue(3, 1, "Cara Brown");

            // This overload takes a subheader list and a description list. A non-empty header is
            // kept as given rather than replaced by a sheet name.
            Report lReport = Converter.ConvertFromExcel(lSheets, "Front Desk", new List<string> { "Today" }, new List<string>(), DateTime.Today, DateTime.Today);

            Assert.Equal("Front Desk", lReport.Header);
            Assert.Equal(new[] { "Today" }, lReport.SubHeaders);
            Assert.True(lReport.HideDefaultPage);
            Assert.Equal(new[] { "Arrivals", "Departures" }, lReport.Pages.Select(p => p.Name));
            Assert.Equal(2, lReport.Pages[1].Sections[0].Rows.Count);
            Assert.Equal("Anna Smith", lReport.Pages[0].Sections[0].Rows[0].Cells[0].Text);
        }
    }
}
