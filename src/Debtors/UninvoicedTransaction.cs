/*
 * Builds a spreadsheet-backed report of reservations in the Out status that still carry
 * transactions not on an invoice, then converts it to a Report. UninvoicedTransactionReport
 * creates a fresh workbook and resets the shared row and column cursor, then calls a query method.
 * That method writes a header, one row per qualifying reservation and a totals row. mRow and mCol
 * form the cursor that every writer advances: each writer expects it at column 1 of an empty row
 * and leaves it there for the next. The finished workbook goes to the converter with the title and
 * subtitles.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Data;

namespace TorteBex.Debtors
{
    /// <summary>
    /// Holds per-report state in instance fields, so one instance builds one report at a time, and
    /// each call to UninvoicedTransactionReport starts over with a new workbook.
    /// </summary>
    public class UninvoicedTransaction
    {
         /// <summary>
         /// Workbook being filled; replaced on every report run.
         /// </summary>
         ClosedXML mExcelView;
         /// <summary>
         /// One-based write cursor: mRow is the row to write next and mCol the next column within
         /// it, reset to 1 after each completed row.
         /// </summary>
         int mCol, mRow;

        /**
         * @brief Method reads and compiles the Uninvoiced Transaction Report data for the selected report parameters
         * @return Report of active-out uninvoiced transactions
         */
        public Report UninvoicedTransactionReport()
        {
            string reportTitle;
            List<string> reportSubtitles = new List<string>();

            //Set parameters to display on the report.
            reportTitle = "Active-Out Uninvoiced Transactions";
            // DateTime.Today has a midnight time part, so the HH: mm:ss section of this text
            // always prints zeros.
            reportSubtitles.Add("This report generates a list of all uninvoiced transactions on reservations that are Active - Out, starting and including on the " + DateTime.Today.ToString("dd / MM / yyyy   HH: mm:ss"));
            reportSubtitles.Add("The transactions are listed in ascending numerical order according to their folio number. ");
            reportSubtitles.Add("All active-out uninvoiced charges, expenses and payments transactions are displayed on the report.");
            mExcelView = new ClosedXML("Active-OutUninvoicedTransactions");
            // The cursor must be at 1,1 before the header is printed, since the header writes
            // captions and sizes columns starting at the current cursor.
            mCol = 1; mRow = 1;
            ActiveOutUninvoicedTransactions();
           
            //Return report view to caller
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, reportTitle, reportSubtitles, DateTime.Now, DateTime.Now);
        }

        /**
         * @brief Method reads all active out uninvoice transactions from date created the start of the report
         */
        void ActiveOutUninvoicedTransactions()
        {
            // Fixes the report to the Out reservation status and passes false, so only
            // transactions linked to an invoice record whose IsCancelled is false count as
            // invoiced; a transaction whose only invoice link is cancelled still shows here.
            getActiveOutUninvoicedTransactions((int)DatabaseHandlers.Globals.eReservationStatus.Out, false);       
        }

        
        /**
         * @brief Method reads all reservation uninvoice transactions for the selected reservation status
         * @param pReservationStatus
         * @param pIsCancelledInv
         */
        void getActiveOutUninvoicedTransactions(int pReservationStatus, bool pIsCancelledInv)
        {
            int lStartRow;
            string lQueryFilter = "";
            // Per-row amounts are overwritten for each row, while the totals accumulate only over
            // rows that are actually written.
            decimal lChargeAmount=0;
            decimal lPaymentAmount=0;
            decimal lExpenseAmount = 0;
            decimal lTotalChargeAmount = 0;
            decimal lTotalPaymentAmount = 0;
            decimal lTotalExpenseAmount = 0;
   
            // Shared WHERE clause for the three amount subqueries: the first condition ties each
            // subquery to the outer reservation row, then it drops transactions listed in
            // SxInvoiceTransaction with the given cancelled flag, keeps the active venue and drops
            // any transaction that has a Cancel_TransactionID.
            lQueryFilter = " WHERE SdTransactions.ReservationID = SdReservations.ReservationID "+
                           " AND SdTransactions.TransactionID NOT IN " +
                           "     (SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) "+
                           "        WHERE IsCancelled = "+DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelledInv)+" ) AND SdTransactions.VenueID = "+
                            GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString() +
                           " AND SdTransactions.Cancel_TransactionID IS NULL";
            

            // Rows are read by index, so column order matters: 0 reservation ID, 1 and 2 product
            // name and description, 3 and 4 arrival and departure, 5 contact full name, 6 agent
            // account name, 7 charge sum (product or levy transactions), 8 payment sum, 9 expense
            // sum. The outer query returns every active Out reservation in the venue, whether or
            // not it has transactions.
            string lActiveOutUninvoiceSql = "SELECT ReservationID, (SELECT Name        FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdReservations.ProductID) AS ProductName "+
                                            ",  (SELECT Description FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdReservations.ProductID) AS ProductDesc "+
                                            ",  DateArrival,  DateDepart,  (SELECT ("+ GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") 
                                            + ".Firstname   + ' ' + "+ GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM "
                                            + GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE "
                                            + GarletorUtils.GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = SdReservations.ContactID) AS Guest, (SELECT  "
                                            + GarletorUtils.GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM "
                                            + GarletorUtils.GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE "
                                            + GarletorUtils.GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID) AS AccountName, "+
                                            "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "+ lQueryFilter+
                                            " AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL)), "+
                                            "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) " + lQueryFilter +
                                            " AND SdTransactions.PaymentTypeID IS NOT NULL), "+
                                            "(SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) " + lQueryFilter +
                                            " AND SdTransactions.ExpenseTypeID IS NOT NULL ) FROM SdReservations WITH (NOLOCK) "+
                                            " WHERE SdReservations.ReservationStatusID ="+pReservationStatus+
                                            " AND SdReservations.IsActive="+DatabaseHandlers.DatabaseHandler.SQLBoolean(true)+
                                            " AND SdReservations.VenueID="+   GarletorUtils.GarletorCache.ActiveVenue.VenueID.ToString()
                                             
                                             ;

            try
            {
                // The header consumes the current row and advances mRow, so data rows start one
                // row below it; the start row is taken there, so no rows written leaves it equal
                // to mRow.
                printActiveOutUninvoicedHeader();
                lStartRow = mRow;
                DataSet lDsActiveOutUninvoiced = HelperClass.GetDataSet(lActiveOutUninvoiceSql, "");
                foreach (DataRow Row in HelperClass.GetDataSetTable(lDsActiveOutUninvoiced).Rows)
                {
                       lChargeAmount = SBase.Utils.SQLObjectGetDecimal(Row[7]);
                       lPaymentAmount = SBase.Utils.SQLObjectGetDecimal(Row[8]);
                       lExpenseAmount = SBase.Utils.SQLObjectGetDecimal(Row[9]);

                       // A reservation is written only when at least one sum is positive; for
                       // example charges 0, payments -50, expenses 0 is skipped and adds nothing
                       // to the totals.
                       if (lChargeAmount > 0 || lPaymentAmount > 0 || lExpenseAmount > 0)
                       {
                           lTotalChargeAmount =lTotalChargeAmount+ lChargeAmount;
                           lTotalPaymentAmount = lTotalPaymentAmount + lPaymentAmount;
                           lTotalExpenseAmount = lTotalExpenseAmount + lExpenseAmount;

                           // An ID of -1 from SQLObjectGetId is shown as 0.
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(Row[0])==-1 ? 0 : SBase.Utils.SQLObjectGetId(Row[0]));
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[1]).Trim());
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[2]).Trim());
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(Row[3]).ToString());
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetDateTime(Row[4]).ToString());
                           // The empty test runs before Trim, so a missing contact name shows as
                           // Unknown but a name made only of spaces is written empty.
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[5]) == "" ? "Unknown" : SBase.Utils.SQLObjectGetString(Row[5]).Trim());
                           // A missing agent account name is shown as Guest.
                           mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(Row[6]) == "" ? "Guest" : SBase.Utils.SQLObjectGetString(Row[6]).Trim());
                           // Amounts go in columns 8 to 10, which the header formatted as currency
                           // and the totals row reuses.
                           mExcelView.setCellValue(mRow, mCol++, lChargeAmount);
                           mExcelView.setCellValue(mRow, mCol++, lPaymentAmount);
                           mExcelView.setCellValue(mRow, mCol++, lExpenseAmount);

                           // Moves to the next row and returns the column cursor to 1, the
                           // position the totals row and the empty-result message expect.
                           mRow++;
                           mCol = 1;
                       }
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the original as inner exception; because the catch never completes
                // normally, lStartRow is known to be assigned when the code below reads it, and no
                // totals row is written after a failure.
                throw new Exception (ex.Message, ex);
            }
            // Equal rows mean nothing was written, so the message goes in column 1 of the first
            // data row, mCol having been reset to 1 by the header.
            if (lStartRow == mRow)
            {
                mExcelView.setCellValue(mRow, mCol, "No Values Found");
            }
            else
            {
                // The totals row takes the row after the last data row; for two written
                // reservations with charges 100 and 50, the Charges total reads 150.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, 1, "Totals");
                // Column 8 is where Charges sits in the header, so the three totals line up under
                // Charges, Payments and Expenses.
                mCol= 8;
                mExcelView.setCellValue(mRow, mCol++, lTotalChargeAmount);
                mExcelView.setCellValue(mRow, mCol++, lTotalPaymentAmount);
                mExcelView.setCellValue(mRow, mCol++, lTotalExpenseAmount);
            }
        }

        /**
         * @brief Method prints the header of Active Out uninvoiced transaction.
         */
        void printActiveOutUninvoicedHeader()
        {
            mExcelView.setPageOrientation(true);
            // Applies font size 8 to columns 1 through 11.
            for (int lCol = 1; lCol <= 11; lCol++)
            {
                mExcelView.setColFontSize(lCol, 8);
            }

            // Assumes the cursor is at column 1 of the header row; each width, alignment and
            // format call below targets the column about to receive its caption before mCol++
            // moves on.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColWidth(mCol, 8);
            // Format "@" is the spreadsheet text format, used for the folio and name columns.
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "@"); mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "@"); mExcelView.setCellValue(mRow, mCol++, "Room");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "@"); mExcelView.setCellValue(mRow, mCol++, "Description");
            mExcelView.setColWidth(mCol, 12);
            // Date columns get a day/month/year format, while the data rows write these values as
            // DateTime.ToString text.
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, "Arrival");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setCellValue(mRow, mCol++, "Departure");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "@"); mExcelView.setCellValue(mRow, mCol++, "Contact");
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left); mExcelView.setColFormat(mCol, "@"); mExcelView.setCellValue(mRow, mCol++, "Account");
            mExcelView.setColWidth(mCol, 12);
            // Amount columns are right aligned and use the workbook's currency format.
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setCellValue(mRow, mCol++, "Charges");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setCellValue(mRow, mCol++, "Payments");
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right); mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat()); mExcelView.setCellValue(mRow, mCol++, "Expenses");
            // Leaves the cursor at column 1 of the first data row, which
            // getActiveOutUninvoicedTransactions records as its start row.
            mRow++;
            mCol = 1;
        }
    }
}
