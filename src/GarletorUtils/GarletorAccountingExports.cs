using System;
using System.Collections.Generic;
using System.Data;
using GarletorUtils.Structs;
using SBase;
using TorteBex;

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
            List<DBParam> mParams = new List<DBParam>();
            mParams.Add(new DBParam { Name = "@ExportID", DBType = DbType.Int32, Value = pExportID });
            DataTable mTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(
                "SELECT ClosedDate FROM GarletorAccountingExports WITH (NOLOCK) WHERE ExportID = @ExportID", mParams));
            return mTable == null || mTable.Rows.Count == 0 ? DateTime.MinValue : Utils.SQLObjectGetDateTime(mTable.Rows[0][0]);
        }
    }
}
