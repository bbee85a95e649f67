/*
 * Builds a reservation contact spreadsheet for active reservations whose stay overlaps a date
 * range and converts it into a Report. A bold header row is written first; six of its titles are
 * read from the active venue's configurable contact and reservation labels. One parameterised
 * query then returns each reservation with its contact details and looked-up text values, and each
 * result row becomes one sheet row in folio order.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using DatabaseHandlers;
using SBase;
using GarletorUtils;
using GarletorUtils.Structs;
using GarletorUtils.Enums;
using TorteBex.ReportConverter;

namespace TorteBex.Reservations
{
    /// <summary>
    /// This is the class that carries out all the functionality of the Reservation Contacts Report from the Reservation Area
    /// </summary>
    public class ReservationContact
    {
        /// <summary>
        /// This is the variable that represents the excel sheet that needs to be exported
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// These are the column and row cursors used while writing cells. Both are set at the start
        /// of each call.
        /// </summary>
        private int mCol, mRow;

        public Report ReservationContactReport(System.DateTime pStartDate, DateTime pEndDate)
        {
            List<string> mFilter = new List<string>();
            string mReportName;

            mReportName = "Reservation Contact";
            mFilter.Add("Reservation Contact");
            mFilter.Add("A list of no show reservations arriving between the user specified dates, along with the reservation details.");
            mFilter.Add("Items are arranged in ascending numerical order according to the folio number of each no show.");

            // Each call starts a new sheet with the cursor on row 1 for the header.
            mExcelView = new ClosedXML("Reservation Contact");
            mCol = 1;
            mRow = 1;

            try
            {
                mExcelView.setPageOrientation(false);
                //setup report header
                //Titles

                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol, "Folio"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Arrival Date"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Departure Date"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Guest Name"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Guest Surname"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol, "Mobile Number"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Email Address"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "City/Town"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                // The titles of columns 9 to 14 come from the active venue's label settings, so
                // they can differ from venue to venue.
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ContactText1); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ContactText2); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ReservationText1); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ReservationText2); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ReservationText3); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.ReservationText4); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mRow++;


                StringBuilder sb = new StringBuilder();
                // The select order sets the dr[] indexes, and these differ from the column order
                // on the sheet. Arrival and departure are dr[11] and dr[12], and the second
                // contact text is dr[13], appended last.
                sb.Append("SELECT R.ReservationID");
                sb.Append(",C.FirstName");
                sb.Append(",C.LastName");
                sb.Append(",C.TelNumberCell");
                sb.Append(",C.EmailAddress");
                // The postal city is used when present; otherwise the home city.
                sb.Append(",ISNULL(C.AddressPostalCity, C.AddressHomeCity)");
                // The name lookups are subqueries, so an ID that has no matching row yields null
                // instead of dropping the reservation.
                sb.Append(",(SELECT T.Name FROM " + GarletorCache.GetSharedTableName("GarletorContactText1s") + " T (NOLOCK) WHERE T.ContactText1ID=C.ContactText1ID)");
                sb.Append(",(SELECT M.Name FROM " + GarletorCache.GetSharedTableName("GarletorMarketCategories") + " M (NOLOCK) WHERE M.MarketCategoryID=R.MarketCategoryID)");
                sb.Append(",R.UserField1");
                sb.Append(",(SELECT T.Name FROM GarletorReservationText3s T (NOLOCK) WHERE T.ReservationText3ID=R.ReservationText3ID)");
                sb.Append(",R.UserField3");
                sb.Append(",R.DateArrival");
                sb.Append(",R.DateDepart");
                sb.Append(",(SELECT T.Name FROM " + GarletorCache.GetSharedTableName("GarletorContactText2s") + " T (NOLOCK) WHERE T.ContactText2ID=C.ContactText2ID)");

                sb.Append(" FROM SdReservations R (NOLOCK)");
                // The inner join drops reservations that have no matching contact.
                sb.Append(" INNER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C ON C.ContactID = R.ContactID");

                // Any stay that overlaps the range qualifies, unlike the payment report. For a
                // range of the 1st to the 10th, a stay from the 8th to the 12th is included. A
                // stay departing exactly on the 1st is not.
                sb.Append(" WHERE R.DateDepart > @StartDate AND R.DateArrival < @EndDate");
                sb.Append(" AND R.IsActive = " + DatabaseHandler.SQLBoolean(true));
                sb.Append(" AND C.Lastname != 'Out of Service'");
                sb.Append(" ORDER BY R.ReservationID");

                // Both dates are bound as DateTime parameters matching @StartDate and @EndDate.
                List<DBParam> lstParams = new List<DBParam>();

                DBParam Param = new DBParam();
                Param.Name = "@StartDate";
                Param.DBType = System.Data.DbType.DateTime;
                Param.Value = pStartDate;
                lstParams.Add(Param);

                Param = new DBParam();
                Param.Name = "@EndDate";
                Param.DBType = System.Data.DbType.DateTime;
                Param.Value = pEndDate;
                lstParams.Add(Param);

                // A null table leaves only the header on the sheet.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet(sb.ToString(), lstParams));
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(dr[0])); //Folio
                        // Dates are written as short date strings, so their format follows the
                        // current culture.
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(dr[11]).ToShortDateString()); //Arrival
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(dr[12]).ToShortDateString()); //Departure
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[1])); //Guest Name
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[2])); //Guest Surname
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[3])); //Mobile Number
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[4])); //Email Address
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[5])); //City/Town
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[6])); //Contact 1
                        // The second contact text comes from the last query column, dr[13], so it
                        // sits beside the first contact text on the sheet.
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[13])); //Contact 2
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[7])); //Reservation 1
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[8])); //Reservation 2
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[9])); //Reservation 3
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[10])); //Reservation 4

                        // Each reservation advances one row, and the cursor resets to column 1 at
                        // the top of the loop.
                        mRow++;
                    }
                }
            }
            catch (Exception ex)
            { throw new Exception(ex.Message, ex); }


            // The sheet is handed over with the report name, filter lines and date range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, mFilter, pStartDate, pEndDate);
        }
    }
}
