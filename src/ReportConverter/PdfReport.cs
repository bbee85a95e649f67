using GarletorUtils;
using System.IO;

namespace TorteBex.ReportConverter
{
    public partial class PdfReport
    {
        private Report mReport;

        /// <summary>
        /// The report as the bytes of a PDF file.
        /// </summary>
        public byte[] GetBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                mDocument.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
