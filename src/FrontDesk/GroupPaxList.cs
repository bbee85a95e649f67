/// <summary>
/// Purpose: Generate a list of all group reservations pax numbers associated with each group name between a user specified time period (from dates).
/// </summary>
using GarletorUtils;
using GarletorUtils.Structs;
using DatabaseHandlers;
using SBase;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Data.SqlTypes;

namespace TorteBex.FrontDesk
{
    #region GroupPaxList class
    public class GroupPaxList
    {
        /// <summary>
        /// Shared by GroupPaxListReport, for the section and its columns, and by
        /// GetPaxListGroupReport, for every row and cell, so one builder serves the whole report.
        /// </summary>
        private ReportBuilder mBuilder;
        /// <summary>
        /// One result row: one group on one night, with the group's guest count and the number of
        /// its reservations covering that night.
        /// </summary>
        private struct groupPaxDetails
        {
            public DateTime CurrentDate;
            public string GroupName;
            public int Pax;
            public int RN;

        }
        public GroupPaxList()
        {
            mBuilder = new ReportBuilder();
        }

        /// <summary>
        /// Builds a single-section report whose rows come from GetPaxListGroupReport. Only the date
        /// part of each bound reaches the query, and both end days are included.
        /// </summary>
        public Report GroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
        {
            List<string> mHeadings = new List<string>();
            List<string> meta = new List<string>();
            Report.Section mSection;
            string mTitle;

            mTitle = "Group Pax List";
            meta.Add("Group Pax List");
            meta.Add("This report generates a list of all group pax numbers associated with Stay Over Reservations, " +
                "that fall within the user specified time period.");

            // The headings list is passed empty; the column captions come from the section's
            // columns.
            Report report = new Report(mTitle, mHeadings, meta, pStartDate, pEndDate, false);
            mSection = mBuilder.NewSection();            
            // The columns are added in the same order in which each row from GetPaxListGroupReport
            // adds its four cells: date, group name, pax, RN.
            mSection.Columns.Add(mBuilder.NewColumn("Date", true, false, "", "", 0, 0, 20, 0, ReportBuilder.HorizontalAlignment.left));
            mSection.Columns.Add(mBuilder.NewColumn("Group Name", true, false, "", "", 0, 0, 30, 0, ReportBuilder.HorizontalAlignment.left));
            mSection.Columns.Add(mBuilder.NewColumn("Pax", true, false, "", "", 0, 0, 20, 0, ReportBuilder.HorizontalAlignment.center));
            mSection.Columns.Add(mBuilder.NewColumn("RN", true, false, "", "", 0, 0, 200, 0, ReportBuilder.HorizontalAlignment.center));
            // The rows arrive in display order: detail rows, each night's subtotal with a spacer
            // row, then the grand total.
            mSection.Rows.AddRange(GetPaxListGroupReport(pStartDate, pEndDate));
            report.AddSection(mSection);
            return report;
        }

