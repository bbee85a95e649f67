/*
 * Produces the guest service request report by writing a heading row and then one row per online
 * comment into a ClosedXML sheet, which is then converted into a Report. GuestOnlineCommentsReport
 * creates the sheet and sets mRow and mCol before it calls guestOnlineComments, which relies on
 * those fields. The row cursor moves down as each comment is written. Comments are read newest
 * first, together with the guest's name, the reservation number and the room product.
 */
using System;
using System.Windows.Forms;
using System.Data;
using GarletorUtils;
using TorteBex.ReportConverter;
using GarletorUtils.Structs;
using SBase;
using System.Collections.Generic;


namespace TorteBex.FrontDesk
{
    #region Class GuestOnlineComments

    public class GuestOnlineComments
    {
        #region private Class Variables
        /// <summary>
        /// Rebuilt on every GuestOnlineCommentsReport call, so one instance can produce several
        /// reports one after another. The cursors start at 1, matching the row and column numbers
        /// passed to the sheet.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol, mRow;
        #endregion
        #region public functions
        public Report GuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
        {
            string mTitle;
            List<string> meta = new List<string>();

            mTitle = "GOS - Service Requests";

            meta.Add("This report lists all service requests by guests from the 'Guest Online' Website, between a user specified time period.");

            mExcelView = new ClosedXML("GOS - Service Requests");

            mCol = 1; mRow = 1;

            guestOnlineComments(pStartDate, pEndDate);

            return Converter.ConvertFromExcel(mExcelView, mTitle, meta, pStartDate, pEndDate);
        }
        #endregion        
        /// <summary>
        /// Writes the headings on row mRow and one row per comment below them. The five heading
        /// columns fix the order in which each data row writes its values.
        /// </summary>
        private void guestOnlineComments(DateTime pStartDate, DateTime pEndDate)
        {
            mCol = 1;
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Created Date");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Guest Name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Folio #");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 10);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Room");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 20);
            mCol++;
            mExcelView.setCellValue(mRow, mCol, "Comments");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColFormatText(mCol);
            mExcelView.setColWidth(mCol, 100);
            mCol++;
            // Data rows start on the row after the headings, which is row 2 on a fresh report.
            mRow++;

            // The guest name joins first and last name through ISNULL, so a missing first name
            // gives a leading space rather than a null. The inner join leaves out comments whose
            // reservation is not found. Newest comments come first, and comments with the same
            // creation time are ordered by reservation number, descending.
            string commentsSQL = "SELECT  G.DateCreated, " +
            " (SELECT ISNULL(Firstname, '') + ' ' + ISNULL(Lastname, '') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " AS C (NOLOCK) WHERE G.ContactID=C.ContactID) AS GuestName, " +
            " G.ReservationID, " +
            " (SELECT P.Name + ' - ' + P.Description FROM GarletorProducts AS P (NOLOCK) WHERE Res.ProductID=P.ProductID) AS Room, " +
            "G.Comments " +
            " FROM GuestOnlineComments AS G WITH (NOLOCK) " +
            "INNER JOIN SdReservations AS Res WITH (NOLOCK) ON G.ReservationID=Res.ReservationID " +
            " WHERE G.DateCreated>=@StartDate AND G.DateCreated<=@EndDate ORDER BY G.DateCreated DESC, G.ReservationID DESC";
    
            DBParam param;
            List<DBParam> parameters = new List<DBParam>();

            // The dates are passed with their time of day, and both bounds are inclusive. An end
            // of the 5th at 00:00 includes a comment stamped exactly at midnight but not one
            // created at 09:30 on the 5th.
            param = new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate };
            parameters.Add(param);
            param = new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate };
            parameters.Add(param);

            DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet(commentsSQL, parameters));
                        
            // With no matching rows, the sheet holds only the heading row.
            if (table != null && table.Rows.Count > 0)
            {
                foreach (DataRow rw in table.Rows)
                {
                    mCol = 1;
                    // mCol++ advances after each write, so the five values land in columns 1 to 5
                    // in heading order.
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(rw[0]));                   
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(rw[1]));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(rw[2]));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(rw[3]));
                    mExcelView.setCellValue(mRow, mCol, Utils.SQLObjectGetString(rw[4]));
                    // The post-increment wraps this row and then moves on, so the next comment
                    // goes on the following row.
                    mExcelView.setRowWrapText(mRow++);
                }
            }
        }
                
    }
    #endregion
}
