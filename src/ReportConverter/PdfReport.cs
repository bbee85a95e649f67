using GarletorUtils;

namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        private Report mReport;

        /// <summary>
        /// Always returns an empty array. No PDF content is produced.
        /// </summary>
        public byte[] GetBytes()
        {
            return new byte[0];
        }
    }
}