        /// <summary>
        /// Anything that throws is logged and passed on, so a failed query gives an error rather
        /// than a partial or empty report.
        /// </summary>
        private List<Report.Row> GetPaxListGroupReport(DateTime pStartdate, DateTime pEndDate)
        {
            // All four fields are assigned before each Add, as C# requires for a struct local that
            // is never constructed; any new field must be assigned there too.
            groupPaxDetails row;
            List<groupPaxDetails> mGroupPaxList = new List<groupPaxDetails>();
            DateTime currentDate;
            int totalPax, totalRN, dayTotalPax, dayTotalRN;
            bool isFirstRecord;
            List<Report.Row> rows;
            Report.Row reportRow;

            string mSQL;
            // SqlDateTime.MinValue serves as a date that no result row carries, so the first row
            // always starts a new day group.
            DateTime minDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            currentDate = minDate;
            totalPax = 0; dayTotalPax = 0; totalRN = 0; dayTotalRN = 0;
            isFirstRecord = true;
            rows = new List<Report.Row>();

            // Runs one SELECT per night from @StartDate to @EndDate inclusive, so the data set
            // holds one table per night, in date order, including empty tables for nights without
            // groups. A reservation counts for a night when it arrived on or before it and departs
            // after it, so the departure day is excluded. GroupPax sums adults and the three child
            // fields, and GroupRN counts reservations. Both are limited to active, non-conference,
            // non-conference-room, non-no-show reservations of the active venue.
            mSQL = "DECLARE @Date AS DateTime " +
                "SET @Date = @StartDate; " +
                "WHILE (@Date <= @EndDate) " +
                "BEGIN " +
                "SELECT @Date AS [Date],R.GroupName," +
                "(SELECT isnull(SUM(groupPax.Adults + groupPax.Child1 + groupPax.Child2 + groupPax.Child3),0) FROM SdReservations groupPax (NOLOCK) " +
                "WHERE groupPax.Group_ReservationID = R.Group_ReservationID AND groupPax.DateDepart > @Date AND groupPax.DateArrival <= @Date AND groupPax.Group_ReservationID = R.Group_ReservationID" +
                " AND groupPax.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND groupPax.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                " AND groupPax.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND groupPax.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + ") AS GroupPax," +
                "(SELECT isnull(COUNT(groupRN.ReservationID),0) FROM SdReservations groupRN (NOLOCK) WHERE groupRN.Group_ReservationID = R.Group_ReservationID AND groupRN.DateDepart > @Date " +
                "AND groupRN.DateArrival <= @Date AND groupRN.Group_ReservationID = R.Group_ReservationID" +
                " AND groupRN.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND groupRN.IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                " AND groupRN.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND groupRN.VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + ") AS GroupRN " +                                                     
                "FROM SdReservations R " +
                "(NOLOCK) " +
                "WHERE Group_ReservationID IS NOT NULL AND R.DateDepart > @Date AND R.DateArrival<=@Date AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND IsConference=" + DatabaseHandler.SQLBoolean(false) + " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
                " AND NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString() + " GROUP BY R.Group_ReservationID, R.GroupName" +
                " SET @Date = (DATEADD(D, 1, @Date)) " +
                "END";

            try
            {
                List<DBParam> parameters = new List<DBParam>();
                DBParam param;
                param = new DBParam();
                param.Name = "@StartDate";
                param.DBType = DbType.DateTime;
                // .Date drops the time, so the WHILE loop steps through midnights. With a start of
                // the 1st at 15:00 and an end of the 3rd, @Date takes the 1st, 2nd and 3rd, giving
                // three tables.
                param.Value = pStartdate.Date;
                parameters.Add(param);
                param = new DBParam();
                param.Name = "@EndDate";
                param.DBType = DbType.DateTime;
                param.Value = pEndDate.Date;
                parameters.Add(param);             

                // Reading the tables in order keeps mGroupPaxList sorted by date, which the
                // subtotal logic below depends on. Within a night, group order is whatever the
                // query returns, since it has no ORDER BY.
                foreach (DataTable dr in HelperClass.GetDataSet(mSQL, parameters).Tables)
                {

                    foreach (DataRow dw in dr.Rows)
                    {
                        row.CurrentDate = Utils.SQLObjectGetDateTime(dw[0]);
                        row.GroupName = Utils.SQLObjectGetString(dw[1]);
                        // Both subqueries are wrapped in isnull, so these columns are never DBNull
                        // and convert directly.
                        row.Pax = Convert.ToInt32(dw[2]);
                        row.RN = Convert.ToInt32(dw[3]);
                        mGroupPaxList.Add(row);
                    }
                }
                
                #region Printing the Report
                HelperClass.GetDataSetTable(HelperClass.GetDataSet(mSQL, parameters));

                // Rows for one date are contiguous, so a change of date marks the end of the
                // previous day group.
                foreach (groupPaxDetails mPaxDetails in mGroupPaxList)
                {
                   
                    if (mPaxDetails.CurrentDate != currentDate)
                    {
                        // Before the first group there is nothing to close. After it, each date
                        // change first writes the previous night's subtotal, dated with
                        // currentDate, then a spacer row.
                        if (!isFirstRecord)
                        {
                            // A subtotal row differs from a detail row only by passing true as the
                            // third NewRow argument, and it leaves the group name cell blank.
                            reportRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);
                            reportRow.Cells.Add(mBuilder.NewCell(currentDate.ToString("dd/MM/yyyy"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                            reportRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                            reportRow.Cells.Add(mBuilder.NewCell(dayTotalPax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                            reportRow.Cells.Add(mBuilder.NewCell(dayTotalRN.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                            rows.Add(reportRow);

                            // The 4 matches the four columns of the section.
                            reportRow = mBuilder.NewEmptyRow(4);
                            rows.Add(reportRow);
                        }
                        else
                            isFirstRecord = false;
                        currentDate = mPaxDetails.CurrentDate;
                        // Day totals restart at zero for the new night, while the grand totals
                        // carry on.
                        dayTotalPax = 0;
                        dayTotalRN = 0;
                    }

                    reportRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, false, false, "", "", 0, 30);                    
                    // Grand totals add every row of every night, so a group of 10 guests with 4
                    // reservations staying two nights adds 20 to totalPax and 8 to totalRN. Day
                    // totals hold only the current night: groups of 10 and 6 on one night give a
                    // subtotal of 16.
                    totalPax = totalPax + mPaxDetails.Pax;
                    dayTotalPax = dayTotalPax + mPaxDetails.Pax;
                    totalRN = totalRN + mPaxDetails.RN;
                    dayTotalRN = dayTotalRN + mPaxDetails.RN;                    
                    reportRow.Cells.Add(mBuilder.NewCell(mPaxDetails.CurrentDate.ToString("dd/MM/yyyy"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                    reportRow.Cells.Add(mBuilder.NewCell(mPaxDetails.GroupName, -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                    reportRow.Cells.Add(mBuilder.NewCell(mPaxDetails.Pax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                    reportRow.Cells.Add(mBuilder.NewCell(mPaxDetails.RN.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                    rows.Add(reportRow);
                }

                // Closes the last day group, which the loop never reaches. With no data rows there
                // is no day group to close, and only the totals follow.
                if (!isFirstRecord)
                {
                    reportRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);
                    reportRow.Cells.Add(mBuilder.NewCell(currentDate.ToString("dd/MM/yyyy"), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                    reportRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                    reportRow.Cells.Add(mBuilder.NewCell(dayTotalPax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                    reportRow.Cells.Add(mBuilder.NewCell(dayTotalRN.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                    rows.Add(reportRow);

                    reportRow = mBuilder.NewEmptyRow(4);
                    rows.Add(reportRow);
                }

                // Always added, even when no group was found, in which case it shows 0 and 0.
                reportRow = mBuilder.NewRow(-1, Report.EntityTypeEnum.None, true, false, "", "", 0, 30);
                reportRow.Cells.Add(mBuilder.NewCell("", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell("Totals :", -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.left));
                reportRow.Cells.Add(mBuilder.NewCell(totalPax.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                reportRow.Cells.Add(mBuilder.NewCell(totalRN.ToString(), -1, Report.EntityTypeEnum.None, false, false, "", "", 0, 0, ReportBuilder.HorizontalAlignment.center));
                rows.Add(reportRow);
                #endregion
            }
            catch (Exception ex)
            {
                SBase.Utils.WriteLog(ex, SBase.Utils.LogType.Hotel);
                throw;
            }
            return rows;
        }
    }
    #endregion
}
