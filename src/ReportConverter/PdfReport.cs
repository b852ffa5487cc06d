/*
 * Renders a Report as an A4 PDF with PDFsharp, writing text line by line down the page. GetBytes
 * drives the layout, while WriteSections and WriteRows turn sections and nested rows into cell
 * lines through WriteCells. Every line ends in NextLine, which moves the shared vertical position
 * mY and calls NewPage once the bottom margin is passed. mGraphics always draws on the newest
 * page.
 */
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        private Report mReport;

        /// <summary>
        /// Runs before the first PdfReport is created, and so before the mFont and mBoldFont
        /// initializers build their XFont objects. A resolver already set elsewhere is left in
        /// place.
        /// </summary>
        static PdfReport()
        {
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new PdfFontResolver();
        }

        /// <summary>
        /// Both values are in points. A4 is about 595 by 842 points, so lines start at y 40 and a
        /// page holds 55 lines, at y 40 to 796, before y passes 802.
        /// </summary>
        private const double Margin = 40;
        private const double LineHeight = 14;
        private readonly XFont mFont = new XFont("DejaVu Sans", 8, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        private readonly XFont mBoldFont = new XFont("DejaVu Sans", 8, XFontStyleEx.Bold, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
        private PdfDocument mDocument;
        private XGraphics mGraphics;
        private double mY;

        /// <summary>
        /// The report as a PDF in the layout of ConvertToExcel: the header block, then each section's
        /// column captions and rows (sub-rows indented under their row), then each page after the
        /// default page under its name. A4, one line per row, columns of equal width.
        /// </summary>
        public byte[] GetBytes()
        {
            mDocument = new PdfDocument();
            NewPage();
            WriteLine(GarletorUtils.GarletorCache.ActiveVenue.Name, mBoldFont);
            WriteLine("", mFont);
            WriteLine(mReport.Header, mBoldFont);
            foreach (string lSubHeader in mReport.SubHeaders)
                WriteLine(lSubHeader, mBoldFont);
            WriteLine("Generated for " + mReport.StartDate + " to " + mReport.EndDate, mBoldFont);
            WriteLine("Generated on " + mReport.DateGenerated, mBoldFont);
            WriteLine("", mFont);
            foreach (string lDescription in mReport.Description)
                WriteLine(lDescription, mFont);
            WriteLine("", mFont);
            // Default sections are written unless the report has pages and hides the default page,
            // the same rule ToExcelReport follows.
            if (mReport.Pages == null || mReport.Pages.Count == 0 || !mReport.HideDefaultPage)
                WriteSections(mReport.Sections);
            if (mReport.Pages != null)
            {
                foreach (Report.Page lPage in mReport.Pages)
                {
                    NewPage();
                    WriteLine(lPage.Name, mBoldFont);
                    WriteLine("", mFont);
                    WriteSections(lPage.Sections);
                }
            }
            // The last page's graphics object is disposed before Save; each earlier one was
            // disposed by NewPage.
            mGraphics.Dispose();
            using (MemoryStream lStream = new MemoryStream())
            {
                // The false argument leaves the MemoryStream open so that ToArray can still read
                // it.
                mDocument.Save(lStream, false);
                return lStream.ToArray();
            }
        }

        private void NewPage()
        {
            mGraphics?.Dispose();
            PdfPage lPage = mDocument.AddPage();
            lPage.Size = PdfSharp.PageSize.A4;
            mGraphics = XGraphics.FromPdfPage(lPage);
            mY = Margin;
        }

        private void NextLine()
        {
            mY += LineHeight;
            if (mY > mGraphics.PageSize.Height - Margin)
                NewPage();
        }

        private void WriteLine(string pText, XFont pFont)
        {
            mGraphics.DrawString(pText ?? "", pFont, XBrushes.Black, Margin, mY, XStringFormats.TopLeft);
            NextLine();
        }

        /// <summary>
        /// Each cell starts at an equal slice of the text width after the indent; with 4 columns,
        /// cells are (595 - 80) / 4, about 129 points, apart. Max guards against zero columns.
        /// pBold needs at least as many entries as pTexts.
        /// </summary>
        private void WriteCells(List<string> pTexts, List<bool> pBold, double pIndent, int pColumns)
        {
            double lWidth = (mGraphics.PageSize.Width - 2 * Margin) / System.Math.Max(pColumns, 1);
            for (int i = 0; i < pTexts.Count; i++)
                mGraphics.DrawString(pTexts[i] ?? "", pBold[i] ? mBoldFont : mFont, XBrushes.Black, Margin + pIndent + i * lWidth, mY, XStringFormats.TopLeft);
            NextLine();
        }

        private void WriteSections(List<Report.Section> pSections)
        {
            foreach (Report.Section lSection in pSections)
            {
                // Captions always print bold, and a blank line follows each section's rows.
                List<string> lCaptions = lSection.Columns.ConvertAll(c => c.Text);
                WriteCells(lCaptions, lCaptions.ConvertAll(c => true), 0, lSection.Columns.Count);
                WriteRows(lSection.Rows, 0, lSection.Columns.Count);
                WriteLine("", mFont);
            }
        }

        private void WriteRows(List<Report.Row> pRows, double pIndent, int pColumns)
        {
            foreach (Report.Row lRow in pRows)
            {
                // A cell is bold if either it or its row is bold. Each nesting level of sub-rows
                // is indented 10 more points, so a sub-row of a sub-row starts 20 points in.
                WriteCells(lRow.Cells.ConvertAll(c => c.Text), lRow.Cells.ConvertAll(c => c.Style.Bold || lRow.Style.Bold), pIndent, pColumns);
                if (lRow.SubRows != null)
                    WriteRows(lRow.SubRows, pIndent + 10, pColumns);
            }
        }
    }
}
