namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        private Report mReport;

        /// <summary>
        /// Always returns an empty array, whatever the report holds.
        /// </summary>
        public byte[] GetBytes()
        {
            return new byte[0];
        }
    }
}
