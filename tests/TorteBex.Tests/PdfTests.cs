/*
 * Renders a small report to PDF and checks that its header and cell texts appear in the page
 * content. ContentText makes the file searchable by inflating every stream it can and appending
 * the result to the raw bytes read as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using TorteBex.ReportConverter;
using Xunit;

namespace TorteBex.Tests
{
    public class PdfTests
    {
        // The text of every content stream of the PDF, inflated.
        private static string ContentText(byte[] pPdf)
        {
            // Code page 28591 maps each byte to one character, so string indexes equal byte
            // offsets into pPdf.
            string lRaw = Encoding.GetEncoding(28591).GetString(pPdf);
            // The raw text is kept as well, so text in streams that are not compressed can still
            // be found.
            StringBuilder lText = new StringBuilder(lRaw);
            for (int lAt = lRaw.IndexOf("stream\n"); lAt >= 0; lAt = lRaw.IndexOf("stream\n", lAt + 1))
            {
                int lStart = lAt + "stream\n".Length, lEnd = lRaw.IndexOf("endstream", lStart);
                if (lEnd < 0) break;
                try
                {
                    // The two skipped bytes are the zlib header of a Flate stream, which
                    // DeflateStream does not read. DeflateStream stops at the end of the deflate
                    // data and ignores the bytes before endstream.
                    using (var lInflate = new DeflateStream(new MemoryStream(pPdf, lStart + 2, lEnd - lStart - 2), CompressionMode.Decompress))
                    using (var lReader = new StreamReader(lInflate, Encoding.GetEncoding(28591)))
                        lText.Append(lReader.ReadToEnd());
                }
                catch (Exception lError) when (lError is IOException || lError is InvalidDataException) { }
            }
            return lText.ToString();
        }

        [Fact]
        public void ConvertToPDF_HoldsTheHeaderAndTheCellsOfEachSectionAndPage()
        {
            TestDatabase.Create();
            ReportBuilder lBuilder = new ReportBuilder();
            // Two sections with one guest cell each are added, followed by a named page.
            Report lReport = new Report("Night Audit", new List<string>(), new List<string>(), new DateTime(2024, 3, 1), new DateTime(2024, 3, 2));
            foreach (string lGuest in new[] { "Anna Smith", "Ben Jones" })
            {
                Report.Section lSection = lBuilder.NewSection();
                lSection.Columns.Add(lBuilder.NewColumn("Guest"));
                Report.Row lRow = lBuilder.NewRow();
                lRow.Cells.Add(lBuilder.NewCell(lGuest));
                lSection.Rows.Add(lRow);
                lReport.AddSection(lSection);
            }
            Report.Section lPageSection = lBuilder.NewSection();
            lPageSection.Columns.Add(lBuilder.NewColumn("Room"));
            lReport.AddPage("Rooms", lPageSection);

            byte[] lPdf = Converter.ConvertToPDF(lReport);

            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(lPdf, 0, 4));
            string lText = ContentText(lPdf);
            // Text in a PDF content stream is written as a literal string in parentheses, so each
            // expected text is wrapped in them. The list also includes the venue's header.
            foreach (string lExpected in new[] { "Hotel Torte", "Night Audit", "Anna Smith", "Ben Jones", "Rooms" })
                Assert.Contains("(" + lExpected + ")", lText);
        }
    }
}
