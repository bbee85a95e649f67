/*
 * Builds a CRM report of reservations that depart within a chosen period. One SQL query returns
 * one row per reservation with contact, booker, nights and amount spent. Rows without an email
 * stay as separate lines. Rows that share an email, compared without regard to case, are merged
 * into one line that sums nights, reservation count and total spent. The no-email lines are
 * written first and the merged lines after them, under a bold header row. The sheet is then
 * converted to a report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ClosedXML.Excel;
using SBase;
using DatabaseHandlers;
using GarletorUtils.Structs;
using TorteBex;
using System.Linq;
using TorteBex.ReportConverter;

namespace TorteBex.Contact_And_Accounts
{
    /// <summary>
    /// One reservation row, or one merged row per email. As a struct it is compared field by field,
    /// so the Contains and Equals calls below treat identical rows as equal.
    /// </summary>
    public struct CRMReportData
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string Bookedby { get; set; }
        public int RoomNights { get; set; }
        /// <summary>
        /// Kept as text. It starts as "1" per reservation and becomes the summed count when rows
        /// are merged.
        /// </summary>
        public string NoOfRes { get; set; }
        public decimal TotalSpent { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public int ContactID { get; set; }
    }
    /// <summary>
    /// Holds the sheet, cursors and period for one report call; each call replaces them.
    /// </summary>
    public class CRM
    {
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        /// <summary>
        /// Inclusive upper bound of the departure filter, one second before midnight after the end
        /// date.
        /// </summary>
        private DateTime mEndDate;


        public Report CRMReport(DateTime pStartDate, DateTime pEndDate)
        {
            mStartDate = pStartDate.Date;
            // For an end date of 31 Mar, this gives 31 Mar 23:59:59, so a departure at any time on
            // the last day is included.
            mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            List<string> description = new List<string>();
            string reportName = "CRM Report";
            description.Add("This report displays a list of contacts where the departure date falls between the user specified time period.");
            mExcelView = new ClosedXML("CRM Report");
            mCol = 1;
            // Row 1 is the header; data starts on row 2 after the header is written.
            mRow = 1;

            doCRMReport();
            
            return Converter.ConvertFromExcel(mExcelView, reportName, description, pStartDate, pEndDate);
            }
        //******************************************************************
        private void doCRMReport()
        {
            string EmailNew = "";
            int RoomNightsTemp = 0;

            DateTime dtArrivalDate;
            DateTime dtDepartDate;
            CRMReportData tempReport;
            // Collects one merged row per email group.
            List<CRMReportData> arrWithoutEmail = new List<CRMReportData>();
            List<CRMReportData> ListOfCRM = new List<CRMReportData>();

            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest First Name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Guest Last name");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Email");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Booked By");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "No of Reservations");
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mCol++;

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol, "Total Spent");
            // Only the Total Spent column gets currency format and right alignment.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            // The cursor moves to row 2, where the first data row goes.
            mRow++;
            
            try
            {
                // Selects reservations that are active, not no-show, not in temp storage, belong
                // to the active venue and depart within the period. TotalSpent adds two sums:
                // uncancelled payment transactions linked to the reservation, and allocated
                // uncancelled invoice payments for it. Sorting by Email puts rows with the same
                // email next to each other, which the grouping loop relies on.
                string query = "SELECT " +
                        "(SELECT TOP 1(SdContacts.Firstname) FROM SdContacts(NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID) as Firstname," +
                        "(SELECT TOP 1(SdContacts.Lastname) FROM SdContacts(NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID) as Lastname," +
						"(SELECT TOP 1 SdContacts.EmailAddress FROM SdContacts(NOLOCK) WHERE(SdContacts.ContactID = SdReservations.ContactID)) as Email, " +
                        "(SELECT SdAccounts.Name FROM SdAccounts(NOLOCK) WHERE SdAccounts.AccountID = SdReservations.Other_AccountID) as BookedBy, " +
                        "(SELECT SdReservations.ReservationID) as NoOfReservations , " +
                        " (SELECT isnull(SUM(SdTransactions.Amount), 0) " +
                        " FROM SdTransactions AS SdTransactions(NOLOCK) " +
                        " WHERE SdTransactions.VenueID =" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() +
                        "AND SdTransactions.Cancel_TransactionID IS NULL " +
                        "AND SdTransactions.PaymentTypeID IS NOT NULL " +
                        "AND((SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR " +
                        "(SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID)) " +
                        "AND SdTransactions.VenueID = " + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() + ") + " +
                        "(SELECT isnull(SUM(SxInvoiceTransaction.Amount), 0)" +
                        " FROM SxInvoiceTransaction " +
                        "INNER JOIN SdInvoices ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID " +
                        "INNER JOIN SdTransactions ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                        "WHERE SdInvoices.AccountID IS NOT NULL" +
                        " AND SdInvoices.AccountID IS NOT NULL " +
                        "AND SdInvoices.ReservationID IS NOT NULL " +
                        "AND SdInvoices.ReservationID = SdReservations.ReservationID " +
                        "AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SxInvoiceTransaction.IsPayment = " + DatabaseHandler.SQLBoolean(true) +
                        " AND SdTransactions.Cancel_TransactionID IS NULL " +
                        "AND(SdTransactions.PaymentTypeID IS NOT NULL OR SdTransactions.ExpenseTypeID IS NOT NULL) " +
                        "AND IsAllocated = " + DatabaseHandler.SQLBoolean(true) +
                        " AND SdInvoices.AccountID IS NOT NULL " +
                        "AND SdInvoices.AccountID IS NOT NULL " +
                        "AND SdInvoices.ReservationID IS NOT NULL " +
                        "AND SdInvoices.ReservationID = SdReservations.ReservationID " +
                        "AND SdInvoices.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SxInvoiceTransaction.IsPayment = " + DatabaseHandler.SQLBoolean(true) +
                        " AND SdTransactions.ReservationID IS NULL) as TotalSpent, " +
                        "SdReservations.DateArrival, " +
                        "SdReservations.DateDepart , " +
                        "(SELECT TOP 1(SdContacts.ContactID) FROM SdContacts(NOLOCK) WHERE SdContacts.ContactID = SdReservations.ContactID) AS ContactID " +
                        "FROM SdReservations(NOLOCK) " +
                        "WHERE SdReservations.DateDepart >= @StartDate " +
                        "AND SdReservations.DateDepart <= @EndDate " +
                        "AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                        " AND SdReservations.NoShow = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SdReservations.TempStorage = " + DatabaseHandler.SQLBoolean(false) +
                        " AND SdReservations.VenueID =" + GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() +
                        " ORDER BY Email, TotalSpent";

                // Both bounds are passed as DateTime parameters matching the placeholders in the
                // query.
                List<DBParam> param = new List<DBParam>();
                DBParam a = new DBParam();
                a.Name = "@StartDate";
                a.DBType = DbType.DateTime;
                a.Value = mStartDate;

                param.Add(a);

                a = new DBParam();
                a.Name = "@EndDate";
                a.DBType = DbType.DateTime;
                a.Value = mEndDate;

                param.Add(a);


                DataTable results = HelperClass.GetDataSetTable(HelperClass.GetDataSet(query, param));

                // With no rows, only the header row is written.
                if (results != null && results.Rows != null && results.Rows.Count > 0)
                {
                    foreach (DataRow dr in results.Rows)
                    {
                        // Column positions follow the SELECT order: 0 first name, 2 email, 5
                        // TotalSpent, 6 arrival, 7 departure, 8 contact id.
                        EmailNew = Utils.SQLObjectGetString(dr[2]);

                        dtArrivalDate = Utils.SQLObjectGetDateTime(dr[6]);
                        dtDepartDate = Utils.SQLObjectGetDateTime(dr[7]);
                        // Nights count whole calendar days, so arriving on the 3rd at 14:00 and
                        // leaving on the 5th at 10:00 gives 2.
                        TimeSpan tsSpentResult = dtDepartDate.Date - dtArrivalDate.Date;
                        RoomNightsTemp = tsSpentResult.Days;

                        tempReport = new CRMReportData();

                        tempReport.Firstname = Utils.SQLObjectGetString(dr[0]);
                        tempReport.Lastname = Utils.SQLObjectGetString(dr[1]);
                        tempReport.Email = EmailNew;
                        tempReport.Bookedby = Utils.SQLObjectGetString(dr[3]);
                        tempReport.RoomNights = RoomNightsTemp;
                        // A new struct has a null NoOfRes, and null + 1 is string concatenation,
                        // so every row starts with "1".
                        tempReport.NoOfRes = tempReport.NoOfRes + 1;
                        tempReport.TotalSpent = Utils.SQLObjectGetDecimal(dr[5]);
                        tempReport.DateArrival = Utils.SQLObjectGetDateTime(dr[6]);
                        tempReport.DateDepart = Utils.SQLObjectGetDateTime(dr[7]);
                        tempReport.ContactID = Utils.SQLObjectGetId(dr[8]);

                        ListOfCRM.Add(tempReport);
                    }
                    // Rows that have a non-empty email.
                    List<CRMReportData> filteredArrayNotEmptyEmail = ListOfCRM.Where(x => !string.IsNullOrEmpty(x.Email)).ToList();

                    // Keeps each row whose email matches some non-empty email regardless of case.
                    // In practice this means every row with an email; rows with an empty email
                    // match none.
                    List<CRMReportData> filteredArrayEmpty = ListOfCRM.Where(x => filteredArrayNotEmptyEmail.Any(y => y.Email.ToUpper() == x.Email.ToUpper())).ToList();

                    // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                    // Whatever is left in ListOfCRM is the rows without an email.
                    for (int i = ListOfCRM.Count - 1; i >= 0; i--)
                    {
                        if (filteredArrayEmpty.Contains(ListOfCRM[i]))
                        {
                            ListOfCRM.RemoveAt(i);
                        }
                    }

                    // Running state for the current email group: its first row's details plus the
                    // summed nights, count and spend.
                    bool newLoopStarted = true;

                    CRMReportData crmLoop = new CRMReportData();
                    int NoOfReservationTemp = 0;
                    int RoomNightsCounter = 0;
                    decimal TotalSpentCounter = 0;
                    string EmailTemp = "";
                    string EmailNewLoop = "";


                    CRMReportData temp = new CRMReportData();
                    if (filteredArrayEmpty.Count > 0)
                    {
                        // The last emailed row marks where the loop ends and the final group is
                        // flushed. It is found by its position, as an identical earlier row would
                        // equal it.
                        temp = filteredArrayEmpty.Last();
                    }
                    // Counts down to zero on the last row, to detect the final group flush.
                    int lRowsLeft = filteredArrayEmpty.Count;


                    // For rows A, A, B: the first A starts a group; the second A adds to it; B
                    // differs, so the A group is stored and B starts a new group. Since B is last,
                    // its group is then stored too, giving two merged rows.
                    foreach (var item in filteredArrayEmpty)
                    {
                        lRowsLeft--;
                        EmailNewLoop = item.Email;

                        if (newLoopStarted)
                        {
                            EmailTemp = item.Email;

                        }

                        if (EmailTemp.ToUpper() == EmailNewLoop.ToUpper())
                        {

                            if (newLoopStarted)
                            {
                                // Name, email and booker shown for a group come from its first
                                // row.
                                crmLoop.Firstname = item.Firstname;
                                crmLoop.Lastname = item.Lastname;
                                crmLoop.Email = item.Email;
                                crmLoop.Bookedby = item.Bookedby;

                                RoomNightsCounter += item.RoomNights;
                                // The count is parsed back from the "1" set per row, so it sums to
                                // the number of reservations in the group.
                                NoOfReservationTemp += Convert.ToInt32(item.NoOfRes);

                                TotalSpentCounter = TotalSpentCounter + item.TotalSpent;

                                EmailTemp = item.Email;
                                newLoopStarted = false;

                                // With exactly one emailed row, the group is stored here. The
                                // continue below would otherwise skip the final-row check.
                                if (filteredArrayEmpty.Count == 1)
                                {
                                    crmLoop.RoomNights = RoomNightsCounter;
                                    crmLoop.NoOfRes = NoOfReservationTemp.ToString();
                                    crmLoop.TotalSpent = TotalSpentCounter;

                                    arrWithoutEmail.Add(crmLoop);
                                    break;
                                }

                                continue;
                            }
                            else
                            {
                                RoomNightsCounter = RoomNightsCounter + item.RoomNights;
                                NoOfReservationTemp = NoOfReservationTemp + Convert.ToInt32(item.NoOfRes);

                                TotalSpentCounter = TotalSpentCounter + item.TotalSpent;
                            }


                        }

                        // A different email ends the current group. The totals are stored, and
                        // this row starts a fresh group with its own values.
                        if (EmailTemp.ToUpper() != EmailNewLoop.ToUpper())
                        {
                            crmLoop.RoomNights = RoomNightsCounter;
                            crmLoop.NoOfRes = NoOfReservationTemp.ToString();
                            crmLoop.TotalSpent = TotalSpentCounter;

                            arrWithoutEmail.Add(crmLoop);
                            crmLoop = new CRMReportData();

                            RoomNightsCounter = 0;
                            NoOfReservationTemp = 0;
                            TotalSpentCounter = 0;


                            crmLoop.Firstname = item.Firstname;
                            crmLoop.Lastname = item.Lastname;
                            crmLoop.Email = item.Email;
                            crmLoop.Bookedby = item.Bookedby;

                            RoomNightsCounter = RoomNightsCounter + item.RoomNights;
                            NoOfReservationTemp = NoOfReservationTemp + Convert.ToInt32(item.NoOfRes);
                            TotalSpentCounter = TotalSpentCounter + item.TotalSpent;

                            EmailTemp = item.Email;
                            newLoopStarted = false;
                        }

                        // On the last row, the open group, either just extended or just started,
                        // is stored and the loop ends.
                        if (lRowsLeft == 0 && item.Equals(temp))
                        {
                            crmLoop.RoomNights = RoomNightsCounter;
                            crmLoop.NoOfRes = NoOfReservationTemp.ToString();
                            crmLoop.TotalSpent = TotalSpentCounter;

                            arrWithoutEmail.Add(crmLoop);
                            break;
                        }
                    }

                    // Rows without an email keep their query order and come first; merged rows
                    // follow in email order.
                    ListOfCRM.AddRange(arrWithoutEmail);

                    if (ListOfCRM != null)
                    {
                        foreach (var item in ListOfCRM)
                        {
                            mExcelView.setCellValue(mRow, 1, item.Firstname);
                            mExcelView.setCellValue(mRow, 2, item.Lastname);
                            mExcelView.setCellValue(mRow, 3, item.Email);
                            mExcelView.setCellValue(mRow, 4, item.Bookedby);
                            // Room nights are written as text, while Total Spent stays a decimal
                            // so the currency format applies.
                            mExcelView.setCellValue(mRow, 5, item.RoomNights.ToString());
                            mExcelView.setCellValue(mRow, 6, item.NoOfRes);
                            mExcelView.setCellValue(mRow, 7, item.TotalSpent);
                            mRow++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original as the inner exception.
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
