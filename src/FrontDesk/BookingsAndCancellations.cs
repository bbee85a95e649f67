/*
 * Builds a two-block report of reservations for a date range: a Bookings block of reservations
 * created in the range and a Cancellations block of inactive reservations cancelled in it, or,
 * with pFilter, of reservations arriving in it. The public method resets the sheet and totals and
 * has printBookingsHeaderInfo write the first headings. BookingsCancellations then runs both
 * queries, writes the booking rows and their Totals row, calls printCancelledBookingsHeaderInfo
 * below them and writes the cancellation rows and their Totals. All of this shares one sheet, the
 * column cursor, two row cursors and five running totals, so the call order fixes where every row
 * lands.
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

namespace TorteBex.FrontDesk
{
    public class BookingsAndCancellations
    {
        /// <summary>
        /// Sheet of the report in progress; each BookingsAndCancellationsReport call replaces it
        /// and passes it to ReportConverter at the end.
        /// </summary>
        ClosedXML mExcelView;

        /// <summary>
        /// 1-based column cursor shared by both heading methods and both row loops; each write
        /// moves it one column right and each row starts again at 1.
        /// </summary>
        int mCol;

        /// <summary>
        /// Row cursor for the title, headings and Bookings block: 2 after the headings, 3 at the
        /// first booking, and on the bookings Totals row once the loop ends.
        /// </summary>
        int mRow;

        /// <summary>
        /// Row cursor for the Cancellations block. printBookingsHeaderInfo sets it to 2, but
        /// BookingsCancellations replaces that with the bookings Totals row before any
        /// cancellations output.
        /// </summary>
        int mCancelledRow;

        /// <summary>
        /// Running totals. They are reset at the start of a call and between the bookings and
        /// cancellations blocks.
        /// </summary>
        private decimal mTotGuestBal;
        private decimal mTotCompanyBal;
        /// <summary>
        /// Sum of the values written under Accommodation Value, whichever of the alternative sums
        /// each row used.
        /// </summary>
        private decimal mTotAccVal;
        /// <summary>
        /// Sum of the values written under Conference Value, which in both blocks are Service-type
        /// transaction sums.
        /// </summary>
        private decimal mTotConfVal;
        /// <summary>
        /// Sum of the values written under Extras Value, which in both blocks are Conference-type
        /// transaction sums.
        /// </summary>
        private decimal mTotExtrasVal;

        /// <summary>
        /// The caller's dates are cut to whole days inside BookingsCancellations, so both ends are
        /// inclusive, and pFilter switches both blocks to selecting by arrival date. The Report
        /// itself receives the caller's dates unchanged.
        /// </summary>
        public Report BookingsAndCancellationsReport(DateTime pStartDate, 
                                           DateTime pEndDate, Boolean pFilter)
        {
            string ReportName;
            List<string> Notes = new List<string>();

            ReportName = "Bookings And Cancellations";
            Notes.Add("This report generates a list of all newly created and" +
                      " cancelled reservations where the reservation created or"+
                      " cancelled date falls between the user specified time"+
                      " period. Start & End dates are inclusive");


            // A fresh sheet is made on each call, and the row cursor and totals start again, so a
            // second call on the same instance gives the same report.
            mExcelView = new ClosedXML("Bookings And Cancellations");
            mRow = 0;
            mTotGuestBal = mTotCompanyBal = mTotAccVal = mTotConfVal = mTotExtrasVal = 0;

            // The headings must come first: mRow is left on the heading row, and the booking rows
            // start one below it.
            printBookingsHeaderInfo();
            BookingsCancellations(pStartDate,pEndDate,pFilter);
            // ConvertFromExcel receives the caller's own dates, times included, not the whole-day
            // bounds the queries use.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, ReportName, 
                                                Notes, pStartDate, pEndDate);

        }

        /// <summary>
        /// Writes the Bookings title in row 1 and seventeen headings in row 2, leaving mRow at 2
        /// and mCol at 18. The booking loop writes its cells in this same order and its Totals row
        /// uses fixed columns 9, 10, 14, 16 and 17, so adding or moving a heading means changing
        /// both.
        /// </summary>
        void printBookingsHeaderInfo()
        {
            mCol = 1;


            mRow++;
            mExcelView.setRowFontBold(mRow);
            // Only the title cell gets a thin border; the heading row below is bold but has none.
            mExcelView.setCellBordersThin(mRow, mCol, Color.Black);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Bookings");
            mExcelView.setCellAlignment(mRow, mCol,
                                        HorizontalAlignment.Left);

            // Headings go one row under the title; the booking loop starts one row under these.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol, "Folio");
            mExcelView.setCellAlignment(mRow, mCol++,
                                        HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Room Description");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

           

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            // setColWidth and setColFormat take no row, so they name whole columns that the
            // Cancellations block shares: its header and both row loops call them again on the
            // same numbers under other headings, such as column 12, Business Source here and Date
            // Cancelled there.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol,
                                    "Arrival");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol,
                                    "Departure");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Guest");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            // Adults and Children are the narrow columns, width 7, centred like their values in
            // the loop.
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol,
                                    "Adults");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mRow, mCol,
                                    "Children");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Booked By");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            // Money headings are right-aligned, as are the amounts the loop writes under them.
            mExcelView.setCellValue(mRow, mCol,
                                    "Guest Balance");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Company Balance");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Username");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Business Source");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol,
                                    "Date Created");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setCellValue(mRow, mCol,
                                    "Accommodation Value");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol,10 );
            // BN is filled from query index 16, the nights-times-guests figure.
            mExcelView.setCellValue(mRow, mCol,"BN");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Conference Value");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol,
                                    "Extras Value");
            mExcelView.setCellAlignment(mRow, mCol++,
                                       HorizontalAlignment.Right);

            mCancelledRow = mRow;

        }

        /// <summary>
        /// Both queries run first; then the booking rows, their Totals, the cancellations headings,
        /// the cancellation rows and their Totals are written in that order. Result columns are
        /// read by position, so a SELECT list and the dr[...] indexes that read it must change
        /// together: the bookings query returns 23 columns (0 to 22) and the cancellations query 21
        /// (0 to 20).
        /// </summary>
        void BookingsCancellations(DateTime pStartDate,
                                       DateTime pEndDate, Boolean pFilter)
        {
            // Result columns of lBookingsSql by index: 0 reservation ID, 1 product description, 2
            // arrival, 3 departure, 4 contact last name, 5 adults, 6 the three child counts added,
            // 7 account name, 8 and 9 uncancelled transaction sums without and with an AccountID,
            // 10 name of the Cancel_UserID user, 11 referral name, 12 created, 13 cancel date, 14
            // cancel reason, 15 uncancelled Accommodation sum, 16 nights times guests, 17
            // cancelled reason-matched Accommodation sum, 18 IsActive, 19 Service sum in any
            // cancel state, 20 cancelled Accommodation sum via Conf_ReservationID, 21 uncancelled
            // and 22 cancelled Conference sums.
            string lBookingsSql = "";
            // Result columns of lCancellationsSql by index: 0 to 14 as in the bookings query, then
            // 15 cancelled reason-matched Accommodation sum, 16 nights times guests, 17 cancelled
            // Service sum with reason 'Conference Cancelled', 18 cancelled Accommodation sum via
            // Conf_ReservationID, 19 cancelled reason-matched Conference sum, 20 cancelled
            // Conference sum with reason 'Conference Cancelled'. Indexes above 14 therefore mean
            // different sums in the two loops.
            string lCancellationsSql = "";
            // The contacts and accounts table names come from GarletorCache.GetSharedTableName and
            // are spliced into the SQL text rather than passed as parameters. Tables marked
            // (NOLOCK) are read without waiting on locks, so uncommitted rows can be counted.
            string lSharedDB =
                              GarletorCache.GetSharedTableName("SdContacts");

            //Bookings
            lBookingsSql = "SELECT " +
                      " SdReservations.ReservationID, " +
                      " (SELECT Description from GarletorProducts (NOLOCK)  where ProductID = SdReservations.ProductID) as Description, " + 
             " SdReservations.DateArrival," +
             " SdReservations.DateDepart, " +
                     "(SELECT ISNULL(" + lSharedDB + ".Lastname,'') FROM " +
                     lSharedDB + " (NOLOCK) WHERE " + lSharedDB+
                     ".Contactid=SdReservations.ContactID) AS guest," +
                     "SdReservations.Adults, " +
                     "(SdReservations.Child1+SdReservations.Child2+" +
                     "SdReservations.Child3) AS children," +
                     "(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") +
                     ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                     " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") +
                     ".AccountID=SdReservations.Other_AccountID) AS account," +
                     "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) " +
                     "WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND " +
                     "SdTransactions.Cancel_TransactionID IS NULL AND " +
                     "SdTransactions.AccountID IS NULL) AS guest," +
                     "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) " +
                     "WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND " +
                     "SdTransactions.Cancel_TransactionID IS NULL AND " +
                     "SdTransactions.AccountID IS NOT NULL) AS comp," +
                     "(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) "+
                     "FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) "+
                     "AS username," +
                     "GarletorReferals.Name,SdReservations.DateCreated, " +
                     "CancelDate,CancelReason, "+
                     "(SELECT SUM(T.Amount) FROM SdTransactions                 T WHERE  Cancel_TransactionID IS NULL "+
                     "AND                 T.ReservationID = SdReservations.ReservationID"+
          	        " AND ((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK)"+
                     " WHERE GarletorProducts.ProductID = T.ProductID) IN ( "+
                     " SELECT GarletorProductTypes.ProductTypeID "+
                     " FROM GarletorProductTypes(NOLOCK) "+
                     " WHERE GarletorProductTypes.ProductTypeType = " +
                                (int)GarletorProducts.ProdTypes.Accommodation + ")))," +
                     "(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * " +
                     "(BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) " +
                     "FROM SdReservations AS BNResers (NOLOCK) WHERE " +
                     "BNResers.ReservationID=SdReservations.ReservationID),"+
                     "(SELECT SUM(T.Amount)   FROM  SdTransactions T "+
                     "WHERE  Cancel_TransactionID IS NOT NULL "+
                     "AND   T.ReservationID = SdReservations.ReservationID "+
                     "AND ((T.ChangeReason = SdReservations.CancelReason) " +
                     "OR (T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.'))                AND (( " +
                     "SELECT GarletorProducts.ProductTypeID "+
                     " FROM GarletorProducts(NOLOCK) "+
                     " WHERE GarletorProducts.ProductID = T.ProductID) IN "+
                     "( SELECT                      GarletorProductTypes.ProductTypeID "+
                     "FROM GarletorProductTypes(NOLOCK) "+
                     " WHERE GarletorProductTypes.ProductTypeType = " +
                     (int)GarletorProducts.ProdTypes.Accommodation + "))), "+
                     "SdReservations.IsActive "+
                     ",(SELECT SUM(T.Amount) FROM SdTransactions T "+
                     " WHERE T.ReservationID = SdReservations.ReservationID " +
                     "AND (( " +
                     "SELECT GarletorProducts.ProductTypeID " +
                     "FROM GarletorProducts(NOLOCK) " +
                     "WHERE GarletorProducts.ProductID = T.ProductID) IN(SELECT GarletorProductTypes.ProductTypeID " +
                     "FROM GarletorProductTypes(NOLOCK) " +
                     "WHERE GarletorProductTypes.ProductTypeType = " +
                    (int)GarletorProducts.ProdTypes.Service + "))) "+
                     ",(SELECT SUM(T.Amount) " +
                     "FROM SdTransactions T " +
                     "WHERE T.ReservationID = SdReservations.Conf_ReservationID " +
                     "AND T.ProductID = SdReservations.ProductID " +
                     "AND T.Cancel_TransactionID IS NOT NULL " +
                     "AND SdReservations.IsConfRoom = 0 " +
                     "AND SdReservations.IsConference = 0 " +
                     "AND (( " +
                     "SELECT GarletorProducts.ProductTypeID " +
                     "FROM GarletorProducts(NOLOCK) " +
                     "WHERE GarletorProducts.ProductID = T.ProductID) IN" +
                     "(SELECT GarletorProductTypes.ProductTypeID " +
                     "FROM GarletorProductTypes(NOLOCK) " +
                     "WHERE GarletorProductTypes.ProductTypeType= " +
                    (int)GarletorProducts.ProdTypes.Accommodation + "))), "+
                     "(SELECT SUM(T.Amount)  "+
                     "FROM SdTransactions T "+
                     "WHERE Cancel_TransactionID IS NULL "+
                     "AND T.ReservationID = SdReservations.ReservationID " +
                     "AND (( " +
                     "SELECT GarletorProducts.ProductTypeID " +
                     "FROM GarletorProducts(NOLOCK) " +
                     "WHERE GarletorProducts.ProductID = T.ProductID) IN " +
                     "(SELECT GarletorProductTypes.ProductTypeID " +
                     "FROM GarletorProductTypes(NOLOCK) " +
                     "WHERE GarletorProductTypes.ProductTypeType = "+
                    (int)GarletorProducts.ProdTypes.Conference + "))), "+
                     "(SELECT SUM(T.Amount) " +
                     "FROM SdTransactions T "+
                     "WHERE Cancel_TransactionID IS NOT NULL "+
                     "AND T.ReservationID = SdReservations.ReservationID "+
                     "AND (( " +
                     "SELECT GarletorProducts.ProductTypeID " +
                     "FROM GarletorProducts(NOLOCK) " +
                     "WHERE GarletorProducts.ProductID = T.ProductID) IN " +
                     "(SELECT GarletorProductTypes.ProductTypeID " +
                     "FROM GarletorProductTypes(NOLOCK) " +
                     "WHERE GarletorProductTypes.ProductTypeType = " +
                    (int)GarletorProducts.ProdTypes.Conference + "))) " +
                     "FROM SdReservations (NOLOCK) INNER JOIN GarletorReferals "+
                     "(NOLOCK) ON GarletorReferals.ReferalID="+
                     "SdReservations.ReferalID WHERE ";

            // The SELECT ends in an open WHERE that this branch completes. Each typed sum keeps a
            // transaction only when the ProductTypeID of its product is among those whose
            // ProductTypeType equals the ProdTypes value, spliced in as an integer; SUM over no
            // matching rows is NULL.
            if (pFilter)
                lBookingsSql = lBookingsSql +
                          "SdReservations.DateArrival>=@StartDate AND SdReservations.DateArrival<=@EndDate";
            else
                lBookingsSql = lBookingsSql +
                          "SdReservations.DateCreated>=@StartDate AND SdReservations.DateCreated<=@EndDate";

            // Bookings exclude no-shows, conference rooms and the ResStatuses.NONREF status but
            // not inactive reservations, so one created in range and cancelled later shows here
            // and also under Cancellations when its cancel date is in range too.
            lBookingsSql = lBookingsSql + " AND SdReservations.NoShow ="
                              + DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.IsConfRoom =" +
                              DatabaseHandler.SQLBoolean(false) +
                              " AND SdReservations.ReservationStatusID !=" +
                              (int)Client.ResStatuses.NONREF;

            // Rows are sorted by the same date that selected them.
            if (pFilter)
                lBookingsSql = lBookingsSql + " ORDER BY SdReservations.DateArrival ASC";
            else
                lBookingsSql = lBookingsSql + " ORDER BY SdReservations.DateCreated ASC";


            // Both bounds drop the time of day: a pStartDate at 14:30 starts at 00:00:00 that day
            // and a pEndDate at 09:00 ends at 23:59:59 that day, so a one-day range passes the
            // same date twice, and a stamp such as 23:59:59.5 on the end day falls outside.
            var Params = new List<DBParam>();

            var Param1 = new DBParam();
            Param1.Name = "@StartDate";
            Param1.DBType = DbType.DateTime;
            Param1.Value = pStartDate.Date;
            Params.Add(Param1);

            var Param2 = new DBParam();
            Param2.Name = "@EndDate";
            Param2.DBType = DbType.DateTime;
            Param2.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            Params.Add(Param2);

            // Both queries run outside the try block, so a failure in either reaches the caller
            // without the rewrap at the end.
            DataSet ds = HelperClass.GetDataSet(lBookingsSql,Params);
            DataTable dt = HelperClass.GetDataSetTable(ds);

            //Cancelled

            lCancellationsSql = "SELECT " + 
                     "SdReservations.ReservationID, " +
                     " (SELECT Description from GarletorProducts (NOLOCK)  where ProductID = SdReservations.ProductID) as Description, " + 
             " SdReservations.DateArrival," +
             " SdReservations.DateDepart, " +
                     "(SELECT ISNULL(" + lSharedDB + ".Lastname,'') FROM " +
                     lSharedDB + " (NOLOCK) WHERE " + lSharedDB + 
                     ".Contactid=SdReservations.ContactID) AS guest," +
                     "SdReservations.Adults, " +
                     "(SdReservations.Child1+SdReservations.Child2+" +
                     "SdReservations.Child3) AS children," +
                     "(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") +
                     ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") +
                     " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") +
                     ".AccountID=SdReservations.Other_AccountID) AS account," +
                     "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) " +
                     "WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND " +
                     "SdTransactions.Cancel_TransactionID IS NULL AND " +
                     "SdTransactions.AccountID IS NULL) AS guest," +
                     "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) " +
                     "WHERE SdTransactions.ReservationID=SdReservations.ReservationID AND " +
                     "SdTransactions.Cancel_TransactionID IS NULL AND " +
                     "SdTransactions.AccountID IS NOT NULL) AS comp," +
                     "(SELECT (ISNULL(SdUsers.Lastname,'') + ' ' + ISNULL(SdUsers.Firstname,'')) "+
                     "FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdReservations.Cancel_UserID) "+
                     "AS username," +
                     "GarletorReferals.Name,SdReservations.DateCreated, " +
                     "CancelDate,CancelReason, " +
                     "(SELECT "+
                     "SUM(T.Amount) "+
                     "FROM SdTransactions T "+
                     "WHERE "+
                     "Cancel_TransactionID IS NOT NULL "+
                     "AND T.ReservationID = SdReservations.ReservationID "+
                     "AND ((T.ChangeReason = SdReservations.CancelReason) OR (T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) "+
                     "AND (( "+
          	        " SELECT GarletorProducts.ProductTypeID "+
          	        " FROM GarletorProducts(NOLOCK) "+
          	        " WHERE GarletorProducts.ProductID = T.ProductID) IN "+
          	        " ( SELECT GarletorProductTypes.ProductTypeID "+
          	        " FROM GarletorProductTypes(NOLOCK) "+
          	        " WHERE GarletorProductTypes.ProductTypeType = " +
                    (int)GarletorProducts.ProdTypes.Accommodation + ")))," +
                     "(SELECT SUM((DATEDIFF(D, BNResers.DateArrival, BNResers.DateDepart) * " +
                     "(BNResers.Adults + BNResers.Child1 + BNResers.Child2 + BNResers.Child3))) " +
                     "FROM SdReservations AS BNResers (NOLOCK) WHERE " +
                     "BNResers.ReservationID=SdReservations.ReservationID) "+
                     ",(SELECT SUM(T.Amount)  FROM SdTransactions T "+
                     "WHERE Cancel_TransactionID IS NOT NULL "+
                     "AND T.ReservationID = SdReservations.ReservationID "+
                     "AND ((T.ChangeReason = 'Conference Cancelled') OR (T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) "+
                     "AND (( "+
                     "SELECT GarletorProducts.ProductTypeID "+
                     " FROM GarletorProducts(NOLOCK) "+
                     " WHERE GarletorProducts.ProductID = T.ProductID) IN "+
                     "(SELECT GarletorProductTypes.ProductTypeID "+
                     "FROM GarletorProductTypes(NOLOCK) "+
                     "WHERE GarletorProductTypes.ProductTypeType = "+
                     (int)GarletorProducts.ProdTypes.Service +"))) "+
                     ",(SELECT SUM(T.Amount) " +
                     "FROM SdTransactions T " +
                     "WHERE T.ReservationID = SdReservations.Conf_ReservationID " +
                     "AND T.ProductID = SdReservations.ProductID " +
                     "AND T.Cancel_TransactionID IS NOT NULL " +
                     "AND SdReservations.IsConfRoom = 0 " +
                     "AND SdReservations.IsConference = 0 " +
                     "AND (( " +
                     "SELECT GarletorProducts.ProductTypeID " +
                     "FROM GarletorProducts(NOLOCK) " +
                     "WHERE GarletorProducts.ProductID = T.ProductID) IN" +
                     "(SELECT GarletorProductTypes.ProductTypeID " +
                     "FROM GarletorProductTypes(NOLOCK) " +
                     "WHERE GarletorProductTypes.ProductTypeType= " +
                    (int)GarletorProducts.ProdTypes.Accommodation + "))), " +
                     "(SELECT SUM(T.Amount) " +
                     "FROM SdTransactions T " +
                     "WHERE Cancel_TransactionID IS NOT NULL " +
                     "AND T.ReservationID = SdReservations.ReservationID " +
                     "AND ((T.ChangeReason = SdReservations.CancelReason) " +
                     "OR (T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) " +
                     "AND (( " +
                     "SELECT GarletorProducts.ProductTypeID " +
                     "FROM GarletorProducts(NOLOCK) " +
                     "WHERE GarletorProducts.ProductID = T.ProductID) IN " +
                     "(SELECT GarletorProductTypes.ProductTypeID " +
                     "FROM GarletorProductTypes(NOLOCK) " +
                     "WHERE GarletorProductTypes.ProductTypeType ="+
                     (int)GarletorProducts.ProdTypes.Conference +"))),"+
                     "(SELECT SUM(T.Amount) " +
                     "FROM SdTransactions T " +
                     "WHERE Cancel_TransactionID IS NOT NULL "+
                     "AND T.ReservationID = SdReservations.ReservationID "+
                     "AND ((T.ChangeReason = 'Conference Cancelled') OR (T.ChangeReason = 'Reservation was Auto-canceled by system, based on auto cancel settings.' AND SdReservations.CancelReason = 'Auto-canceled by system, based on auto cancel settings.')) "+
                     "AND (( "+
                     "SELECT GarletorProducts.ProductTypeID "+
                     " FROM GarletorProducts(NOLOCK) "+
                     " WHERE GarletorProducts.ProductID = T.ProductID) IN "+
                     "(SELECT GarletorProductTypes.ProductTypeID "+
                     "FROM GarletorProductTypes(NOLOCK) "+
                     "WHERE GarletorProductTypes.ProductTypeType = "+
                     (int)GarletorProducts.ProdTypes.Conference + "))) "+
                     "FROM SdReservations (NOLOCK) INNER JOIN GarletorReferals (NOLOCK) ON GarletorReferals.ReferalID=" +
                     "SdReservations.ReferalID WHERE ";

            // Without pFilter the cancel date is tested, so a reservation with no cancel date
            // never matches this branch. The parameter names differ from the bookings ones, which
            // is why they get their own list.
            if (pFilter)
                lCancellationsSql = lCancellationsSql + 
                    "SdReservations.DateArrival>=@Start AND " +
                    "SdReservations.DateArrival<=@End";
            else
                lCancellationsSql = lCancellationsSql +
                    "SdReservations.CancelDate>=@Start AND " +
                    "SdReservations.CancelDate<=@End";

            // Only inactive reservations are taken, with the same no-show, conference-room and
            // NONREF exclusions as bookings.
            lCancellationsSql = lCancellationsSql + " AND SdReservations.IsActive =" + 
                      DatabaseHandler.SQLBoolean(false) +
                      " AND SdReservations.NoShow = " 
                      + DatabaseHandler.SQLBoolean(false) +
                      " AND SdReservations.IsConfRoom =" +
                      DatabaseHandler.SQLBoolean(false) +
                      " AND SdReservations.ReservationStatusID !=" +
                      (int)Client.ResStatuses.NONREF;

            if (pFilter)
                lCancellationsSql = lCancellationsSql + " ORDER BY SdReservations.DateArrival ASC";
            else
                lCancellationsSql = lCancellationsSql + " ORDER BY SdReservations.CancelDate ASC";

            var Params2 = new List<DBParam>();

            var Param21 = new DBParam();
            Param21.Name = "@Start";
            Param21.DBType = DbType.DateTime;
            Param21.Value = pStartDate.Date;
            Params2.Add(Param21);

            var Param22 = new DBParam();
            Param22.Name = "@End";
            Param22.DBType = DbType.DateTime;
            Param22.Value = pEndDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            Params2.Add(Param22);

            // Reason-matched sums compare a cancelled transaction's ChangeReason with the
            // reservation's CancelReason; the added OR accepts the one pair of texts that differ,
            // the 'Reservation was Auto-canceled...' transaction text against the
            // 'Auto-canceled...' reservation text.
            DataSet ds1 = HelperClass.GetDataSet(lCancellationsSql, Params2);
            // dt holds the booking rows and dt1 the cancellation rows; nothing is written until
            // both queries are done.
            DataTable dt1 = HelperClass.GetDataSetTable(ds1);
            try
            {



                // Booking rows start at row 3, under the headings; with no bookings the Totals row
                // lands on row 3 with every total zero.
                mRow++;
                foreach (DataRow dr in dt.Rows)
                {
                    mCol = 1;
                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetId(dr[0]));

                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetString(dr[1]));

                    mExcelView.setCellAlignment(mRow,
                                                mCol, HorizontalAlignment.Left);
                    // Dates are written as the text form of the value, in a column the header gave
                    // a dd/MM/yyyy format.
                    mExcelView.setCellValue(mRow, mCol++,
                                           Utils.SQLObjectGetDateTime(dr[2]).ToString());

                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetDateTime(dr[3]).ToString());

                    mExcelView.setCellAlignment(mRow,
                                                mCol, HorizontalAlignment.Left);
                    // Guest is the contact's last name from the shared contacts table, index 4.
                    mExcelView.setCellValue(mRow, mCol++,
                                           Utils.SQLObjectGetString(dr[4]));

                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Center);
                    // Adults (5) and the children total (6) go through SQLObjectGetId, the same
                    // reader used for the reservation ID.
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetId(dr[5]));

                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Center);
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetId(dr[6]));

                    mExcelView.setCellAlignment(mRow,
                                                mCol, HorizontalAlignment.Left);
                    // Booked By shows 'Guest' when the reservation's account name reads as empty.
                    mExcelView.setCellValue(mRow, mCol++,
                                           Utils.SQLObjectGetString(dr[7]) !=
                                           "" ? Utils.SQLObjectGetString(dr[7]) :
                                           "Guest");
                    // Each currency column is given getCurrencyFormat before its cell is written,
                    // once per row.
                    mExcelView.setColFormat(mCol,
                                            mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetDecimal(dr[8]));
                    // Each value is added to its total exactly as written, so a Totals cell equals
                    // the sum of its column in this block.
                    mTotGuestBal += Utils.SQLObjectGetDecimal(dr[8]);

                    mExcelView.setColFormat(mCol, 
                                            mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetDecimal(dr[9]));
                    mTotCompanyBal += Utils.SQLObjectGetDecimal(dr[9]);

                    mExcelView.setCellAlignment(mRow,
                                                mCol, HorizontalAlignment.Left);
                    // Username shows index 10, the user named by Cancel_UserID, last name then
                    // first name.
                    mExcelView.setCellValue(mRow, mCol++,
                                           Utils.SQLObjectGetString(dr[10]));

                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Left);
                    // Business Source is the referral name (11); the query's inner join on
                    // referrals drops any reservation with no matching referral.
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetString(dr[11]));


                    mExcelView.setCellAlignment(mRow,
                                                mCol, HorizontalAlignment.Left);

                    // Date Created gets a per-cell dd/MM/yyyy format on top of the column format
                    // set in the header.
                    mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
                    mExcelView.setCellValue(mRow, mCol++,
                                           Utils.SQLObjectGetDateTime(dr[12]).ToString());

                    mExcelView.setColFormat(mCol,
                                            mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Right);
                    // Accommodation Value is chosen in order: the Conf_ReservationID sum (20) when
                    // not zero; otherwise, for an active reservation, its uncancelled
                    // Accommodation sum (15); otherwise its cancelled reason-matched Accommodation
                    // sum (17). Example: an inactive booking with 20 = 0, 15 = 0 and 17 = 300
                    // shows 300 and adds 300 to mTotAccVal; with 20 = 120 it shows 120 whatever
                    // the other two hold.
                    if (Utils.SQLObjectGetDecimal(dr[20]) != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++,
                                                Utils.SQLObjectGetDecimal(dr[20]));
                        mTotAccVal += Utils.SQLObjectGetDecimal(dr[20]);
                    }
                    else 
                        if (Utils.SQLGetObjectBoolean(dr[18]))// Active
                        {
                            mExcelView.setCellValue(mRow, mCol++,
                                                    Utils.SQLObjectGetDecimal(dr[15]));
                            mTotAccVal += Utils.SQLObjectGetDecimal(dr[15]);
                        }
                        else
                        {
                            mExcelView.setCellValue(mRow, mCol++,
                                                    Utils.SQLObjectGetDecimal(dr[17]));
                            mTotAccVal += Utils.SQLObjectGetDecimal(dr[17]);
                        }

                    mExcelView.setCellAlignment(mRow,
                                               mCol, HorizontalAlignment.Left);
                    // Index 16 is DATEDIFF in days from arrival to departure times the adult and
                    // child count: 3 nights for 2 adults and 1 child gives 3 × 3 = 9.
                    mExcelView.setCellValue(mRow, mCol++,
                                           Utils.SQLObjectGetId(dr[16]));

                    mExcelView.setColFormat(mCol,
                                           mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Right);
                    // Conference Value takes index 19, the Service-type sum over transactions in
                    // any cancel state.
                    mExcelView.setCellValue(mRow, mCol++,
                                            Utils.SQLObjectGetDecimal(dr[19]));
                    mTotConfVal += Utils.SQLObjectGetDecimal(dr[19]);

                    mExcelView.setColFormat(mCol,
                                            mExcelView.getCurrencyFormat());
                    mExcelView.setCellAlignment(mRow,
                                                 mCol, HorizontalAlignment.Right);
                    // Extras Value follows IsActive (18): an active reservation shows its
                    // uncancelled Conference-type sum (21), an inactive one its cancelled
                    // Conference-type sum (22). An active booking with 21 = 500 and 22 = 80 shows
                    // 500.
                    if (Utils.SQLGetObjectBoolean(dr[18]))//Active
                    {
                        mExcelView.setCellValue(mRow, mCol++,
                           Utils.SQLObjectGetDecimal(dr[21]));
                        mTotExtrasVal += Utils.SQLObjectGetDecimal(dr[21]);
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++,
                           Utils.SQLObjectGetDecimal(dr[22]));
                        mTotExtrasVal +=  Utils.SQLObjectGetDecimal(dr[22]);
                    }


                    

                    // After the last row mRow sits one below it, which is where the Totals go.
                    mRow++;
                }
                // Totals go in fixed columns 9, 10, 14, 16 and 17: Guest and Company Balance,
                // Accommodation, Conference and Extras Value in the bookings layout.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Totals");

                mExcelView.setCellAlignment(mRow, 9, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 9, mTotGuestBal);

                mExcelView.setCellAlignment(mRow, 10, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 10, mTotCompanyBal);

                mExcelView.setCellAlignment(mRow, 14, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 14, mTotAccVal);

                mExcelView.setCellAlignment(mRow, 16, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 16, mTotConfVal);

                mExcelView.setCellAlignment(mRow, 17, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, 17, mTotExtrasVal);

                //Print Cancelled


                mCancelledRow = mRow;
                // From the Totals row, the header puts 'Cancellations' one row below and the
                // headings two rows below, and the increment after the call moves to the first
                // cancellation row. Example: with four bookings in rows 3 to 6, Totals is row 7,
                // the title row 8, headings row 9 and the first cancellation row 10, with no blank
                // row between blocks.
                printCancelledBookingsHeaderInfo();
                mCancelledRow++;

                // Clearing the totals here makes the cancellations Totals count only cancellation
                // rows; the bookings totals are already on the sheet.
                mTotGuestBal = 0;
                mTotCompanyBal = 0;
                mTotAccVal = 0;
                mTotConfVal = 0;
                mTotExtrasVal = 0;
                // dt1 rows arrive in cancel-date order, or arrival order with pFilter.
                foreach (DataRow dr in dt1.Rows)
                {
                    // Index 14 holds the cancel reason: a row whose reason reads as empty is
                    // skipped, takes no sheet row and adds nothing to the totals.
                    if (Utils.SQLObjectGetString(dr[14]) != "")
                    {//Cancel Date is not null
                        mCol = 1;
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        // Columns 1 to 10 are filled as in the bookings loop, from the same
                        // indexes 0 to 9.
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetId(dr[0]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetString(dr[1]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDateTime(dr[2]).ToString());

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDateTime(dr[3]).ToString());

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetString(dr[4]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Center);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetId(dr[5]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Center);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetId(dr[6]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetString(dr[7]) != "" ? Utils.SQLObjectGetString(dr[7]) : "Guest");

                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        // Guest and company balances sum uncancelled transactions, as in the
                        // bookings query, even though the reservation itself is cancelled.
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[8]));
                        mTotGuestBal += Utils.SQLObjectGetDecimal(dr[8]);

                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[9]));
                        mTotCompanyBal += Utils.SQLObjectGetDecimal(dr[9]);

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetString(dr[10]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        // Date Cancelled (column 12) is read from index 13 and Reason from 14
                        // before Business Source (11) and Date Created (12), so the read order
                        // here is not the index order.
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDateTime(dr[13]).ToString());

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetString(dr[14]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetString(dr[11]));

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        mExcelView.setCellFormat(mCancelledRow, mCol, "dd/MM/yyyy");
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDateTime(dr[12]).ToString());

                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        // Accommodation Value takes the Conf_ReservationID sum (18) when not zero,
                        // else the cancelled reason-matched Accommodation sum (15). IsActive is
                        // not consulted, as the query returns inactive reservations only.
                        if (Utils.SQLObjectGetDecimal(dr[18]) != 0)
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[18]));
                            mTotAccVal += Utils.SQLObjectGetDecimal(dr[18]);
                        }
                        else
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[15]));
                            mTotAccVal += Utils.SQLObjectGetDecimal(dr[15]);
                        }

                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        // Conference Value takes index 17, the cancelled Service-type sum with
                        // reason 'Conference Cancelled' or the auto-cancel pair; BN follows it,
                        // the reverse of the bookings order.
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[17]));
                        mTotConfVal += Utils.SQLObjectGetDecimal(dr[17]);

                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Left);
                        // BN, index 16, is the same nights-times-guests figure as in the bookings
                        // query.
                        mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetId(dr[16]));

                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellAlignment(mCancelledRow, mCol, HorizontalAlignment.Right);
                        // Extras Value takes index 20, the cancelled Conference-type sum with
                        // reason 'Conference Cancelled', when not zero, else 19, the cancelled
                        // Conference-type sum whose reason matches the cancel reason. Example: 20
                        // = 0 and 19 = 150 writes 150; 20 = 40 writes 40.
                        if (Utils.SQLObjectGetDecimal(dr[20]) != 0)
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[20]));
                            mTotExtrasVal += Utils.SQLObjectGetDecimal(dr[20]);
                        }
                        else
                        {
                            mExcelView.setCellValue(mCancelledRow, mCol++, Utils.SQLObjectGetDecimal(dr[19]));
                            mTotExtrasVal += Utils.SQLObjectGetDecimal(dr[19]);
                        }
                        // Only written rows advance the cursor, so skipped rows leave no gap.
                        mCancelledRow++;
                    }
                }
                // These Totals use columns 9, 10, 16, 17 and 19 of the 19-column cancellations
                // layout; with no written rows they fall directly under the headings with zero
                // totals.
                mExcelView.setRowFontBold(mCancelledRow);
                mExcelView.setCellValue(mCancelledRow, 1, "Totals");

                mExcelView.setCellAlignment(mCancelledRow, 9, HorizontalAlignment.Right);
                mExcelView.setCellValue(mCancelledRow, 9, mTotGuestBal);

                mExcelView.setCellAlignment(mCancelledRow, 10, HorizontalAlignment.Right);
                mExcelView.setCellValue(mCancelledRow, 10, mTotCompanyBal);

                mExcelView.setCellAlignment(mCancelledRow, 16, HorizontalAlignment.Right);
                mExcelView.setCellValue(mCancelledRow, 16, mTotAccVal);

                mExcelView.setCellAlignment(mCancelledRow, 17, HorizontalAlignment.Right);
                mExcelView.setCellValue(mCancelledRow, 17, mTotConfVal);

                mExcelView.setCellAlignment(mCancelledRow, 19, HorizontalAlignment.Right);
                mExcelView.setCellValue(mCancelledRow, 19, mTotExtrasVal);

            }
            catch (Exception ex)
            {
                // The new Exception keeps the message and carries the original as InnerException,
                // but its type is always Exception, so callers can no longer catch by the original
                // type.
                throw (new Exception(ex.Message, ex));
            }
        }

        /// <summary>
        /// Expects mCancelledRow on the row just above where the block starts; writes the
        /// Cancellations title one row down and 19 headings on the next, leaving mCancelledRow on
        /// the heading row for the caller to advance. The heading order must match the column
        /// writes and the fixed Totals columns in the cancellations loop.
        /// </summary>
        void printCancelledBookingsHeaderInfo()
        {


            mCol = 1;

            // The title goes one row below the row the caller left in mCancelledRow, the bookings
            // Totals row.
            mCancelledRow++;

            // Only the title cell gets a thin border.
            mExcelView.setCellBordersThin(mCancelledRow, 1, Color.Black);
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Cancellations");
            mExcelView.setCellAlignment(mCancelledRow, mCol,
                                        HorizontalAlignment.Left);

            // Headings go on the next row; mCancelledRow is left there and the caller moves it
            // down to the first data row.
            mCancelledRow++;
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "Folio");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                        HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Room Description");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);


            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Arrival");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Departure");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Guest");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Adults");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Children");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Center);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Booked By");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            // Money headings are right-aligned to match the amounts the loop writes under them.
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Guest Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Company Balance");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Username");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Column 12 is given a date format although it holds Business Source in the Bookings
            // block above; the call names the column, not this block's rows.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Date Cancelled");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Reason");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Business Source");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            // Date Created, column 15 here, gets no column format; the loop formats each of its
            // cells instead.
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Date Created");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Accommodation Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Right);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Conference Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Right);

            // BN is column 18 here but 15 in the Bookings block, because Conference Value comes
            // before it in this layout.
            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mCancelledRow, mCol, "BN");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Left);

            mExcelView.setRowFontBold(mCancelledRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mCancelledRow, mCol,
                                    "Extras Value");
            mExcelView.setCellAlignment(mCancelledRow, mCol++,
                                       HorizontalAlignment.Right);
        }


    }
}
