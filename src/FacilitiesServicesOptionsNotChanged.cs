/*
 * Builds a one-sheet report of facility options that pass the IsActive test, are not linked
 * products and belong to a product other than '0'. It leaves out every option with a
 * guest-facility entry matched by folio number to an uncancelled transaction inside a one-day
 * window. The public method starts a new sheet, has printOptionsHeaderInfo write the heading row,
 * has getNotChargedOptions query and write one row per result beneath it, and converts the sheet
 * into a Report. Both helpers work through the shared sheet and the mRow and mCol cursors, so the
 * heading must be written before the rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

using DatabaseHandlers;
using GarletorUtils.Structs;
using SBase;
using GarletorUtils;

namespace TorteBex
{
    public class FacilitiesServicesOptionsNotChanged
    {
        /// <summary>
        /// Sheet of the report in progress; each report call replaces it and hands it to
        /// ReportConverter when done, so it holds one report at a time.
        /// </summary>
        ClosedXML mExcelView;

        /// <summary>
        /// 1-based column cursor; each write moves it one column right and every new row puts it
        /// back to 1.
        /// </summary>
        public int mCol;

        /// <summary>
        /// 1-based row cursor: 0 before output, 1 after the heading row, then 2, the first data
        /// row, where it stays because data rows use their own counter.
        /// </summary>
        public int mRow;


        /// <summary>
        /// _Date bounds the transactions that count as charges and pFilter narrows them to
        /// chargeable ones; _Name is passed on to getNotChargedOptions. The converted Report gets
        /// _Date as both its start and its end.
        /// </summary>
        public Report FacilitiesServicesOptionsNotChangedReport(
                                string _Name, DateTime _Date,Boolean pFilter)
        {
            string ReportName;
            List<string> Notes = new List<string>();

            ReportName = "Facilities Services Options Not Changed";
            Notes.Add("This report lists all Facilities or Services that have not been charged. Dates range across all time from system start and cannot be filtered");


            // A fresh sheet is made on each call, and the row cursor starts again, so a second
            // call on the same instance writes from the top.
            mExcelView = new ClosedXML("Not Charged Options");
            mRow = 0;
            
            // The heading takes row 1 and getNotChargedOptions starts at mRow + 1, so this call
            // must come first.
            printOptionsHeaderInfo();
            getNotChargedOptions(_Name,_Date, pFilter);
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, ReportName, Notes, _Date, _Date);
        }

        void printOptionsHeaderInfo()
        {
            mCol = 1;


            mRow++;
            mExcelView.setRowFontBold(mRow);
            // Only the Room heading cell gets a thin border; widths are 15 for Room and 25 for
            // both description columns.
            mExcelView.setCellBordersThin(mRow, mCol, Color.Black);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Room");
            mExcelView.setCellAlignment(mRow, mCol++,
                                        HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setCellValue(mRow, mCol,
                                    "Room Description");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 25);
            mExcelView.setCellValue(mRow, mCol,
                                    "Option Description");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

        }

        

        void getNotChargedOptions(string _Name, DateTime _Date, Boolean pFilter)
        {
            string WhereClause = "";
            string lSharedDB = GarletorCache.GetSharedTableName("SdGuestFacilities");

            // WhereClause completes the DateTransaction test inside the NOT IN subquery, so
            // pFilter changes which transactions count as charges, not which options may be
            // listed: with pFilter only matches where IsChargeable is true remove an option, so
            // more options can appear.
            if (pFilter)
                WhereClause = " BETWEEN @StartDate AND " +
                              "@EndDate AND IsChargeable = " +
                              DatabaseHandler.SQLBoolean(true);
            else
                WhereClause = " BETWEEN @StartDate AND " +
                              "@EndDate ";


            var Params = new List<DBParam>();

            var Param1 = new DBParam();
            Param1.Name = "@StartDate";
            Param1.DBType = DbType.DateTime;
            // @StartDate keeps any time of day _Date carries and @EndDate adds 23:59:59 to it, so
            // the window is always one second short of 24 hours: a _Date at midnight covers that
            // whole day, while one at 10:00 runs until 09:59:59 the next day.
            Param1.Value = _Date;
            Params.Add(Param1);

            var Param2 = new DBParam();
            Param2.Name = "@EndDate";
            Param2.DBType = DbType.DateTime;
            Param2.Value = _Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            Params.Add(Param2);

            // Joins each facility to its product and, through RoomDescriptions, to every product
            // whose type has ProductTypeType 0 and the same ProductTypeID, so a facility gives one
            // row per such product and none when there is no such product. Room, RoomDescription
            // and Option come back in that order and are read by position below.
            string lSQLQuery = " SELECT GarletorProducts.Description AS Room, "+
                               " RoomDescriptions.Description AS RoomDescription," +
                               " GarletorFacilities.Description AS [Option]"+
                               " FROM GarletorProducts (NOLOCK)" +
                               " INNER JOIN GarletorFacilities (NOLOCK)" +
                               " ON GarletorProducts.ProductID = "+
                               " GarletorFacilities.ProductID INNER JOIN "+
                               " (SELECT GarletorProducts.Description AS Description,"+
                               " GarletorProductTypes.ProductTypeID AS ProductTypeID" +
                               " FROM GarletorProducts(NOLOCK) " +
                               " INNER JOIN GarletorProductTypes (NOLOCK) " +
                               " ON GarletorProducts.ProductTypeID = " +
                               " GarletorProductTypes.ProductTypeID "+
                               " WHERE GarletorProductTypes.ProductTypeType = 0)" +
                               " AS RoomDescriptions"+
                               " on GarletorProducts.ProductTypeID = "+
                               " RoomDescriptions.ProductTypeID "+
                               " WHERE GarletorFacilities.FacilityID"+
                               " NOT IN (SELECT DISTINCT GarletorFacilities.FacilityID" +
                               " FROM SdGuestFacilities (NOLOCK)" +
                               " INNER JOIN GarletorFacilities (NOLOCK)" +
                               " ON SdGuestFacilities.FacilityID ="+
                               " GarletorFacilities.FacilityID INNER JOIN"+
                               " SdReservations (NOLOCK) ON"+
                               " SdGuestFacilities.ReservationID ="+
                               " SdReservations.ReservationID INNER JOIN" +
                               " SdTransactions (NOLOCK) ON"+
                               " SdGuestFacilities.FolioNumber ="+
                               " SdTransactions.FolioNumber"+
                               " WHERE DateTransaction "+ WhereClause +
                               " AND CancelTransaction_UserID IS NULL)"+
                               " AND GarletorFacilities.ProductID <> '0'" +
                               " AND GarletorFacilities.IsLinkedProduct = "+ DatabaseHandler.SQLBoolean(false) +
                               " AND IsActive = "+ DatabaseHandler.SQLBoolean(true) +
                               " ORDER BY Room";
         
            // mAddRow is the row written and aligned; mRow stays on the first data row.
            int mAddRow = 0;

            DataSet ds = DatabaseHandler.doQuery(lSQLQuery,"", Params);
            DataTable dt = HelperClass.GetDataSetTable(ds);
            try
            {
                // Data starts at row 2, just under the heading; an empty result writes nothing
                // more, leaving a sheet with the heading row only.
                mRow++;
                mAddRow = mRow;
                mCol = 1;
                foreach (DataRow dr in dt.Rows)
                {
                    mExcelView.setCellAlignment(mAddRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mAddRow, mCol++,
                                            Utils.SQLObjectGetString(dr[0]));
                    mExcelView.setCellAlignment(mAddRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mAddRow, mCol++,
                                          Utils.SQLObjectGetString(dr[1]));
                    mExcelView.setCellAlignment(mAddRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mAddRow, mCol++,
                                        Utils.SQLObjectGetString(dr[2]));
                    mAddRow++;
                    mCol = 1;
                }

            }
            catch (Exception ex)
            {
                // The new Exception keeps the message and carries the original as InnerException,
                // but its type is always Exception, so callers can no longer catch by the original
                // type.
                throw (new Exception(ex.Message, ex));
            }

           
        }
    }
}
