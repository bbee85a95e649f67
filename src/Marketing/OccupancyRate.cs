/*
 * Builds a twelve-month report of how much each active rate name contributed to each month's
 * total, as a percentage. OccupancyRateReport writes a header row of month labels into a fresh
 * ClosedXML sheet. It then seeds one zeroed twelve-slot bucket per active cached rate name, plus a
 * trailing catch-all bucket, and fills the buckets from the RateOccupancy stored procedure.
 * Finally it writes one row of monthly shares per bucket and hands the sheet to
 * Converter.ConvertFromExcel. The sheet and its row and column cursors are instance fields reset
 * on each call, so concurrent calls on one instance would share them.
 */
using ClosedXML;
using GarletorUtils;
using GarletorUtils.Enums;
using GarletorUtils.Structs;
using TorteBex.ReportConverter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace TorteBex.Marketing
{
    public class OccupancyRate
    {
        #region Private/Protected Variables
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor, 1-based. mCol is the next column and mRow the next row to be written.
        /// </summary>
        private int mCol;
        private int mRow;
        #endregion

        #region Events

        /// <summary>
        /// Hier kry jy 12 maande in kolomme weergegee en dan elke bespreking wat in daardie periode voorkom en ook watse rate het hulle
        /// betaal. Die rates kry jy dan ook terug.
        /// </summary>
        public Report OccupancyRateReport(DateTime pStartDate, int pAccountID)
        {
            Report rReport;
            string rReportName;
            List<string> rNotes = new List<string>();
            rReportName = "InHouseDebDetailed";
            rNotes.Add("This report displays all rate tables that have been used on reservations and then calculates the percentage each contributed to the total income generated for a month.");
            rNotes.Add("Accommodation income was used as the only criteria when doing the calculation. The report produces a 12 month running figure starting from the month selected.");
            rNotes.Add("Past and future performance can thus be measured.");
            this.mExcelView = new ClosedXML("InHouseDebDetailed");

            this.mRow = 1;
            this.mCol = 1;
            this.mExcelView.setColFontBold(mCol);
            // Column 1 holds rate names; the post-increment leaves mCol at 2, the first month
            // column.
            this.mExcelView.setColWidth(mCol++, 25);
            this.mExcelView.setRowFontBold(mRow);
            this.mExcelView.setRowFormat(mRow, "MMM yyyy");
            this.mExcelView.setRowAlignment(mRow, HorizontalAlignment.Center);

            // Columns 2 to 13 get labels for pStartDate and the following 11 months, so a March
            // start runs from Mar to Feb of the next year.
            for (int i = 0; i < 12; i++)
            {
                this.mExcelView.setColWidth(mCol, 10);
                this.mExcelView.setCellValue(mRow, mCol++, pStartDate.AddMonths(i).ToString("MMM yyyy"));
            }
            
            this.mExcelView.setColWidth(mCol, 10);
            // Column 14 heads the row averages, and mRow++ moves to row 2 for the first data row.
            this.mExcelView.setCellValue(mRow++, mCol, "Total");

            // With no cached rate names the report holds only the header row.
            if (GarletorCache.RateNames != null)
            {
                rateInfo rateInfo;
                List<rateInfo> rateInfoList = new List<rateInfo>();
                List<int> rTotals;
                decimal rPercentage;
                decimal rTotalPercentage;

                // Inactive rate names get no bucket of their own, so their amounts fall into the
                // catch-all bucket below.
                foreach (SdhRateName rRateName in GarletorCache.RateNames)
                {
                    if (rRateName.IsActive)
                    {
                        rateInfo = new rateInfo();
                        rateInfo.Name = rRateName.Name;
                        rateInfo.RatenameID = rRateName.RateNameID;
                        rateInfo.Months = new List<int>();
                        for (int m = 0; m < 12; m++)
                            rateInfo.Months.Add(0);

                        rateInfoList.Add(rateInfo);
                    }
                }

                // The catch-all must stay the last list entry, because unmatched rate IDs are
                // added to whatever entry is last.
                rateInfo = new rateInfo();
                rateInfo.Name = "Inactive";
                rateInfo.RatenameID = 0;
                rateInfo.Months = new List<int>();
                for (int m = 0; m < 12; m++)
                    rateInfo.Months.Add(0);
                rateInfoList.Add(rateInfo);

                try
                {
                    DBParam param;
                    List<DBParam> parameters = new List<DBParam>();

                    param = new DBParam();
                    param.Name = "@Date";
                    param.DBType = DbType.DateTime;
                    param.Value = pStartDate;
                    parameters.Add(param);

                    param = new DBParam();
                    param.Name = "@AccID";
                    param.DBType = DbType.Int32;
                    param.Value = pAccountID;
                    parameters.Add(param);

                    // Each returned row is read by position as rate name ID, month index and
                    // amount.
                    DataTable rData = HelperClass.GetDataSetTable(HelperClass.GetDataSetStoredProcedure("RateOccupancy", parameters));
                    foreach (DataRow dr in rData.Rows)
                    {
                        // Rows whose ID does not come out positive are dropped, so they count
                        // toward no bucket and no month total.
                        int RateNameID = SBase.Utils.SQLObjectGetId(dr[0]);
                        if (RateNameID > 0)
                        {
                            // Month indexes the twelve slots directly, so it must be 0 to 11; any
                            // other value throws, and the catch below rewraps the error.
                            int Month = System.Convert.ToInt32(dr[1]);
                            int Total = System.Convert.ToInt32(dr[2]);

                            // Linear search by ID. The catch-all's ID of 0 never matches here,
                            // since only positive IDs reach this point.
                            bool rFound = false;
                            for (int i = 0; i < rateInfoList.Count; i++)
                            {
                                if (rateInfoList[i].RatenameID == RateNameID)
                                {
                                    rFound = true;
                                    rateInfoList[i].Months[Month] += Total;
                                    break;
                                }
                            }
                            
                            if (!rFound)
                                rateInfoList[rateInfoList.Count-1].Months[Month] += Total;
                        }
                    }
                }
                catch (Exception rException)
                {
                    // Any failure while querying or reading rows surfaces as this exception, with
                    // the original kept as the inner exception.
                    throw new Exception("Could not run report", rException);
                }

                // rTotals gains its twelve slots while the first bucket is summed. This works
                // because the list always holds at least the catch-all bucket.
                rTotals = new List<int>();
                foreach (rateInfo var in rateInfoList)
                {
                    for (int m = 0; m < 12; m++)
                    {
                        if (rTotals.Count == m)
                            rTotals.Add(0);
                        rTotals[m] += var.Months[m];
                    }
                }

                rPercentage = 0;
                rTotalPercentage = 0;
                foreach (rateInfo var in rateInfoList)
                {
                    mCol = 1;
                    rTotalPercentage = 0;
                    this.mExcelView.setCellValue(mRow, mCol++, var.Name);
                    for (int i = 0; i < 12; i++)
                    {
                        // Share of the month total: 30 of 120 gives 0.25, shown as 25.0%. When a
                        // month's total is positive, that month's column adds up to 100% apart
                        // from rounding.
                        rPercentage = getPercentage(var.Months[i], rTotals[i]);
                        rTotalPercentage += rPercentage;
                        this.mExcelView.setCellValue(mRow, mCol++, rPercentage);
                    }
                    this.mExcelView.setRowFormat(mRow, "0.0%");
                    this.mExcelView.setRowAlignment(mRow, HorizontalAlignment.Center);

                    // The Total column is the plain mean of the twelve shares, not a share of the
                    // yearly sum. For example, 25% in six months and 0% in the other six gives
                    // 12.5%.
                    this.mExcelView.setCellValue(mRow, mCol, rTotalPercentage / 12);
                    mCol++;
                    mRow++;
                }

                // Left-aligns the name column after the centred rows have been written.
                this.mExcelView.setColAlignment(1, HorizontalAlignment.Left);

            }

            // pStartDate is passed as both date arguments to the converter.
            rReport = Converter.ConvertFromExcel(this.mExcelView, rReportName, rNotes, pStartDate, pStartDate);
            return rReport;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A total of zero or below is replaced by 1, so an empty month returns the raw value
        /// instead of dividing by zero.
        /// </summary>
        private decimal getPercentage(int pVal, int pTotalVal)
        {
            return pVal / (decimal)(pTotalVal <= 0 ? 1 : pTotalVal);
        }
        #endregion

        #region Private Structs
        /// <summary>
        /// One report row: a display name, the ID used to match query rows, and twelve monthly
        /// amounts, with slot 0 written under the pStartDate column.
        /// </summary>
        private struct rateInfo
        {
            public string Name;
            public int RatenameID;
            public List<int> Months;
        }
        #endregion
    }
}
