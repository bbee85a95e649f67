/*
 * Builds a spreadsheet of payments received on patron and employee accounts, selected by bank
 * date, and turns it into a Report. PaymentsReceivedReport creates the sheet and cursor.
 * getAccountPayments then runs getBankDateDetailsAmount once per cached payment type; each call
 * writes its own section with a header and a total and returns that section's sum.
 * getAccountPayments adds these sums into a grand total written at the end. The sheet and the
 * mRow/mCol cursor are shared fields, so sections stack in the order of
 * GarletorCache.PaymentTypes, and getBankDateDetailsAmount relies on the sheet having been created
 * first.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections.Generic;


using SBase;
using GarletorUtils;
using DatabaseHandlers;
using DBParam = GarletorUtils.Structs.DBParam;

namespace TorteBex.Patron_and_Employee_Accounts
{
	public class PaymentsReceived
	{
		/// <summary>
		/// Shared sheet and write cursor; each payment-type section starts at the current mRow.
		/// </summary>
		private ClosedXML mExcelView;
		private int mCol;
		private int mRow;

		DateTime	mStartDate;
		DateTime	mEndDate;
        #region Constructor
		public Report PaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
		{
			mStartDate				=	pStartDate;
			mEndDate				=	pEndDate;

			String			vReportName;
			List<String>	vPrintRepPara	= new List<String>();

			vReportName = "Payments Received for Accounts";
			vPrintRepPara.Add("This report generates a list of all payments received on either patron or employee acounts during the user specified time period.");
			vPrintRepPara.Add("This report generates according to Bank Date");

			// A new sheet and cursor are made per call, so a repeated call does not append to an
			// earlier report.
			mExcelView				=	new ClosedXML("Payments Received for Accounts");
			mCol					=	1;
			mRow					=	1;

			getAccountPayments ();

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, vReportName, vPrintRepPara, pStartDate, pEndDate);
		}
        #endregion Constructor

        private void getAccountPayments()
		{
			Decimal	vGrandTotal	= 0;

			String	vWhereString	=	"";
			String	vJoinString		=	"";
			String	vPaymentStr		=	"";

			vJoinString = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName ("SdAccounts") + 
				" (NOLOCK) ON " + GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountID = SdTransactions.AccountID " +
				" LEFT OUTER JOIN GarletorAccountTypes (NOLOCK) ON " + GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

			// The filter ends with ORDER BY account name, so it must be the last text of the
			// query. The payment-type condition is therefore placed before it rather than after.
			vWhereString = " AND SdTransactions.AccountID IS NOT NULL ".PadRight(30) +
				" AND ( " + GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountTypeID = " + ((Int32)AccountType.Patron).ToString() + " OR " + 
				GarletorCache.GetSharedTableName ("SdAccounts") + ".AccountTypeID    = " + ((Int32)AccountType.Employee).ToString() + " ) " +
				"ORDER BY " + GarletorCache.GetSharedTableName ("SdAccounts") + ".Name ";

			// With no cached payment types nothing is queried or written, and the report is empty.
			if (GarletorCache.PaymentTypes != null)
			{
				foreach (GarletorPaymentType vPaymentType in GarletorCache.PaymentTypes)
				{
					vPaymentStr =	" AND SdTransactions.PaymentTypeID = " + vPaymentType.PaymentTypeID.ToString();

					vGrandTotal = vGrandTotal + getBankDateDetailsAmount(mStartDate, mEndDate, vJoinString, vPaymentStr + vWhereString , vPaymentType.Name) ;
				}

				// A zero grand total, whether from no rows or from amounts that cancel out, writes
				// no line. Column 7 matches the Amount column of each section.
				if (vGrandTotal !=Decimal.Zero)
				{
					mExcelView.setRowFontBold (mRow);		
					mExcelView.setCellValue (mRow, 1, "Grand Total");
					// The increment inside the call plus the one after it leave one blank row
					// below the grand total.
					mExcelView.setCellValue (mRow++, 7, vGrandTotal);
					mRow++;
				}
			}
		}
 
		/// <summary>
		/// Queries non-cancelled transactions of the active venue that have a payment type and a
		/// bank date in the range, writes them as one section, and returns their sum. It writes
		/// into mExcelView at mRow, so it needs the sheet created by PaymentsReceivedReport. With
		/// no rows it writes nothing and returns 0.
		/// </summary>
		public Decimal getBankDateDetailsAmount(DateTime pStartDate, DateTime pEndDate, String pJoinStr, String pWhereStr, String pPaymentName)
		{
			DataTable		vLocalDataTable		=	null;

			Boolean			vTotal				=	false;
			Boolean			vFirst				=	true;
			
			Decimal			vCurAmount			=	0;

			Decimal			vTransamount		=	0;

			// The end moves to 23:59:59 of its day so the full last day counts. The start keeps
			// any time part it was given.
			pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
			
			try
			{
				// Columns are read by position below: 0 reservation, 1 effective date, 2 created
				// date, 3 bank date, 4 account name, 5 comments, 6 amount, 7 user as last name
				// then first name.
				String		vSelect		=	"SELECT  SdTransactions.ReservationID, SdTransactions.DateEffective, "+
					"SdTransactions.DateCreated, SdTransactions.BankDate, "+
					"(SELECT "+GarletorCache.GetSharedTableName ("SdAccounts")+".Name FROM "+GarletorCache.GetSharedTableName ("SdAccounts")+" WITH (NOLOCK) "+
					"WHERE "+GarletorCache.GetSharedTableName ("SdAccounts")+".AccountID = SdTransactions.AccountID) AS AccountName, "+
					"SdTransactions.Comments, SdTransactions.Amount, (SELECT (SdUsers.Lastname + ' ' + SdUsers.Firstname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID  ) AS UserName "+
					"FROM SdTransactions WITH (NOLOCK) "+
					"LEFT OUTER JOIN GarletorPaymentTypes WITH (NOLOCK) ON GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID "+
					pJoinStr+
					" WHERE SdTransactions.BankDate >= @StartDate "+
					" AND SdTransactions.BankDate <= @EndDate "+
					" AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID="+GarletorCache.ActiveVenue.VenueID.ToString()+
					" AND SdTransactions.PaymentTypeID IS NOT NULL "+
					pWhereStr;

            List<DBParam> vParams = new List<DBParam>();

            DBParam vTmpDBParam = new DBParam();
            vTmpDBParam.Name = "@StartDate";
            vTmpDBParam.DBType = DbType.DateTime;
            vTmpDBParam.Value = pStartDate;
            vParams.Add(vTmpDBParam);

            vTmpDBParam = new DBParam();
            vTmpDBParam.Name = "@EndDate";
            vTmpDBParam.DBType = DbType.DateTime;
            vTmpDBParam.Value = pEndDate;
            vParams.Add(vTmpDBParam);

            vLocalDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet(vSelect, vParams));
                
                foreach(DataRow vRow in vLocalDataTable.Rows)
				{
					vCurAmount = 0;

					mCol=1;

					// Any row at all means the section gets a total line after the loop.
					vTotal = true;

					// Headers are written only for the first row, so payment types without
					// payments leave nothing in the sheet.
					if (vFirst == true)
					{
						mExcelView.setRowFontBold (mRow);
						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColFormat (mCol, "@");
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						// The payment type name goes on its own bold row, then the column header
						// row goes below it. Columns 1 to 8 get their font size, width, format and
						// alignment here.
						mExcelView.setCellValue (mRow++, mCol,pPaymentName);

						mExcelView.setRowFontBold (mRow);
						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColFormat (mCol, "@");
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow, mCol++,"Folio"); 

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColWidth (mCol, 10);
						mExcelView.setColFormat (mCol, "dd/MM/yyyy");
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow,mCol++, "Effective"); 

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColWidth (mCol, 18);
						mExcelView.setColFormat (mCol, "dd/MM/yyyy  HH:mm:ss");
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow,mCol++, "Captured"); 

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColWidth (mCol, 18);
						mExcelView.setColFormat (mCol, "dd/MM/yyyy  HH:mm:ss");
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow, mCol++,"Bank Date"); 

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColFormat (mCol, "@");
						mExcelView.setColWidth (mCol, 16);
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow, mCol++, "Company" ); 

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColFormat (mCol, "@");
						mExcelView.setColWidth (mCol, 16);
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow, mCol++, "Comment"); 

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColFormat (mCol, mExcelView.getCurrencyFormat());
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Right);
						mExcelView.setCellValue(mRow, mCol++, "Amount");

						mExcelView.setColFontSize (mCol,8);
						mExcelView.setColFormat (mCol, "@");
						mExcelView.setColAlignment (mCol, System.Windows.Forms.HorizontalAlignment.Left);
						mExcelView.setCellValue(mRow++,mCol++, "User");


						// Resets to column 1 so the data cells line up under the headers.
						mCol=1;
						vFirst = false;
					}

					
					

					// The Folio cell is left blank when there is no positive reservation ID. mCol
					// still advances so the later columns stay aligned.
					if (Utils.SQLObjectGetId (vRow[0]) > 0)
					{
						mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetId (vRow[0]));		
					}
					else
					{
						mCol++;
					}
					// Effective and Bank Date are written as text from ToString(), while Captured
					// is written as a DateTime value.
					mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetDateTime (vRow[1]).ToString());
					mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetDateTime (vRow[2]));
					mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetDateTime (vRow[3]).ToString());
					
					// An empty account name shows as "Guest". The test is on the untrimmed string,
					// so a name made only of spaces is written as empty.
					mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetString (vRow[4]) == "" ? "Guest" : Utils.SQLObjectGetString (vRow[4]).Trim());


					mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetString (vRow[5]).Trim());

					vCurAmount = Utils.SQLObjectGetDecimal ( vRow[6]);
					mExcelView.setCellValue	(mRow,mCol++,vCurAmount);
					vTransamount = vTransamount + vCurAmount;

					mExcelView.setCellValue	(mRow, mCol++,Utils.SQLObjectGetString (vRow[7]).Trim());
									
					mRow++;
				}

				// Column 7 is the Amount column. The two increments leave a blank row before the
				// next section.
				if (vTotal == true)
				{
					mExcelView.setRowFontBold (mRow);	
					mExcelView.setCellValue (mRow,1,"Total");
                    mExcelView.setCellValue(mRow++, 7, vTransamount);
					mRow++;
				}
			}
			catch(System.Exception vException)
			{
				throw new System.Exception (vException.Message, vException);
			}

			// The returned sum is added to the grand total by getAccountPayments.
			return vTransamount;
		}
    }
}
