using System;
using SBase;

namespace GarletorUtils
{
    /// <summary>
    /// The venue's accounting exports (close and post).
    /// </summary>
    public class GarletorAccountingExports
    {
        /// <summary>
        /// The date and time the export was closed; DateTime.MinValue when there is no such export.
        /// </summary>
        public static DateTime GetClosedAccountingDate(int pExportID)
        {
            return Utils.SQLObjectGetDateTime(GarletorLookups.FirstValue(
                "SELECT ClosedDate FROM GarletorAccountingExports WITH (NOLOCK) WHERE ExportID = @ExportID", "@ExportID", pExportID));
        }
    }
}
