/*
 * Builds a PdfReport around the given Report, kept in mReport.
 */
namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        public PdfReport(Report pReport)
        {
            mReport = pReport;
        }
    }
}
