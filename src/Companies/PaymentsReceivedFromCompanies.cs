/*
 * Builds a spreadsheet report of payments received from companies within a bank-date range, with
 * one block per payment type. GetCompaniesPaymentsReceivedReport builds a shared join and filter
 * that keep only transactions tied to an account whose type is neither Agent nor Contact. It then
 * calls getBankDateDetailsAmount once per cached payment type. Each call queries that type's
 * transactions, writes a title, headings, detail rows and a Total row at the shared row cursor,
 * and returns its sum, which the caller adds into a Grand Total. The sheet and the mRow cursor are
 * fields shared by both methods, so the report method must create the sheet before any block is
 * written.
 */
using SBase;
using TorteBex.ReportConverter;
using GarletorUtils;
using GarletorUtils.Structs;
using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace TorteBex.Companies
{
    public class PaymentsReceivedFromCompanies
    {
        /// <summary>
        /// Cursors into the sheet; getBankDateDetailsAmount leaves mRow past each block it writes,
        /// so the next block and the Grand Total row start below it.
        /// </summary>
        int mCol = 1, mRow = 1;
        /// <summary>
        /// Created fresh by GetCompaniesPaymentsReceivedReport and written to by
        /// getBankDateDetailsAmount, which needs it to exist before it runs.
        /// </summary>
        private ClosedXML mExcelView;

        public Report GetCompaniesPaymentsReceivedReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            mExcelView = new ClosedXML("Company Payments Received");
            List<string> ReportInfo = new List<string> { "This reports lists all payments received (including deposits) within a selected date range."
                                                       , "The bank date is used to determine if the payment falls within the period selected."
                                                       , "The report lists all transactions per payment type for companies only." };

            // The cursors start again on the fresh sheet, so a second call on the same instance
            // gives the same report.
            mCol = 1;
            mRow = 1;

            decimal grandtotalamount = 0.000M;
            string PaymentAndAccountTypeJoinString = "";
            string PaymentAndAccountTypeWhereString = "";

            // Joins each transaction to its account and that account's type so the type can be
            // filtered on; both joins are outer, so the IS NOT NULL and type tests in the filter
            // decide which rows stay.
            PaymentAndAccountTypeJoinString = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE)
                                + " (NOLOCK) ON " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE)
                                + ".AccountID = SdTransactions.AccountID "
                                + " LEFT OUTER JOIN GarletorAccountTypes (NOLOCK) ON " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE)
                                + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            // Keeps only transactions whose account is not an Agent or Contact type. The ORDER BY
            // is part of this string, so the string must be appended last, after the per-type
            // filter; rows come out sorted by account name.
            PaymentAndAccountTypeWhereString = " AND SdTransactions.AccountID IS NOT NULL "
                + " AND " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + ".AccountTypeID <> " + (int)SdAccounts.AccountTypes.Agent
                                       + " AND " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + ".AccountTypeID <>  " + (int)SdAccounts.AccountTypes.Contact
                                      + " ORDER BY " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + ".Name ";

            // With no cached payment types nothing is queried, the sheet stays empty and the
            // report is converted as it is.
            if (GarletorCache.PaymentTypes != null)
            {
                foreach (GarletorPaymentType PaymentType in GarletorCache.PaymentTypes)
                {
                    // Placed in front of the shared string so this filter lands before its ORDER
                    // BY.
                    string PaymentTypeWhereString = " AND SdTransactions.PaymentTypeID = " + PaymentType.PaymentTypeID;
                    // Each call writes its block at the current mRow and returns that block's sum,
                    // 0 when the type has no rows; for example blocks summing to 150.00 and -20.00
                    // give a grand total of 130.00.
                    grandtotalamount = grandtotalamount + getBankDateDetailsAmount(pStartDate, pEndDate, PaymentAndAccountTypeJoinString, PaymentTypeWhereString + PaymentAndAccountTypeWhereString, PaymentType.Name);
                }
                // The total row follows any block written, even where positive and negative
                // amounts cancel out; with no blocks, mRow is still 1 and no total is printed.
                if (mRow > 1)
                {
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Grand Total");
                    // Column 7 is the Amount column of the blocks above, so the grand total lines
                    // up under the block totals; the second increment leaves a blank row.
                    mExcelView.setCellValue(mRow++, 7, grandtotalamount);
                    mRow++;
                }
            }
            // Hands the sheet, title, info lines and date range to the converter that produces the
            // returned Report.
            return Converter.ConvertFromExcel(mExcelView
                                             , "Company Payments Received"
                                             , ReportInfo
                                             , pStartDate
                                             , pEndDate
                                             );
        }

        /// <summary>
        /// Queries one payment type's transactions and writes them as a block: a title row with
        /// pPaymentName, a heading row, one row per transaction and a Total row. pJoinStr and
        /// pWhereStr are spliced into the SQL text as given, and pWhereStr goes last, so it may end
        /// with an ORDER BY. Writing starts at the shared mRow and leaves mRow one blank row past
        /// the Total; with no rows nothing is written and 0 is returned.
        /// </summary>
        public decimal getBankDateDetailsAmount(DateTime pStartDate, DateTime pEndDate, string pJoinStr, string pWhereStr, string pPaymentName)
        {
            decimal l_cell_amount = 0.000M;
            decimal l_total_amount = 0.000M;
            // Set once any row is read; decides whether a Total row is written.
            bool l_total_align_next = false;
            // True until the first row is written, so headings appear only for payment types that
            // have transactions.
            bool l_header = true;

            // Moves the end to the last second of that day, so a bank date at any time on the
            // final selected day still falls inside the range; the start keeps whatever time it
            // was given.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            try
            {
                // The eight columns are read by position below: 0 reservation, 1 effective date, 2
                // created date, 3 bank date, 4 account name, 5 comments, 6 amount, 7 user name.
                // Cancelled transactions, other venues and transactions without a payment type are
                // left out.
                string l_sql_query_string = "SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, "
                           + "SdTransactions.DateCreated, SdTransactions.BankDate, "
                           + " (SELECT " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + ".Name "
                           + " FROM   " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + "  WITH (NOLOCK) "
                           + " WHERE " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + ".AccountID = SdTransactions.AccountID) AS AccountName, "
                           + " SdTransactions.Comments, SdTransactions.Amount, "
                           + " (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName "
                           + " FROM SdTransactions WITH (NOLOCK) "
                           + " LEFT OUTER JOIN GarletorPaymentTypes WITH (NOLOCK) ON GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID "
                           + pJoinStr

                           + " WHERE SdTransactions.BankDate >= @StartDate"
                           + " AND SdTransactions.BankDate <= @EndDate "
                           + " AND SdTransactions.Cancel_TransactionID IS NULL"
                           + " AND SdTransactions.VenueID=" + GarletorCache.ActiveVenue.VenueID
                           + " AND SdTransactions.PaymentTypeID IS NOT NULL "
                           + pWhereStr;

                // Only the two dates go in as parameters; the venue and the passed strings are
                // concatenated into the query text.
                List<DBParam> params_list = new List<DBParam>();
                DBParam paramSet = new DBParam();
                paramSet.Name = "@StartDate";
                paramSet.DBType = System.Data.DbType.DateTime;
                paramSet.Value = pStartDate;
                params_list.Add(paramSet);

                paramSet = new DBParam();
                paramSet.Name = "@EndDate";
                paramSet.DBType = System.Data.DbType.DateTime;
                paramSet.Value = pEndDate;
                params_list.Add(paramSet);

                DataTable dataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet(l_sql_query_string, params_list));


                // EXCEL Cell Formatting
                foreach (DataRow dr in dataTable.Rows)
                {
                    l_cell_amount = 0.000M;
                    // Each detail row starts again at column 1.
                    mCol = 1;
                    l_total_align_next = true;

                    if (l_header)
                    {
                        // Title row carrying the payment type name; the heading row follows
                        // directly below it.
                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow++, mCol, pPaymentName);

                        mExcelView.setRowFontBold(mRow);
                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Folio");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 12);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Effective");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Captured");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColWidth(mCol, 18);
                        mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Bank Date");

                        mExcelView.setColFontSize(mCol, 8);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Company");

                        mExcelView.setColFontSize(mCol, 12);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 16);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow, mCol++, "Comment");

                        mExcelView.setColFontSize(mCol, 17);
                        mExcelView.setColWidth(mCol, 17);
                        mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                        // Amount sits in column 7, the column the Total and Grand Total rows write
                        // to.
                        mExcelView.setCellValue(mRow, mCol++, "Amount");

                        mExcelView.setColFontSize(mCol, 15);
                        mExcelView.setColFormat(mCol, "@");
                        mExcelView.setColWidth(mCol, 20);
                        mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                        mExcelView.setCellValue(mRow++, mCol++, "User");

                        // Back to column 1 so the first detail row starts under Folio.
                        mCol = 1;
                        l_header = false;
                    }
                    // A reservation id of 0 or below leaves the Folio cell blank but still moves
                    // on a column, so the remaining cells stay under their headings.
                    if (Utils.SQLObjectGetId(dr[0]) > 0)
                        { mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetId(dr[0])); }
                    else
                        { mCol++; }
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(dr[1]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(dr[2]));
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetDateTime(dr[3]).ToString());
                    // A transaction whose account name comes back empty is shown as Guest.
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[4]) == "" ? "Guest" : Utils.SQLObjectGetString(dr[4]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, Utils.SQLObjectGetString(dr[5]).Trim());
                    // The amount goes both into the sheet and into the block's running total.
                    l_cell_amount = Utils.SQLObjectGetDecimal(dr[6]);
                    l_total_amount = l_total_amount + l_cell_amount;
                    mExcelView.setCellValue(mRow, mCol++, l_cell_amount);
                    mExcelView.setCellValue(mRow++, mCol++, Utils.SQLObjectGetString(dr[7]).Trim());
                }

                // Total
                if (l_total_align_next)
                {
                    // Writes the block total in column 7 under the amounts, then skips one row so
                    // the next block is separated by a blank line.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total");
                    mExcelView.setCellValue(mRow++, 7, l_total_amount);
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and the original as inner exception; rows already
                // written to the sheet stay there.
                throw new Exception(ex.Message, ex);
            }
            // This block's sum, added by the caller into the grand total.
            return l_total_amount;
        }
    }
}
