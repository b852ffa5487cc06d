/*
 * Static entry points for report conversion, where each call builds a one-use converter object and
 * returns its result. The Excel and PDF exports return file bytes. The Excel import returns the
 * Report that FromExcelReport assembles while it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TorteBex.ReportConverter
{
    public class Converter
    {
        public static byte[] ConvertToExcel(Report pReport)
        {
            // ToExcelReport fills its workbook in its constructor, so GetBytes only serializes it.
            ToExcelReport toExcel = new ToExcelReport(pReport);
            return toExcel.GetBytes();
        }
        public static byte[] ConvertToPDF(Report pReport)
        {
            PdfReport toPDF = new PdfReport(pReport);
            return toPDF.GetBytes();
        }
        /// <summary>
        /// Same import as the overload below, but with an empty sub-header list.
        /// </summary>
        public static Report ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate)
        {
            FromExcelReport fromExcel = new FromExcelReport(pExcelView, pHeader, new List<string>(), pDescriptions, pStartDate, pEndDate);
            return fromExcel.GetReportViewer();
        }

        public static Report ConvertFromExcel(ClosedXML pExcelView, string pHeader, List<string> pSubHeaders, List<string> pDescriptions, DateTime pStartDate, DateTime pEndDate)
        {
            FromExcelReport fromExcel = new FromExcelReport(pExcelView, pHeader, pSubHeaders, pDescriptions, pStartDate, pEndDate);
            return fromExcel.GetReportViewer();
        }
    }
}
