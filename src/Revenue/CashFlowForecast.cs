/*
 * Builds a spreadsheet of reservation and company account balances for a date range and passes it
 * to the report converter. CashFlowForecastReport stores the period, creates the workbook and
 * resets a shared row and column cursor, then calls printCashFlowForecastReport. That method
 * writes a date label and then four sections in a fixed order. Each section writes a title and a
 * header row, runs its own SQL through HelperClass, writes one row per qualifying result and
 * closes with a SUM total row whose row number is kept. After the last section a grand-total
 * formula adds those section totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Newtonsoft.Json;
using SBase;
using GarletorUtils;
using GarletorUtils.Structs;
using GarletorUtils.Enums;
using ClosedXML;
using DatabaseHandlers;

namespace TorteBex.Revenue
{
    #region CashFlowForecast
    /// <summary>
    /// Holds the workbook and a row/column write cursor as fields, so the two methods share state
    /// and a report must be built by one CashFlowForecastReport call from start to end.
    /// </summary>
    public class CashFlowForecast
    {
        #region Public methods

        /// <summary>
        /// Workbook being filled; a new one is created on every CashFlowForecastReport call, so
        /// nothing carries over between runs.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor: column of the next cell to set. Every section resets it to 1 before
        /// writing its rows.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Write cursor: row of the next cell to set. It only moves forward, so sections stack down
        /// one sheet in the order they are written.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Report period used for the heading label and the SQL parameters. mEnd is stretched to
        /// the last second of the end day.
        /// </summary>
        DateTime mStart;
        DateTime mEnd;

        //Compiles the Cash Flow Forecast report.
        /// <summary>Compiles the Cash Flow Forecast report.</summary>
        /// <param name="pStartDate">First day of the report period.</param>
        /// <param name="pEndDate">Last day of the report period.</param>
        /// <returns>Returns the report.</returns>
        public Report CashFlowForecastReport(DateTime pStartDate, DateTime pEndDate)
        {
            // The stored period is set before printing, because printCashFlowForecastReport reads
            // only these fields and takes no arguments.
            mStart = pStartDate;
            // For an end date at midnight this gives 23:59:59 on that same day. The SQL parameters
            // use mEnd.Date, which returns to the end day itself.
            mEnd = pEndDate.AddDays(1).AddSeconds(-1);

            string reportName;
            List<string> reportLabel = new List<string>();

            reportName = "Cash Flow Forecast";
            reportLabel.Add("Cash Flow Forecast");

            // The cursor starts at cell 1,1 so the date label lands in the top-left cell.
            mExcelView = new ClosedXML("Cash Flow Forecast");
            mCol = 1;
            mRow = 1;

            printCashFlowForecastReport();

            // The converter gets the caller's original dates, not the adjusted mStart/mEnd.
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, reportLabel, pStartDate, pEndDate);
        }

        #endregion

        #region Private methods

        //Prints the Cash Flow Forecast report.
        /// <summary>Prints the Cash Flow Forecast report.</summary>
        private void printCashFlowForecastReport()
        {
            string sQuery;
            DataSet oData;
            DataTable oTable;

            // The heading text depends on how much of the period is shared. It is "dd - dd MMM
            // yyyy" within one month, "dd MMM - dd MMM yyyy" within one year, and the full date on
            // both sides otherwise.
            mExcelView.setRowFontSize(mRow, 11);
            if (mStart.Year == mEnd.Year)
            {
                if (mStart.Month == mEnd.Month)
                {
                    mExcelView.setCellValue(mRow, mCol, mStart.ToString("dd") + " - " + mEnd.ToString("dd") + " " + mStart.ToString("MMM") + " " + mStart.ToString("yyyy"));
                }
                else
                {
                    mExcelView.setCellValue(mRow, mCol, mStart.ToString("dd") + " " + mStart.ToString("MMM") + " - " + mEnd.ToString("dd") + " " + mEnd.ToString("MMM") + " " + mStart.ToString("yyyy"));
                }
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol, mStart.ToString("dd") + " " + mStart.ToString("MMM") + " " + mStart.ToString("yyyy") + " - " + mEnd.ToString("dd") + " " + mEnd.ToString("MMM") + " " + mEnd.ToString("yyyy"));
            }
            // Any failure while querying or writing is rethrown as one exception with the original
            // kept as its inner exception.
            try
            {
                // Both parameters pass midnight values from .Date, so @EndDate is the start of the
                // end day. A departure later on that day fails the DateDepart <= @EndDate test
                // unless it is stored at midnight.
                DBParam oParam;
                List<DBParam> aParams = new List<DBParam>();
                oParam = new DBParam();
                oParam.Name = "@StartDate";
                oParam.DBType = DbType.DateTime;
                oParam.Value = mStart.Date;
                aParams.Add(oParam);
                oParam = new DBParam();
                oParam.Name = "@EndDate";
                oParam.DBType = DbType.DateTime;
                oParam.Value = mEnd.Date;
                aParams.Add(oParam);

                // rowTotal marks a section's first data row, for its SUM. colCol is the column of
                // that section's last header, which holds the amount being totalled.
                int rowTotal = 0;
                int colCol = 0;

                string firstClause;
                string typeClause;
                sQuery = "";

                // Collects the row of each section's total so the grand total can reference them
                // all at the end.
                List<int> sumCells = new List<int>();
                // Sections by index: 0 unpaid confirmation deposits, 1 outstanding bills with
                // payments, 2 old debt on checked-out reservations, 3 company account balances.
                // Later code branches on i throughout, so the order matters.
                for (int i = 0; i < 4; i++)
                {
                    // Two blank advances leave a gap row above each section title. For section 0
                    // the title lands on row 3, the header on row 5 and data starts on row 6.
                    mRow++;
                    mRow++;
                    mCol = 1;
                    mExcelView.setRowFontSize(mRow, 11);
                    mExcelView.setRowFontUnderline(mRow);

                    if (i == 0)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Monies receivable from confirmation deposits");
                    }
                    else if (i == 1)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Monies receivable from settling of outstanding bill");
                    }
                    else if (i == 2)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Monies receivable from old outstanding debt");
                    }
                    else if (i == 3)
                    {
                        mExcelView.setCellValue(mRow, mCol, "Company Debtors Balance");
                    }
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);

                    mRow++;
                    mRow++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setRowFontSize(mRow, 11);

                    // Widths, formats and alignments apply to whole columns, so data written later
                    // inherits them. The layout is Folio 1, Invoice 2, three date columns 3-5,
                    // Company 6, Guest 7, No Show 8, then currency columns 9, 10 and 11.
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setCellValue(mRow, mCol++, "Folio");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setCellValue(mRow, mCol++, "Invoice");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColFormat(mCol, "dd.MM.yyy");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Booking date");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColFormat(mCol, "dd.MM.yyy");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Arrival date");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColFormat(mCol, "dd.MM.yyy");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Departure date");
                    mExcelView.setColWidth(mCol, 50);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Company");
                    mExcelView.setColWidth(mCol, 50);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                    mExcelView.setCellValue(mRow, mCol++, "Guest");
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setCellValue(mRow, mCol++, "No Show");
                    mExcelView.setColWidth(mCol, 20.33);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    // Column 9 holds the per-row amount from query column 7. The SQL fills it from
                    // accommodation products in section 0 and from other non-charge items in
                    // sections 1 and 2.
                    if (i == 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Accomodation");
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Sales");
                    }
                    mExcelView.setColWidth(mCol, 16);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellWrapText(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol++, "Payments received");
                    mExcelView.setColWidth(mCol, 27.83);
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    // The last header column is 11 in every section. Its number is kept for the
                    // section total, the section 3 balances and the grand total.
                    colCol = mCol;
                    if (i == 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Deposit due");
                    }
                    else if (i == 1)
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Balance after deposit");
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, "Balance");
                    }
                    mRow++;

                    // For sections 0, 1 and 3 the per-row SUM subqueries also match transactions
                    // by account. For section 2 they match only when the contact matches and both
                    // account IDs are null, so rows billed to an account sum to zero there and are
                    // dropped by the row filter further down.
                    typeClause = (i != 2 ? " OR (tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID)" : "");
                    string value = "";

                    // Sections 0 and 1 first collect their candidate reservation, account and
                    // contact combinations into a temporary table, which the main SELECT then
                    // joins instead of the raw transactions.
                    if (i != 2)
                    {
                        // The filter keeps reservations arriving on or after @StartDate and
                        // departing by @EndDate, excluding Void, Out and status 4, conferences and
                        // inactive rows, and uncancelled transactions only. Section 0 takes
                        // transactions without a payment type where the party's payments total
                        // zero and its type-0 product total is non-zero. Section 1 takes
                        // transactions with a payment type where the party's non-charge total is
                        // non-zero.
                        value = "CREATE TABLE #Temp(ReservationID INT,AccountID INT,ContactID INT,PaymentTypeID INT,Amount MONEY)";
                        value += " INSERT INTO #Temp SELECT R.ReservationID,ST.AccountID,ST.ContactID,ST.PaymentTypeID,ISNULL(ST.Amount, 0) FROM SdReservations R WITH (NOLOCK) INNER JOIN SdTransactions ST WITH (NOLOCK) ON R.ReservationID = ST.ReservationID WHERE R.DateArrival >= @StartDate AND R.DateDepart <= @EndDate AND ST.PaymentTypeID IS" + (i == 0 ? "" : " NOT") + " NULL AND R.ReservationStatusID <> " + (int)ReservationStatusTypes.Void + " AND R.ReservationStatusID <> " + (int)Globals.eReservationStatus.Out + " AND R.ReservationStatusID <> " + 4 + " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false) + " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND ST.Cancel_TransactionId IS NULL AND" + (i != 0 ? " (ST.ProductID IN (SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE GarletorProductTypes.ProductTypeType <> " + (int)GarletorProductTypeType.Charge + ")) OR ST.ProductID IS NULL)" : " ST.ProductID IN (SELECT ProductID FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH (NOLOCK) WHERE GarletorProductTypes.ProductTypeType = 0))") + (i == 0 ? " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.ContactID = ST.ContactID AND SdTransactions.AccountID IS NULL AND ST.AccountID IS NULL) OR ( ST.AccountID IS NOT NULL AND SdTransactions.AccountID = ST.AccountID))) = 0 AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK)WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType = 0)) AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = ST.ContactID AND SdTransactions.AccountID is null AND ST.AccountID is null) OR(ST.AccountID IS NOT NULL AND SdTransactions.AccountID = ST.AccountID))) <> 0" : " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) " + "\tWHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND" + "(SdTransactions.ProductID IN" + "(SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE GarletorProductTypes.ProductTypeType <> " + (int)GarletorProductTypeType.Charge + ")) OR SdTransactions.ProductID IS NULL) AND " + "((SdTransactions.ContactID = ST.ContactID AND SdTransactions.AccountID IS NULL AND ST.AccountID IS NULL) OR ( ST.AccountID IS NOT NULL AND SdTransactions.AccountID = ST.AccountID))) <> 0") + " GROUP BY R.ReservationID,ST.AccountID,ST.ContactID,ST.Amount,ST.PaymentTypeID ORDER BY R.ReservationID";
                        // When an account is present the contact is cleared. The later GROUP BY on
                        // account and contact then folds all guests of one account into a single
                        // row.
                        value += " UPDATE #Temp SET ContactID = NULL WHERE AccountID IS NOT NULL";
                    }
                    // The result columns by index are 0 reservation, 1 first uncancelled invoice,
                    // 2 created, 3 arrival, 4 departure, 5 company, 6 guest, 7 section amount, 8
                    // balance of all uncancelled transactions, 9 allocated invoice total, 10
                    // deposit amount, 11 deposit percentage, 12 no-show, and 13 payments outside
                    // section 0. The reading loop depends on these positions.
                    sQuery = value +
                    " SELECT R.ReservationID," +
                    "(SELECT TOP 1 invoiceid FROM SxInvoiceTransaction WITH (NOLOCK) WHERE TransactionID IN (SELECT TransactionID FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID)" +
                    " AND IsCancelled = " + DatabaseHandler.SQLBoolean(false) + ") AS 'InvoiceID'," +
                 "R.DateCreated," +
                 "R.DateArrival," +
                 "R.DateDepart," +
                 "(SELECT Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = tmp.AccountID) AS 'Company Name',(SELECT Firstname + ' ' + Lastname FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = tmp.ContactID) AS 'Guest'" +
                    (i == 0 ? ",(SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK)WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType = 0)) AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + typeClause + ")) AS 'Accommadation'" :
                    ",(SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND(SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType <> " + (int)GarletorProductTypeType.Charge + ")) OR SdTransactions.ProductID IS NULL) AND SdTransactions.PaymentTypeID IS NULL AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + typeClause + ")) AS 'Charges'") +
                 ",(SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + typeClause + ")) AS 'Balance'," +
                 "(SELECT SUM(SXT.Amount) FROM SxInvoiceTransaction SXT WITH (NOLOCK) WHERE SXT.InvoiceID IN (SELECT SX.InvoiceID FROM SxInvoiceTransaction SX WITH (NOLOCK) WHERE SX.TransactionID IN (SELECT TransactionID FROM SdTransactions S WITH (NOLOCK) WHERE S.ReservationID = R.ReservationID) AND SX.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " GROUP BY SX.InvoiceID) AND IsAllocated = " + DatabaseHandler.SQLBoolean(true) + ") AS 'Allocated'" +
                 ",DepositAmount,DepositPercentage,NoShow" +
                    (i == 0 ? "" : ",(SELECT SUM(Amount) FROM SdTransactions WITH(NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL)" + typeClause + ")) AS 'Payments'") +
                 " FROM SdReservations R WITH (NOLOCK) INNER JOIN " + (i != 2 ? "#Temp" : "SdTransactions") + " tmp WITH (NOLOCK) ON R.ReservationID = tmp.ReservationID" +
                    (i < 2 ? " WHERE R.DateArrival >= @StartDate AND R.DateDepart <= @EndDate AND tmp.PaymentTypeID IS" + (i == 0 ? "" : " NOT") + " NULL AND R.ReservationStatusID <> " + (int)ReservationStatusTypes.Void + " AND R.ReservationStatusID <> " + (int)Globals.eReservationStatus.Out + " AND R.ReservationStatusID <> " + 4 + " AND R.IsConference = " + DatabaseHandler.SQLBoolean(false) :
                    " WHERE R.DateDepart <= GETDATE() AND (R.ReservationStatusID = " + (int)Globals.eReservationStatus.Out + " OR R.ReservationStatusID = " + 4 + ") AND R.IsConference = " + DatabaseHandler.SQLBoolean(false)) +
                    " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    (i == 0 ? " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL) OR ( tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID))) = 0 AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH (NOLOCK)WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType = 0)) AND Cancel_TransactionId IS NULL AND((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID is null AND tmp.AccountID is null)" + typeClause + ")) <> 0" :
                    (i == 1 ? " AND (SELECT isnull(SUM(Amount),0) FROM SdTransactions WITH (NOLOCK) " + "\tWHERE SdTransactions.ReservationID = R.ReservationID AND SdTransactions.Cancel_TransactionId IS NULL AND" + "(SdTransactions.ProductID IN" + "(SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE GarletorProducts.ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE GarletorProductTypes.ProductTypeType <> " + (int)GarletorProductTypeType.Charge + ")) OR SdTransactions.ProductID IS NULL) AND " +
                    "((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID IS NULL AND tmp.AccountID IS NULL) OR ( tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID))) <> 0" : "")) + (i == 2 ? " GROUP BY R.ReservationID,R.DateCreated,R.DateArrival,R.DateDepart,tmp.AccountID,R.ContactID,tmp.ContactID,R.IsConference,R.DepositAmount,DepositPercentage,NoShow HAVING (SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.ReservationID = R.ReservationID AND(SdTransactions.ProductID in (SELECT ProductID FROM GarletorProducts WITH(NOLOCK) WHERE ProductTypeID in (SELECT ProductTypeID FROM GarletorProductTypes WITH(NOLOCK) WHERE ProductTypeType <> " + (int)GarletorProductTypeType.Charge + ")) OR SdTransactions.ProductID IS NULL) AND Cancel_TransactionId IS NULL AND ((SdTransactions.ContactID = tmp.ContactID AND SdTransactions.AccountID is null AND tmp.AccountID is null) OR (tmp.AccountID IS NOT NULL AND SdTransactions.AccountID = tmp.AccountID) OR (SdTransactions.AccountID IS NULL AND SdTransactions.ContactID IS NULL))) <> 0 ORDER BY R.ReservationID" :
                    " GROUP BY R.ReservationID,R.DateCreated,R.DateArrival,R.DateDepart,R.DepositAmount,DepositPercentage,NoShow,R.IsConference,tmp.AccountID,tmp.ContactID ORDER BY R.ReservationID");

                    // The batch removes the temporary table it created after its final SELECT has
                    // produced the rows.
                    if (i != 2)
                    {
                        sQuery += " Begin\tDrop Table #Temp End";
                    }

                    if (i < 3) //Reservation rates are not calculated in this SP
                    {
                        // The whole batch runs as one command with the two date parameters, and
                        // the first result table is read.
                        oData = HelperClass.GetDataSet(sQuery, aParams);
                        oTable = HelperClass.GetDataSetTable(oData);

                        // Data rows start at the current cursor row; this is the first row the
                        // section total will include.
                        rowTotal = mRow;

                        foreach (DataRow oRow in oTable.Rows)
                        {
                            // A row is written only when its balance is non-zero and the balance
                            // plus the allocated amount is also non-zero. For example, a balance
                            // of 200 with -200 allocated gives 0, so the row is skipped.
                            if (GarletorCache.IsZero(SBase.Utils.SQLObjectGetDecimal(oRow[8])) == false && SBase.Utils.SQLObjectGetDecimal(oRow[9]) + SBase.Utils.SQLObjectGetDecimal(oRow[8]) != 0M)
                            {
                                mExcelView.setRowFontSize(mRow, 11);
                                mCol = 1;
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(oRow[0]));

                                int invoice;
                                invoice = SBase.Utils.SQLObjectGetId(oRow[1]);
                                // A missing invoice comes back as zero or less and is shown as an
                                // empty cell rather than 0.
                                mExcelView.setCellValue(mRow, mCol++, (invoice > 0 ? invoice.ToString() : ""));
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(oRow[2]));
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(oRow[3]));
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(oRow[4]));
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(oRow[5]));
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(oRow[6]));
                                // The no-show flag is read from column 12, because columns 10 and
                                // 11 hold the deposit fields used further down.
                                mExcelView.setCellValue(mRow, mCol++, (SBase.Utils.SQLGetObjectBoolean(oRow[12]) ? "Yes" : "No"));
                                mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDecimal(oRow[7]).ToString("0.00"));
                                // Section 0 selects no Payments column, and its reservations were
                                // chosen with a zero payment total, so a literal 0.00 is written
                                // there.
                                mExcelView.setCellValue(mRow, mCol++, (i == 0 ? "0.00" : SBase.Utils.SQLObjectGetDecimal(oRow[13]).ToString("0.00")));
                                // Section 0 shows the deposit due. A fixed deposit amount is used
                                // when it is positive. Otherwise the percentage of the
                                // accommodation amount is used, so 1500.00 at 20 percent gives
                                // 300.00.
                                if (i == 0)
                                {
                                    decimal depositAmount = SBase.Utils.SQLObjectGetDecimal(oRow[10]);
                                    decimal depositPercentage = SBase.Utils.SQLObjectGetDecimal(oRow[11]);
                                    if (depositAmount > 0)
                                    {
                                        mExcelView.setCellValue(mRow, mCol++, depositAmount.ToString("0.00"));
                                    }
                                    else
                                    {
                                        mExcelView.setCellValue(mRow, mCol++, (SBase.Utils.SQLObjectGetDecimal(oRow[7]) * depositPercentage / 100).ToString("0.00"));
                                    }
                                }
                                else if (i == 2)
                                {
                                    // Section 2 shows the balance from query column 8 directly.
                                    mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDecimal(oRow[8]).ToString("0.00"));
                                }
                                else
                                {
                                    // Section 1 gets a formula rather than a value: the last
                                    // column adds the Sales and Payments received cells of the
                                    // same row, which sit in the two columns to its left (9 and 10
                                    // into 11).
                                    mExcelView.setCellSumFormula(mRow, mCol, mRow, mCol - 2, mRow, mCol - 1, 0);
                                }
                                mRow++;
                            }
                        }

                        // After the loop mRow points one past the last data row; one more advance
                        // leaves a blank row, so the total row sits two below the last data row.
                        // With data on rows 6 to 8, the total is on row 10 and sums rows 6 through
                        // 10-2=8.
                        mRow++;
                        // A bottom border and a thin top border frame only the total cell in the
                        // amount column.
                        mExcelView.setBorders(mRow, colCol, mRow, colCol, Color.Black, ClosedXML.BorderSide.Bottom);
                        mExcelView.setBordersThin(mRow, colCol, mRow, colCol, Color.Black, ClosedXML.BorderSide.Top);
                        mExcelView.setCellFontBold(mRow, colCol);
                        mExcelView.setRowFontSize(mRow, 11);
                        mExcelView.setCellSumFormula(mRow, colCol, rowTotal, colCol, mRow - 2, colCol, 0);
                        sumCells.Add(mRow);
                    }

                    // Section 3 replaces the reservation query with a per-company account query.
                    // Its own results, total and grand total are written in this block.
                    if (i == 3)
                    {
                        // Shared transaction filter used three times so the invoice list, the
                        // balance and the HAVING test see the same rows. It keeps uncancelled
                        // transactions of account A dated up to now, either without a reservation
                        // or tied to an active reservation that has already departed.
                        firstClause = "WITH (NOLOCK) WHERE T.Cancel_TransactionID IS NULL and DateEffective <= GETDATE() and T.AccountID = A.AccountID AND (((SELECT IsActive FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = T.ReservationID) = 1 AND (SELECT DateDepart FROM SdReservations (NOLOCK) WHERE SdReservations.ReservationID = T.ReservationID) <= GETDATE()) OR T.ReservationID IS NULL)";
                        // Per account this returns the name, up to 10 of its highest invoice IDs
                        // joined by FOR XML PATH, and the balance. Accounts with a zero balance
                        // are left out and the rest are sorted by name. The substring starting at
                        // position 4 drops the leading " , " (three characters), so " , 12 , 15"
                        // becomes "12 , 15", with the list cut at 1000 characters.
                        sQuery = "SELECT A.Name AS 'Company Name',substring((Select ' , ' + cast(ST1.InvoiceID as varchar(50))  AS[text()] " + "From SxInvoiceTransaction ST1 WITH (NOLOCK) " + "Where ST1.InvoiceID is not null " + "AND ST1.InvoiceID in (" + "Select Top 10 InvoiceID " +
                            "From SxInvoiceTransaction SIT WITH (NOLOCK) " + "Where InvoiceID is not null " +
                            "AND SIT.TransactionID in (select T.TransactionID from SdTransactions T " + firstClause + ") AND SIT.IsCancelled = " + DatabaseHandler.SQLBoolean(false) + " " + "ORDER BY SIT.InvoiceID DESC) " + "GROUP BY ST1.InvoiceID " + "ORDER BY ST1.InvoiceID For XML PATH ('')), 4, 1000) [InvoiceID]," +
                            "(select ISNULL(SUM(T.Amount),0) from SdTransactions T " + firstClause + ") AS 'Balance'" +
                            "FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) group by A.AccountID, A.Name HAVING (select SUM(T.Amount) from SdTransactions T " + firstClause + ")  <> 0 ORDER BY A.Name";
                        oData = HelperClass.GetDataSet(sQuery, aParams);
                        oTable = HelperClass.GetDataSetTable(oData);

                        // This section's data starts at the current row and its total uses the
                        // same two-rows-below layout as the other sections.
                        rowTotal = mRow;
                        string grandTotalFormula;
                        foreach (DataRow oRow in oTable.Rows)
                        {
                            // Results are read by position: 0 company name, 1 invoice list, 2
                            // balance. Rows with a zero balance are skipped here as well.
                            if (GarletorCache.IsZero(SBase.Utils.SQLObjectGetDecimal(oRow[2])) == false)
                            {
                                mExcelView.setRowFontSize(mRow, 11);
                                // The invoice list goes into the Invoice column as text, so a
                                // single ID is not turned into a number and a joined list stays as
                                // written. The company name goes into the Company column.
                                mExcelView.setCellFormatText(mRow, 2);
                                mExcelView.setCellValue(mRow, 2, SBase.Utils.SQLObjectGetString(oRow[1]));
                                mExcelView.setCellValue(mRow, 6, SBase.Utils.SQLObjectGetString(oRow[0]));
                                // The balance uses the amount column of the header written for
                                // this section, so it lines up with the section totals above.
                                mExcelView.setCellValue(mRow, colCol, SBase.Utils.SQLObjectGetDecimal(oRow[2]).ToString("0.00"));
                                mRow++;
                            }
                        }

                        mRow++;
                        mExcelView.setBorders(mRow, colCol, mRow, colCol, Color.Black, ClosedXML.BorderSide.Bottom);
                        mExcelView.setBordersThin(mRow, colCol, mRow, colCol, Color.Black, ClosedXML.BorderSide.Top);
                        mExcelView.setCellFontBold(mRow, colCol);
                        mExcelView.setRowFontSize(mRow, 11);
                        mExcelView.setCellSumFormula(mRow, colCol, rowTotal, colCol, mRow - 2, colCol, 0);
                        sumCells.Add(mRow);
                        // Two advances leave a blank row between the last section total and the
                        // grand total.
                        mRow++;
                        mRow++;
                        // Joins the cell name of every recorded total row in the amount column.
                        // With totals on rows 12, 20, 31 and 40 it becomes =SUM( a , b , c , d ),
                        // where each item is the name of that row's cell in column colCol.
                        grandTotalFormula = "=SUM( ";
                        for (int c = 0; c < sumCells.Count; c++)
                        {
                            if (c > 0)
                            {
                                grandTotalFormula += " , ";
                            }
                            grandTotalFormula += mExcelView.getCellName(sumCells[c], colCol);
                        }
                        grandTotalFormula += " )";
                        mExcelView.setBorders(mRow, colCol, mRow, colCol, Color.Black, ClosedXML.BorderSide.Bottom);
                        mExcelView.setBordersThin(mRow, colCol, mRow, colCol, Color.Black, ClosedXML.BorderSide.Top);
                        mExcelView.setRowFontSize(mRow, colCol);
                        mExcelView.setCellFontBold(mRow, colCol);

                        // The grand total is a live formula, so it follows any later edits to the
                        // section totals in the sheet.
                        mExcelView.setCellFormula(mRow, colCol, grandTotalFormula);
                    }
                }

            }
            catch (Exception ex)
            {
                // The original exception stays as the inner exception, so the cause of a SQL or
                // formatting failure is not lost.
                throw new Exception("Could not run report", ex);
            }
        }
        #endregion
    }
    #endregion
}
