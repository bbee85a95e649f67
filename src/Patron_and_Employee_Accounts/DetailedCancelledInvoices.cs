/*
 * Builds a spreadsheet of cancelled invoices on patron and employee accounts and turns it into a
 * Report. DetailedCancelledInvoicesReport stores the date range and flags in fields and creates
 * the ClosedXML sheet. getDetailedAccountInvoices then builds the account join and the
 * account-type filter and hands them to getInvTransactions, which queries invoice transactions and
 * writes them. The sheet and its mRow/mCol cursor are fields shared by all three methods, so the
 * report method must run first to create the sheet. Rows are grouped per invoice, and each group
 * ends in a bold total line.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections.Generic;

using GarletorUtils;
using SBase;
using DatabaseHandlers;
using DBParam = GarletorUtils.Structs.DBParam;

namespace TorteBex.Patron_and_Employee_Accounts
{
	public class DetailedCancelledInvoices 
	{
		/// <summary>
		/// Output sheet and write cursor; within one report run mRow only moves down, so each block
		/// lands below the previous one.
		/// </summary>
		private ClosedXML mExcelView;
		private int mCol;
		private int mRow;
		DateTime mStartDate;
		DateTime mEndDate;
		/// <summary>
		/// Besides choosing the date column, mCancelled also decides whether each invoice header
		/// gets a cancellation line.
		/// </summary>
		private bool mEffective;
		private bool mCreated;
		private bool mCancelled;

        #region Constructor
		/// <summary>
		/// Only the first true flag of pEffective, pCreated, pCancelled picks the date column
		/// filtered on; with none set the query has no date condition.
		/// </summary>
		public Report DetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate,bool pEffective,bool pCreated,bool pCancelled)
		{
			mCancelled				=	pCancelled;
			mEffective				=	pEffective;
			mCreated				=	pCreated;

			mStartDate				=	pStartDate;
			mEndDate				=	pEndDate;

			String			vReportName;
			List<String>	vPrintRepPara	= new List<String>();

			vReportName = "Cancelled Account Invoices";
			vPrintRepPara.Add("This report generates a detailed list of all cancelled invoices created where either the effective date, the cancelled date or the created date falls in between the user specified time period, for all patron and employee accounts only.");

			// A fresh sheet and cursor are made on every call, so a second call on the same
			// instance starts a new sheet rather than appending.
			mExcelView				=	new ClosedXML("Cancelled Account Invoices");
			mCol					=	1;
			mRow					=	1;

			// True selects invoices flagged cancelled. With false the query would select
			// non-cancelled invoices and also drop cancelled invoice-transaction links.
			getDetailedAccountInvoices (true);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, vReportName, vPrintRepPara, pStartDate, pEndDate);
		}
        #endregion

        public DetailedCancelledInvoices()
		{
		}

		/// <summary>
		/// Restricts the query to invoices that have an account whose type is Patron or Employee.
		/// The filter refers to the shared accounts table, which only the join brings in, so the
		/// two strings must be used together.
		/// </summary>
		private void getDetailedAccountInvoices(Boolean pIsCancelled)
		{
			String	vWhereString	=	"";
			String	vJoinString		=	"";

			vJoinString = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName ("SdAccounts") + 
				" (NOLOCK) ON " + GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountID = SdInvoices.AccountID " +
				" LEFT OUTER JOIN GarletorAccountTypes (NOLOCK) ON " + GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

			vWhereString = " AND SdInvoices.AccountID IS NOT NULL ".PadRight(30) +
				" AND ( " + GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountTypeID = " + ((Int32)AccountType.Patron).ToString() + " OR " + 
				GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountTypeID    = " + ((Int32)AccountType.Employee).ToString() + " ) ";

			getInvTransactions(mStartDate,mEndDate, vWhereString, vJoinString, pIsCancelled);
		}

		/// <summary>
		/// Runs one parameterised query and writes a block per invoice. Rows arrive ordered by
		/// InvoiceID, so a change of ID marks the end of one invoice and the start of the next. The
		/// running vTransTotal is written and reset at each change, and once more after the loop
		/// for the last invoice.
		/// </summary>
		private void getInvTransactions(DateTime pStartDate, DateTime pEndDate, String pWhereStr, String pJoinStr, Boolean pIsCancelled)
		{
			DataTable		vLocalDataTable		=	null;

			Decimal			vTransTotal			=	0;	// Stores the individual invoice totals
			Decimal			vTempTrans			=	0;

			Int32			vTempInvoice		=	0;
			// 0 means no invoice has been seen yet, so no total is written before the first
			// header.
			Int32			vLastInvoice		=	0;

			String			vWhereDate			=	"";

			if (mEffective)
			{
				vWhereDate = " AND SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
			}
			else if (mCreated)
			{
				vWhereDate = " AND SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
			}
			else if (mCancelled)
			{
				vWhereDate = " AND SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";
			}

			
			try
			{
                // Columns are read by position below: 0 invoice ID, 1 invoice comments, 2 created
                // date, 3 creator name, 4 cancel date, 5 canceller name, 6 cancel reason, 7
                // transaction comments, 8 amount. The two UserName aliases do not clash because
                // names are never used.
                String vSelect = "SELECT SdInvoices.InvoiceID, " +
                    "SdInvoices.Comments, " +
                    "SdInvoices.DateCreated, " +
                    "(SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, " +
                    "SdInvoices.CancelDate, " +
                    "(SELECT (SdUsers.Firstname + ' ' + SdUsers.LastName) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS UserName,  " +
                    "SdInvoices.CancelReason, " +
                    "SdTransactions.Comments," +
                    "SxInvoiceTransaction.Amount  FROM SdTransactions " +
                    "INNER JOIN SxInvoiceTransaction (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID "+
                    "INNER JOIN SdInvoices (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID " +
                    pJoinStr + "WHERE SdInvoices.IsCancelled =  " + DatabaseHandler.SQLBoolean(pIsCancelled) + vWhereDate+
                    pWhereStr + (!pIsCancelled ? " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandler.SQLBoolean(false) : "") +
                    " ORDER BY SdInvoices.InvoiceID,SdTransactions.ProductID,SdTransactions.LevyID, SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID";

            List<DBParam> vParams = new List<DBParam>();

             DBParam vTmpDBParam = new DBParam();
            vTmpDBParam.Name = "@StartDate";
            vTmpDBParam.DBType = DbType.DateTime;
            vTmpDBParam.Value = pStartDate.Date;
            vParams.Add(vTmpDBParam);

            vTmpDBParam = new DBParam();
            vTmpDBParam.Name = "@EndDate";
            vTmpDBParam.DBType = DbType.DateTime;
            // The start drops its time to midnight, and the end moves to the last second of its
            // day: an end at 14:00 becomes 23:59:59 of that day, so the whole final day is
            // included.
            vTmpDBParam.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
            vParams.Add(vTmpDBParam);

            vLocalDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet(vSelect, vParams));

                foreach(DataRow vRow in vLocalDataTable.Rows)
				{
					vTempInvoice	=	Utils.SQLObjectGetId(vRow[0]);

					if (vTempInvoice != vLastInvoice)
					{
						// Closes the previous invoice with its total before the next header is
						// written.
						if (vLastInvoice != 0)
						{
							mCol = 1;
							mExcelView.setRowFontBold (mRow);
							mExcelView.setCellValue (mRow, mCol, "Total");
							
							mCol++;
							mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Right);
							// Column 2 holds the transaction amounts, so it gets currency format
							// and right alignment.
							mExcelView.setColFormat (mCol, mExcelView.getCurrencyFormat());
							mExcelView.setCellValue (mRow, mCol, vTransTotal);
							mCol ++;
							
							vTransTotal = 0;

							// Two increments leave a blank row between invoices.
							mRow++;
							mRow++;
						}

						mCol			=	1;
						mExcelView.setRowFontBold (mRow);
						mExcelView.setRowFontSize (mRow, 9);
						mExcelView.setCellValue	(mRow, mCol, "Invoice No. " + vTempInvoice);
						mRow++;
						// Second header line: invoice comments, creation date as day/month/year,
						// and the creator's name.
						mExcelView.setCellValue	(mRow, mCol, Utils.SQLObjectGetString (vRow[1]).Trim() 
							+ " - Generated on : " +  Utils.SQLObjectGetDateTime (vRow[2]).ToString("dd/MM/yyyy") 
							+ " - By: " + Utils.SQLObjectGetString (vRow[3]).Trim() );
						mCol = 1;
						mRow++;

						// This tests the date-filter flag, not pIsCancelled, so the cancellation
						// line appears only when filtering on cancel date.
						if (mCancelled)
						{
							mCol = 1;
							mExcelView.setCellValue	(mRow, mCol, "Cancelled on : " +  Utils.SQLObjectGetDateTime (vRow[4]).ToString("dd/MM/yyyy") 
								+ " - By: " + Utils.SQLObjectGetString (vRow[5]).Trim() 
								+ " - Reason: " + Utils.SQLObjectGetString (vRow[6]).Trim());
							mRow++;
						}
					}



					// One line per transaction: comments in column 1 and the amount in column 2,
					// with the amount added to the invoice total.
					mCol = 1;

					mExcelView.setCellValue	(mRow,mCol,Utils.SQLObjectGetString (vRow[7]).Trim());
					mCol++;

					vTempTrans = Utils.SQLObjectGetDecimal	(vRow[8]);
					mExcelView.setCellValue	(mRow,mCol,vTempTrans);
					mCol++;

					vTransTotal = vTransTotal + Utils.SQLObjectGetDecimal	(vRow[8]);

					mRow++;

					vLastInvoice = vTempInvoice;
				}

				// The loop writes a total only when the invoice changes, so the last invoice's
				// total is written here. On an empty result vLastInvoice is still 0 and nothing is
				// added.
				if (vLastInvoice != 0)
				{
					mCol = 1;
					mExcelView.setRowFontBold (mRow);
					mExcelView.setCellValue (mRow, mCol, "Total");
					
					mCol++;
					mExcelView.setCellValue (mRow, mCol, vTransTotal);
					mCol ++;
							
					vTransTotal = 0;

					mRow++;
					mRow++;
				}
			}
			catch(System.Exception vException)
			{
				// Rethrows with the same message and keeps the caught exception as the inner
				// exception.
				throw new System.Exception (vException.Message, vException);
			}
		}
	}
}
