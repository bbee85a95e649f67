/*
 * Builds a spreadsheet report of transactions grouped by department: accommodation, conference,
 * debtors, each POS revenue group or ungrouped terminal, and rows tied to none of these. The sheet
 * has grouped category rows, DR/CR totals, balances and a grand total. Each constructor fills
 * mParameters and calls generateReport, which writes the headings and then calls the print methods
 * in a fixed order. The print methods get SummaryTranItem lists from the nested DataHelper, which
 * runs one query per lookup item in parallel through getTransactions. All print methods share the
 * row cursor mRow and the running totals mTotalDR and mTotalCR, which printTransactions adds to
 * and each block reads and resets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using SBase;
using TorteBex.ReportConverter;
using GarletorUtils;
using GarletorUtils.Enums;
using System.Threading.Tasks;
using GarletorUtils.Structs;
using System.Collections.Concurrent;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Instances are single-use because the constructor builds the whole workbook, so each new
    /// parameter set needs a new object. When a constructor returns early on invalid input,
    /// generateReport never runs and mExcelView stays null.
    /// </summary>
    public class ManagementByDepartmentNew
    {
        #region Private Variables

        /// <summary>
        /// Workbook wrapper that every print method writes into. It is created in generateReport
        /// and read later by GetViewer and GetBytes.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Used both as the workbook name in generateReport and as the report title passed to the
        /// converter in GetViewer.
        /// </summary>
        private readonly string mReportName = "Manage by Department";
        /// <summary>
        /// Created once per report in generateReport from mParameters, and shared by every print
        /// method. printPosTerminal toggles its InvertAmounts flag, so its state is visible to
        /// every later query.
        /// </summary>
        private DataHelper mDataHelper;
        private Parameters mParameters;

        /// <summary>
        /// Write cursor shared by all print methods. mRow only moves forward, so calling the print
        /// methods in a different order reorders the sheet. Most blocks reset mCol to 1 before
        /// writing.
        /// </summary>
        private int mRow = 1;
        private int mCol = 1;

        /// <summary>
        /// Default positions of the DR and CR columns. generateReport overwrites them with the
        /// columns it actually assigns, which are 12 and 13 with the current heading list. mLastCol
        /// bounds the coloured header and total bars.
        /// </summary>
        private int mDRCol = 12, mCRCol = 13, mLastCol = 13;

        /// <summary>
        /// Running DR and CR sums for the block being printed. printTransactions adds each
        /// tax-inclusive amount here, negatives to DR and zero or positives to CR. The section
        /// methods copy the sums into locals and zero them, so a block that skipped the reset would
        /// leak its amounts into the next total.
        /// </summary>
        private decimal mTotalDR, mTotalCR;
        private Color mHeaderFillColor = Color.FromArgb(68, 114, 196);
        private Color mTotalsFillColor = Color.FromArgb(220, 230, 241);
        private Color mBalanceFillColor = Color.FromArgb(205, 205, 205);
        /// <summary>
        /// Set by printOpeningBalance only in ID mode. It is added to the excl. and incl. grand
        /// totals but not to the tax total.
        /// </summary>
        private decimal mOpeningBalance;

        /// <summary>
        /// Grand totals over every transaction printed anywhere in the report, including POS rows
        /// printed with inverted signs. They are never reset, which is one reason an instance
        /// builds only one report.
        /// </summary>
        private decimal mTotalExclIncome,
            mTotalInclIncome,
            mTotalVatIncome;

        #endregion

        #region Public Variables/Objects
        /// <summary>
        /// Report selection. FromID and ToID greater than zero select ID mode, which uses day-end
        /// or month-end IDs depending on IsDayEnd. Otherwise StartDate and EndDate select date
        /// mode.
        /// </summary>
        public struct Parameters
        {
            public int FromID;
            public int ToID;
            /// <summary>
            /// In ID mode this picks the day-end (SalesRecon) tables and columns when true, and the
            /// month-end ones when false.
            /// </summary>
            public bool IsDayEnd;
            public DateTime StartDate;
            public DateTime EndDate;

            /// <summary>
            /// Read only in date mode. True filters every transaction by effective date. False
            /// filters payments by bank date and all other rows by effective date.
            /// </summary>
            public bool PayByEff;
        }

        /// <summary>
        /// Members are printed through ToString as section headings and inside labels such as
        /// "Total Conference" or "POS Sales Posted to Debtors", so renaming a member changes the
        /// report text.
        /// </summary>
        public enum DepartmentSection
        {
            Accommodation,
            Conference,
            Debtors,
            POS
        }
        #endregion

        #region Constructors
        /// <summary>
        /// ID-range constructor. It returns without building anything only when both IDs are zero
        /// or negative. A reversed range is swapped first, so (7, 3) becomes FromID 3 and ToID 7,
        /// and the SQL IN list later covers 3,4,5,6,7.
        /// </summary>
        public ManagementByDepartmentNew(int pFromID, int pToID, bool pIsDayEnd)
        {
            if (pFromID <= 0 && pToID <= 0)
                return;

            if (pFromID > pToID)
            {
                int vTemp = pFromID;
                pFromID = pToID;
                pToID = vTemp;
            }

            // ID mode never filters on the dates, so they get SQL Server's smallest datetime
            // value. They are still handed to the converter by GetViewer.
            mParameters = new Parameters
            {
                FromID = pFromID,
                ToID = pToID,
                IsDayEnd = pIsDayEnd,
                StartDate = SqlDateTime.MinValue.Value,
                EndDate = SqlDateTime.MinValue.Value,

                PayByEff = false
            };

            // The report is built inside the constructor, so a database or workbook failure
            // surfaces as an exception from the constructor call itself.
            generateReport();
        }
        /// <summary>
        /// Single day-end constructor. FromID and ToID both equal the recon ID, so the heading
        /// shows one number and the SQL IN list holds one value.
        /// </summary>
        public ManagementByDepartmentNew(int pReconID)
        {
            if (pReconID <= 0)
                return;

            mParameters = new Parameters
            {
                FromID = pReconID,
                ToID = pReconID,
                IsDayEnd = true,
                StartDate = SqlDateTime.MinValue.Value,
                EndDate = SqlDateTime.MinValue.Value,

                PayByEff = false
            };

            generateReport();
        }
        /// <summary>
        /// Date-range constructor. FromID -1 puts getTransactions into date mode and makes
        /// printOpeningBalance skip its row. The constructor returns without a report only when the
        /// start date is DateTime.MinValue.
        /// </summary>
        public ManagementByDepartmentNew(DateTime pStartDate, DateTime pEndDate, bool pPayByEff)
        {
            if (pStartDate == DateTime.MinValue)
                return;

            mParameters = new Parameters()
            {
                StartDate = pStartDate,
                EndDate = pEndDate,

                PayByEff = pPayByEff,

                IsDayEnd = true,
                FromID = -1,
                ToID = -1
            };

            generateReport();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the whole sheet from top to bottom: headings, opening balance, the three
        /// department sections, POS, other transactions, then the grand total rows. Every step
        /// writes at mRow, so the order of the calls is the order on the sheet. Any exception is
        /// rewrapped with the same message and rethrown, so construction fails instead of leaving a
        /// half-built report.
        /// </summary>
        private void generateReport()
        {
            try
            {
                // DataHelper loads the product, expense, levy and payment type lists once here.
                // Every later query loops over those lists, so types added after this point are
                // not reported.
                mDataHelper = new DataHelper(mParameters);
                mExcelView = new ClosedXML(mReportName);

                mCol = 1;

                #region Column Widths and Headings

                // Row 1 holds the headings, and each heading call advances mCol. The columns end
                // up as: 1 blank, 2 Product, 3 Description, 4 Folio, 5 to 7 dates, 8 Excl, 9 Tax,
                // 10 Incl, 11 Tax %, 12 DR, 13 CR. groupAndPrintSummaryHeader and the grand total
                // rows address 8, 9 and 10 by number, so inserting a column before them moves data
                // out from under those sums.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 10);

                mExcelView.setColWidth(mCol, 30);
                mExcelView.setColFontBold(mCol);
                mExcelView.setCellValue(mRow, mCol++, "");

                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Product");

                mExcelView.setColWidth(mCol, 20);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Product Description");

                mExcelView.setColWidth(mCol, 10);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, "Folio");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Effective Date");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Bank Date");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormat(mCol, "dd/MM/yyyy HH:mm:ss");
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Capture Date");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Tax");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol++, "Incl. Tax");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Tax %");

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                // DR and CR write the heading without advancing, store the column in mDRCol or
                // mCRCol, and then advance. Later code therefore finds them through the fields
                // rather than by number.
                mExcelView.setCellValue(mRow, mCol, "DR");

                mDRCol = mCol++;

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "CR");

                mCRCol = mCol++;

                mLastCol = mCRCol;

                // The two increments leave row 2 blank and move the cursor to row 3.
                mRow++;
                mRow++;

                #endregion Column Widths and Headings

                // In ID mode the opening balance takes row 3 and the increment leaves a blank row
                // after it. In date mode nothing is written and only the blank row is added.
                printOpeningBalance();
                mRow++;

                mCol = 1;

                // Debtors goes through printSection as well, which omits room sales for it. POS
                // has its own layout per revenue group or terminal in printPosSection.
                printSection(DepartmentSection.Accommodation);
                printSection(DepartmentSection.Conference);
                printSection(DepartmentSection.Debtors);
                printPosSection();
                printOtherTransactions();

                mRow++;
                mRow++;

                // Column 8 is Excl. Tax, matching the heading row, so the three grand total labels
                // sit directly above their values.
                mCol = 8;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 11);

                mExcelView.setCellValue(mRow, mCol++, "Excl. Tax");
                mExcelView.setCellValue(mRow, mCol++, "Tax");
                mExcelView.setCellValue(mRow, mCol++, "Incl. Tax");

                mRow++;

                mCol = 1;

                mExcelView.setRowFontBold(mRow);
                mExcelView.setRowFontSize(mRow, 11);

                mExcelView.setCellValue(mRow, mCol++, "Grand Total");

                mCol = 8;

                // The opening balance is folded into the excl. and incl. totals but not into tax.
                // For example, opening 500.00, excl. 1000.00, tax 150.00 and incl. 1150.00 print
                // as 1500.00, 150.00 and 1650.00, written as text with two decimals.
                mExcelView.setCellValue(mRow, mCol++, (mTotalExclIncome + mOpeningBalance).ToString("0.00"));
                mExcelView.setCellValue(mRow, mCol++, mTotalVatIncome.ToString("0.00"));
                mExcelView.setCellValue(mRow++, mCol++, (mTotalInclIncome + mOpeningBalance).ToString("0.00"));

                // Called last so that it collapses the groups created by
                // groupAndPrintSummaryHeader for every category printed above it.
                mExcelView.collapseRows();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the subheading and description lines for the converter. ID mode shows "Day End
        /// no: 3", or "Day End no: 3 - 7" for a range; month-end IDs get the same wording. Date
        /// mode shows both dates formatted as dd/MM/yyyy.
        /// </summary>
        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            subHeadings = new List<string>();
            description = new List<string>();

            if (mParameters.FromID > 0)
            {
                subHeadings.Add("Manage by Department Report for Day End no: " + mParameters.FromID +
                    (mParameters.FromID != mParameters.ToID ? " - " + mParameters.ToID : ""));
            }
            else
            {
                subHeadings.Add(string.Format("Manage by Department Report for {0:dd/MM/yyyy} to {1:dd/MM/yyyy}",
                    mParameters.StartDate, mParameters.EndDate));
            }

            description.Add("This report displays all transactions on the selected day - end and spits it into Accommodation, Conference and POS sections.");
            description.Add("POS is listed by terminal enabling separation of different POS areas such as Bar and Restaurant.");
        }

        #region Printing Methods

        /// <summary>
        /// Writes the opening balance row for ID-based reports only. Day-ends read SdSalesRecon and
        /// month-ends read GarletorMonthEnds, both keyed by FromID alone, so a range shows the
        /// first ID's opening balance.
        /// </summary>
        private void printOpeningBalance()
        {
            // Date-mode reports (FromID -1) skip this row entirely, and mOpeningBalance stays 0
            // for the grand total.
            if (mParameters.FromID > 0)
            {
                mCol = 1;

                decimal vOpenBalance = 0M;
                string vSql = string.Empty;

                try
                {
                    if (mParameters.IsDayEnd)
                    {
                        vSql = "SELECT SUM(OpeningBalance) FROM SdSalesRecon ";
                        vSql += " WHERE SalesReconID = @FromID";
                    }
                    else
                    {
                        vSql = "SELECT SUM(OpenBalance) FROM GarletorMonthEnds ";
                        vSql += " WHERE MonthEndID = @FromID";
                    }

                    using (IDatabase vDatabase = DatabaseHandler.GetDatabaseHandler())
                    {
                        vDatabase.CreateCommand(vSql);

                        vDatabase.AddParameter("@FromID", DbType.Int32, mParameters.FromID);
                        vDatabase.AddParameter("@ToID", DbType.Int32, mParameters.ToID);

                        using (DbDataReader vDataReader = vDatabase.ExecuteReader())
                        {
                            // SUM returns a single row, so the loop reads at most once.
                            // mOpeningBalance is updated only when that row is actually read.
                            while (vDataReader.Read())
                            {
                                vOpenBalance = Utils.SQLObjectGetDecimal(vDataReader[0]);
                                mOpeningBalance = vOpenBalance;
                                break;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failing query is logged rather than thrown. The row then shows 0.00, and
                    // mOpeningBalance keeps its earlier value, which is 0 on a fresh instance.
                    Utils.WriteLog(ex);
                }

                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol, string.Format("Opening Balance: {0:0.00}", vOpenBalance));

                mRow++;
            }
        }
        /// <summary>
        /// Writes one department block in four parts. Revenue covers room sales, extras, swopped-in
        /// POS, POS sales posted here, levies and cancellation fees. Then come gratuities and
        /// expenses, then payments, refunds and commissions, then a balance. Each part takes
        /// mTotalDR and mTotalCR as its subtotal and zeroes them, so the print calls between two
        /// resets define exactly what each total covers.
        /// </summary>
        private void printSection(DepartmentSection pSectionEnum)
        {
            // Cleared so this section's revenue subtotal starts from zero whatever ran before it.
            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;

            mExcelView.setCellValue(mRow, mCol, pSectionEnum.ToString());
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);

            mRow++;

            // Room sales exist only for accommodation and conference product types, so the Debtors
            // block starts with extras.
            if (pSectionEnum != DepartmentSection.Debtors)
                printRoomSales(pSectionEnum);

            printExtras(pSectionEnum);
            printSwoppedInPOS(pSectionEnum);
            printPosSalesPostedTo(pSectionEnum);
            printLevies(pSectionEnum);
            printCancellationFees(pSectionEnum);

            // The revenue subtotal is captured before gratuities and expenses are printed, so the
            // "Total X" row excludes them.
            decimal vRevenueDR = mTotalDR;
            decimal vRevenueCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, string.Format("Total {0}", pSectionEnum));
            mExcelView.setCellValue(mRow, mDRCol, vRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, vRevenueCR);

            mRow++;
            mRow++;

            // Expense type 26 is printed first under "Gratuities". printExpenses then prints the
            // other non-refund expense types, and GetExpenses excludes 26 and 6 from that list so
            // they do not print twice.
            printExpense(pSectionEnum, 26, "Gratuities");
            printExpensePostedTo(pSectionEnum, 26, "Gratuities");
            printExpenses(pSectionEnum);
            printExpensesPostedTo(pSectionEnum);

            // The revenue total adds the expense block to the earlier revenue subtotal. For
            // example, revenue CR 1200 and DR -100, plus expenses DR -50, gives CR 1200 and DR
            // -150.
            decimal vTotalRevenueDR = vRevenueDR + mTotalDR;
            decimal vTotalRevenueCR = vRevenueCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, string.Format("Total {0} Revenue", pSectionEnum));
            mExcelView.setCellValue(mRow, mDRCol, vTotalRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, vTotalRevenueCR);

            mRow++;
            mRow++;

            printPayments(pSectionEnum);
            printPaymentsPostedTo(pSectionEnum);
            printRefunds(pSectionEnum);
            // Commissions use expense type 6 but are printed after refunds and counted in the
            // payments subtotal, not the revenue one.
            printExpense(pSectionEnum, 6, "Commissions Paid");

            decimal vPaymentsDR = mTotalDR;
            decimal vPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, string.Format("Total Payments, Refunds & Commissions Paid"));
            mExcelView.setCellValue(mRow, mDRCol, vPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, vPaymentsCR);

            mRow++;
            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, string.Format("Balance {0}", pSectionEnum));

            // DR totals are sums of negative amounts, so Math.Abs turns them into a positive
            // deduction. For example, revenue CR 1200 and DR -150 with payments CR 0 and DR -1000
            // gives 1200 + 0 - 1150 = 50, written in CR. A result of -30 goes in DR as -30, and
            // exactly zero also lands in DR.
            decimal vBalance = vTotalRevenueCR + vPaymentsCR - Math.Abs(vTotalRevenueDR + vPaymentsDR);

            if (vBalance > 0)
                mExcelView.setCellValue(mRow, mCRCol, vBalance);
            else
                mExcelView.setCellValue(mRow, mDRCol, vBalance);

            mRow++;

            mRow++;
        }
        /// <summary>
        /// Prints POS in two blocks: one per distinct revenue group (terminals with RevGroup above
        /// zero), then one per terminal without a group. Terminals are copied from
        /// GarletorCache.Terminals. When there are none, no POS header is written at all.
        /// </summary>
        private void printPosSection()
        {
            List<SdhTerminal> vTerminals = new List<SdhTerminal>();

            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;

            foreach (SdhTerminal vTerminal in GarletorCache.Terminals)
            {
                vTerminals.Add(vTerminal);
            }
            if (vTerminals == null || vTerminals.Count <= 0)
                return;

            #region RevGroup headings

            mExcelView.setCellValue(mRow, mCol, "POS (Revenue Centres)");
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);

            mRow++;

            List<int> vRevGroupsAdded = new List<int>();
            // The terminals are sorted by RevGroup and de-duplicated, so the first terminal of
            // each group stands for the whole group. printPosTerminal with pUseRevGroup true then
            // filters by group, not by that terminal's number.
            foreach (SdhTerminal vTerminal in (from t in vTerminals where t.RevGroup > 0 orderby t.RevGroup select t).ToList())
            {
                if (!vRevGroupsAdded.Contains(vTerminal.RevGroup))
                {
                    printPosTerminal(vTerminal, true);
                    vRevGroupsAdded.Add(vTerminal.RevGroup);
                }
            }

            #endregion RevGroup headings

            #region NO RevGroup headings

            // This header is written even when every terminal has a revenue group; in that case
            // the terminals block below it stays empty.
            mExcelView.setCellValue(mRow, mCol, "POS (Terminals)");
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);

            mRow++;

            // Each ungrouped terminal is filtered by its own TermNo. A terminal with an empty
            // TermNo still gets a heading, but the DataHelper calls return null for it, so its
            // totals print as zero.
            foreach (SdhTerminal vTerminal in (from t in vTerminals where t.RevGroup <= 0 select t).ToList())
            {
                printPosTerminal(vTerminal);
            }

            #endregion NO RevGroup headings

            mRow++;
            mRow++;
        }
        /// <summary>
        /// Prints one POS unit (a revenue group or a single terminal) in two halves. The casual
        /// half covers POS rows with no reservation or account: sales, expenses, payments and a
        /// casual balance. The posted half covers POS rows charged to a reservation or account,
        /// then the department-side view of those postings with inverted signs. It ends with a
        /// balance built only from the posted totals and that inverted block.
        /// </summary>
        private void printPosTerminal(SdhTerminal pPosTerminal, bool pUseRevGroup = false)
        {
            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;

            Color vCateColor = Color.FromArgb(197, 217, 241);

            string vName;
            // Group mode labels the rows with the revenue centre name. Terminal mode uses the
            // terminal's own name.
            if (pUseRevGroup)
                vName = SdhPosTab.GetPosRevenueCenterName(pPosTerminal.RevGroup);
            else
                vName = pPosTerminal.TermName;

            mExcelView.setCellValue(mRow, mCol, vName);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, vCateColor);

            mRow++;
            mRow++;

            // Without pPostedFromPOS, these calls return only rows that have neither a
            // ReservationID nor an AccountID, which are the casual sales.
            printExtras(DepartmentSection.POS, pPosTerminal, pUseRevGroup);
            printLevies(DepartmentSection.POS, pPosTerminal, pUseRevGroup);

            decimal vPosExtrasDR = mTotalDR;
            decimal vPosExtrasCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Casual Sales - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vPosExtrasDR);
            mExcelView.setCellValue(mRow, mCRCol, vPosExtrasCR);

            mRow++;
            mRow++;

            printExpense(DepartmentSection.POS, 26, "Gratuities", pPosTerminal, pUseRevGroup);
            printExpenses(DepartmentSection.POS, pPosTerminal, pUseRevGroup);

            decimal vPosExpensesDR = vPosExtrasDR + mTotalDR;
            decimal vPosExpensesCR = vPosExtrasCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Casual POS Revenue - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vPosExpensesDR);
            mExcelView.setCellValue(mRow, mCRCol, vPosExpensesCR);

            mRow++;
            mRow++;

            printPayments(DepartmentSection.POS, pPosTerminal, pUseRevGroup);

            decimal vPaymentsDR = mTotalDR;
            decimal vPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Casual Payments - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, vPaymentsCR);

            mRow++;
            mRow++;

            mTotalDR = 0;
            mTotalCR = 0;

            // The casual balance prints DR and CR side by side instead of netting them. For
            // example, revenue DR -20 and CR 800 with payments DR -780 and CR 0 prints -800 in DR
            // and 800 in CR.
            decimal vBalanceDR = vPosExpensesDR + vPaymentsDR;
            decimal vBalanceCR = vPosExpensesCR + vPaymentsCR;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Casual Balance POS - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vBalanceDR);
            mExcelView.setCellValue(mRow, mCRCol, vBalanceCR);

            mRow++;

            mRow++;

            mTotalDR = 0;
            mTotalCR = 0;

            // pPostedFromPOS true switches the same queries to rows that carry a ReservationID or
            // an AccountID.
            printExtras(DepartmentSection.POS, pPosTerminal, pUseRevGroup, true);
            printLevies(DepartmentSection.POS, pPosTerminal, pUseRevGroup, true);

            vPosExtrasDR = mTotalDR;
            vPosExtrasCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Sales Posted - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vPosExtrasDR);
            mExcelView.setCellValue(mRow, mCRCol, vPosExtrasCR);

            mRow++;
            mRow++;

            printExpensePostedTo(DepartmentSection.POS, 26, "Gratuities", pPosTerminal, pUseRevGroup);
            // Type -1 means all non-refund expense types except the IDs GetExpenses excludes,
            // which matches printExpenses in the casual half.
            printExpensePostedTo(DepartmentSection.POS, -1, "Expenses", pPosTerminal, pUseRevGroup);

            vPosExpensesDR = vPosExtrasDR + mTotalDR;
            vPosExpensesCR = vPosExtrasCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total POS Revenue Posted - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vPosExpensesDR);
            mExcelView.setCellValue(mRow, mCRCol, vPosExpensesCR);

            mRow++;
            mRow++;

            printPaymentsPostedTo(DepartmentSection.POS, pPosTerminal, pUseRevGroup);

            vPaymentsDR = mTotalDR;
            vPaymentsCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Payments Posted - " + vName);
            mExcelView.setCellValue(mRow, mDRCol, vPaymentsDR);
            mExcelView.setCellValue(mRow, mCRCol, vPaymentsCR);

            mRow++;
            mRow++;

            mRow++;

            // While InvertAmounts is set, getTransactions negates every row it returns, so the
            // department-side rows for this POS unit appear with the opposite sign. It must be
            // cleared afterwards, because the same DataHelper serves every later section and
            // terminal.
            mDataHelper.InvertAmounts = true;
            // Each department is queried for swopped-in POS, POS sales posted to it, gratuities,
            // other expenses and payments, all filtered to this POS unit. Their amounts accumulate
            // in mTotalDR and mTotalCR without a subtotal row of their own.
            printSwoppedInPOS(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup);
            printPosSalesPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup);
            printExpensePostedTo(DepartmentSection.Accommodation, 26, "Gratuities", pPosTerminal, pUseRevGroup);
            printExpensesPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup);
            printPaymentsPostedTo(DepartmentSection.Accommodation, pPosTerminal, pUseRevGroup);

            printSwoppedInPOS(DepartmentSection.Conference, pPosTerminal, pUseRevGroup);
            printPosSalesPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup);
            printExpensePostedTo(DepartmentSection.Conference, 26, "Gratuities", pPosTerminal, pUseRevGroup);
            printExpensesPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup);
            printPaymentsPostedTo(DepartmentSection.Conference, pPosTerminal, pUseRevGroup);

            printSwoppedInPOS(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup);
            printPosSalesPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup);
            printExpensePostedTo(DepartmentSection.Debtors, 26, "Gratuities", pPosTerminal, pUseRevGroup);
            printExpensesPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup);
            printPaymentsPostedTo(DepartmentSection.Debtors, pPosTerminal, pUseRevGroup);
            mDataHelper.InvertAmounts = false;

            decimal vPostedPosInReservationDR = mTotalDR;
            decimal vPostedPosInReservationCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            // The casual totals are not part of this balance. By this point vPosExpenses and
            // vPayments hold the posted figures, because they were overwritten above.
            vBalanceDR = vPosExpensesDR + vPaymentsDR + vPostedPosInReservationDR;
            vBalanceCR = vPosExpensesCR + vPaymentsCR + vPostedPosInReservationCR;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Balance POS - " + vName);

            // For example, posted revenue CR 500, posted payments DR -200 and inverted department
            // rows DR -300 gives 500 - 500 = 0, which is written in DR.
            decimal vTotalBalance = vBalanceCR - Math.Abs(vBalanceDR);

            if (vTotalBalance > 0)
                mExcelView.setCellValue(mRow, mCRCol, vTotalBalance);
            else
                mExcelView.setCellValue(mRow, mDRCol, vTotalBalance);

            mRow++;

            mRow++;
        }
        /// <summary>
        /// Uses the same layout as printSection for rows with no reservation, account or POS tab:
        /// extras and levies, then expenses, then payments, then a balance. It has no room sales,
        /// refunds or commission block. Its expense query does not exclude gratuity or commission
        /// types.
        /// </summary>
        private void printOtherTransactions()
        {
            mTotalDR = 0;
            mTotalCR = 0;

            mCol = 1;

            mExcelView.setCellValue(mRow, mCol, "Other Transactions");
            mExcelView.setRowFontColor(mRow, Color.White);
            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mHeaderFillColor);

            mRow++;

            printOtherExtras();
            printOtherLevies();

            decimal vOtherRevenueDR = mTotalDR;
            decimal vOtherRevenueCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Other");
            mExcelView.setCellValue(mRow, mDRCol, vOtherRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, vOtherRevenueCR);

            mRow++;
            mRow++;

            printOtherExpenses();

            decimal vTotalRevenueDR = vOtherRevenueDR + mTotalDR;
            decimal vTotalRevenueCR = vOtherRevenueCR + mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Other Revenue");
            mExcelView.setCellValue(mRow, mDRCol, vTotalRevenueDR);
            mExcelView.setCellValue(mRow, mCRCol, vTotalRevenueCR);

            mRow++;
            mRow++;

            printOtherPayments();

            decimal vOtherPaymentDR = mTotalDR;
            decimal vOtherPaymentCR = mTotalCR;

            mTotalDR = 0;
            mTotalCR = 0;

            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mTotalsFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Total Other Payments");
            mExcelView.setCellValue(mRow, mDRCol, vOtherPaymentDR);
            mExcelView.setCellValue(mRow, mCRCol, vOtherPaymentCR);

            mRow++;
            mRow++;

            mExcelView.setRowFontSize(mRow, 10);
            mExcelView.setRangeRowColor(mRow, mCol, mLastCol, mBalanceFillColor);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Balance Other");

            // This uses the same netting as the department balance. For example, revenue CR 300
            // and DR 0 with payments DR -250 gives 50 in CR.
            decimal vTotalBalance = vTotalRevenueCR + vOtherPaymentCR - Math.Abs(vTotalRevenueDR + vOtherPaymentDR);

            if (vTotalBalance > 0)
                mExcelView.setCellValue(mRow, mCRCol, vTotalBalance);
            else
                mExcelView.setCellValue(mRow, mDRCol, vTotalBalance);

            // Unlike the department sections, only one row is advanced here, which is why
            // generateReport adds two more before the grand total.
            mRow++;
        }

        /// <summary>
        /// Every fetch-and-print helper follows one pattern. It fetches the list and, when the list
        /// is null or empty, returns without writing anything, leaving mRow where it was. Otherwise
        /// it prints a category and leaves one extra blank row.
        /// </summary>
        private void printRoomSales(DepartmentSection pSection)
        {
            List<DataHelper.SummaryTranItem> vRoomSales = mDataHelper.GetRoomSales(pSection);

            if (vRoomSales == null || vRoomSales.Count <= 0)
                return;

            printCategory("Sales", vRoomSales);
            mRow++;
        }
        private void printExtras(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false, bool pPostedFromPOS = false)
        {
            List<DataHelper.SummaryTranItem> vExtras = mDataHelper.GetExtras(pSection, pPosTerminal, pUseRevGroup, pPostedFromPOS);

            if (vExtras == null || vExtras.Count <= 0)
                return;

            // The heading is "Extras " with a trailing space for casual rows and "Extras Posted"
            // for posted rows. printLevies uses the same scheme.
            printCategory("Extras " + (pPostedFromPOS ? "Posted" : ""), vExtras);
            mRow++;
        }
        private void printLevies(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false, bool pPostedFromPOS = false)
        {
            List<DataHelper.SummaryTranItem> vLevies = mDataHelper.GetLevies(pSection, pPosTerminal, pUseRevGroup, pPostedFromPOS);

            if (vLevies == null || vLevies.Count <= 0)
                return;

            printCategory("Levies " + (pPostedFromPOS ? "Posted" : ""), vLevies);
            mRow++;
        }
        private void printCancellationFees(DepartmentSection pSection)
        {
            List<DataHelper.SummaryTranItem> vCancelFees = mDataHelper.GetCancellationFees(pSection);

            if (vCancelFees == null || vCancelFees.Count <= 0)
                return;

            printCategory("Cancellation Fee", vCancelFees);
            mRow++;
        }
        private void printRefunds(DepartmentSection pSection)
        {
            List<DataHelper.SummaryTranItem> vRefunds = mDataHelper.GetRefunds(pSection);

            if (vRefunds == null || vRefunds.Count <= 0)
                return;

            printCategory("Refunds", vRefunds);
            mRow++;
        }

        /// <summary>
        /// Non-posted lookup for one expense type. pExpenseTypeID must be positive to restrict the
        /// query; zero or less makes GetExpenses use its general list.
        /// </summary>
        private void printExpense(DepartmentSection pSection, int pExpenseTypeID, string pExpenseName, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vExpenses = mDataHelper.GetExpenses(pSection, false, pExpenseTypeID, pPosTerminal, pUseRevGroup);
            if (vExpenses == null || vExpenses.Count <= 0)
                return;

            printCategory(pExpenseName, vExpenses);
            mRow++;
        }
        private void printExpenses(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vExpenses = mDataHelper.GetExpenses(pSection, false, -1, pPosTerminal, pUseRevGroup);
            if (vExpenses == null || vExpenses.Count <= 0)
                return;

            printCategory("Expenses", vExpenses);
            mRow++;
        }
        /// <summary>
        /// Posted variant, labelled by section. For example, "Gratuities" becomes "POS Gratuities
        /// Posting to Conference" in a department and "Gratuities Posted" for POS.
        /// </summary>
        private void printExpensePostedTo(DepartmentSection pSection, int pExpenseTypeID, string pExpenseName, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vExpenses = mDataHelper.GetExpenses(pSection, true, pExpenseTypeID, pPosTerminal, pUseRevGroup);
            if (vExpenses == null || vExpenses.Count <= 0)
                return;

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:
                    pExpenseName = string.Format("POS {0} Posting to {1}", pExpenseName, pSection);
                    break;
                case DepartmentSection.POS:
                    pExpenseName += " Posted";
                    break;
            }

            printCategory(pExpenseName, vExpenses);
            mRow++;
        }
        /// <summary>
        /// Labels read, for example, "POS Expenses Posting to Debtors" in a department. For POS the
        /// label becomes "Expenses Posted POS".
        /// </summary>
        private void printExpensesPostedTo(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vExpenses = mDataHelper.GetExpenses(pSection, true, -1, pPosTerminal, pUseRevGroup);
            if (vExpenses == null || vExpenses.Count <= 0)
                return;

            string vExpenseName = "Expenses";

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:
                    vExpenseName = string.Format("POS Expenses Posting to {0}", pSection);
                    break;
                case DepartmentSection.POS:
                    vExpenseName = string.Format("Expenses Posted {0}", pSection);
                    break;
            }

            printCategory(vExpenseName, vExpenses);
            mRow++;
        }

        private void printPayment(DepartmentSection pSection, int pPaymentTypeID, string pPaymentName, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vPayments = mDataHelper.GetPayments(pSection, false, pPaymentTypeID, pPosTerminal, pUseRevGroup);
            if (vPayments == null || vPayments.Count <= 0)
                return;

            printCategory(pPaymentName, vPayments);
            mRow++;
        }
        /// <summary>
        /// Type -1 means every payment type. Unlike expenses, no payment type is excluded.
        /// </summary>
        private void printPayments(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vPayments = mDataHelper.GetPayments(pSection, false, -1, pPosTerminal, pUseRevGroup);
            if (vPayments == null || vPayments.Count <= 0)
                return;

            printCategory("Payments", vPayments);
            mRow++;
        }
        private void printPaymentPostedTo(DepartmentSection pSection, int pPaymentTypeID, string pPaymentName, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vPayments = mDataHelper.GetPayments(pSection, true, pPaymentTypeID, pPosTerminal, pUseRevGroup);
            if (vPayments == null || vPayments.Count <= 0)
                return;

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:
                    pPaymentName = string.Format("POS {0} Posting to {1}", pPaymentName, pSection);
                    break;
                case DepartmentSection.POS:
                    pPaymentName += " Posted";
                    break;
            }

            printCategory(pPaymentName, vPayments);
            mRow++;
        }
        /// <summary>
        /// In a department the label reads, for example, "POS Payments Posting to Accommodation";
        /// for POS it is simply "Payments Posted".
        /// </summary>
        private void printPaymentsPostedTo(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vPayments = mDataHelper.GetPayments(pSection, true, -1, pPosTerminal, pUseRevGroup);
            if (vPayments == null || vPayments.Count <= 0)
                return;

            string vPaymentName = "Payments";

            switch (pSection)
            {
                case DepartmentSection.Accommodation:
                case DepartmentSection.Conference:
                case DepartmentSection.Debtors:
                    vPaymentName = string.Format("POS Payments Posting to {0}", pSection);
                    break;
                case DepartmentSection.POS:
                    vPaymentName = "Payments Posted";
                    break;
            }

            printCategory(vPaymentName, vPayments);
            mRow++;
        }
        /// <summary>
        /// Inside printPosTerminal the terminal is set, so the heading names the department, for
        /// example "Swopped In POS - (Accommodation)". From printSection the heading is plain.
        /// </summary>
        private void printSwoppedInPOS(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vSwopped = mDataHelper.GetSwoppedInPOS(pSection, pPosTerminal, pUseRevGroup);

            if (vSwopped == null || vSwopped.Count <= 0)
                return;

            printCategory(pPosTerminal != null ? string.Format("Swopped In POS - ({0})", pSection) : "Swopped In POS", vSwopped);
            mRow++;
        }
        private void printPosSalesPostedTo(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
        {
            List<DataHelper.SummaryTranItem> vSales = mDataHelper.GetPosSalesPostedTo(pSection, pPosTerminal, pUseRevGroup);

            if (vSales == null || vSales.Count <= 0)
                return;

            // The wording differs by caller: "Posting to" inside a POS block and "Posted to"
            // inside the department section.
            printCategory(pPosTerminal != null ? string.Format("POS Sales Posting to {0}", pSection) : string.Format("POS Sales Posted to {0}", pSection), vSales);
            mRow++;
        }

        private void printOtherExtras()
        {
            List<DataHelper.SummaryTranItem> vOtherExtras = mDataHelper.GetOtherExtras();

            if (vOtherExtras == null || vOtherExtras.Count <= 0)
                return;

            printCategory("Other Extras", vOtherExtras);
            mRow++;
        }
        private void printOtherLevies()
        {
            List<DataHelper.SummaryTranItem> vOtherLevies = mDataHelper.GetOtherLevies();

            if (vOtherLevies == null || vOtherLevies.Count <= 0)
                return;

            printCategory("Other Levies", vOtherLevies);
            mRow++;
        }
        private void printOtherExpenses()
        {
            List<DataHelper.SummaryTranItem> vOtherExpenses = mDataHelper.GetOtherExpenses();

            if (vOtherExpenses == null || vOtherExpenses.Count <= 0)
                return;

            printCategory("Other Expenses", vOtherExpenses);
            mRow++;
        }
        private void printOtherPayments()
        {
            List<DataHelper.SummaryTranItem> vOtherPayments = mDataHelper.GetOtherPayments();

            if (vOtherPayments == null || vOtherPayments.Count <= 0)
                return;

            printCategory("Other Payments", vOtherPayments);
            mRow++;
        }

        /// <summary>
        /// Writes one group: a header row reserved at vStart, then one row per transaction from
        /// column 2. Each amount feeds the grand totals and, by the sign of InclTax, either
        /// mTotalDR (negative) or mTotalCR (zero or positive). The section totals therefore come
        /// from here, not from the SUM formulas. Reversed transactions get a red font.
        /// </summary>
        private void printTransactions(DataHelper.SummaryTranItem pSummaryItem, string pSubHeader = "")
        {
            // vStart keeps the header row while mRow moves on to the first data row. The header is
            // filled after the loop because it needs the final row number.
            int vStart = mRow++;

            foreach (DataHelper.TranItem vTran in pSummaryItem.Transactions)
            {
                mTotalExclIncome += vTran.ExclTax;
                mTotalVatIncome += vTran.Tax;
                mTotalInclIncome += vTran.InclTax;

                mCol = 2;

                if (vTran.Reversed)
                    mExcelView.setRowFontColor(mRow, Color.Red);

                mExcelView.setCellValue(mRow, mCol++, vTran.Product);

                mExcelView.setCellWrapText(mRow, mCol);
                mExcelView.setCellValue(mRow, mCol++, vTran.ProductDescr);

                mExcelView.setCellValue(mRow, mCol++, vTran.ReservationID);
                mExcelView.setCellValue(mRow, mCol++, vTran.EffectiveDate);
                mExcelView.setCellValue(mRow, mCol++, vTran.BankDate);
                mExcelView.setCellValue(mRow, mCol++, vTran.CaptureDate);

                mExcelView.setCellValue(mRow, mCol++, vTran.ExclTax);
                mExcelView.setCellValue(mRow, mCol++, vTran.Tax);
                mExcelView.setCellValue(mRow, mCol++, vTran.InclTax);
                // Tax % is written as text with one decimal, so 15 becomes "15.0 %".
                mExcelView.setCellValue(mRow, mCol++, (vTran.TaxPerc).ToString("0.0") + " %");

                // Exactly one of DR and CR gets the amount and the other gets an empty string. For
                // example, -57.50 goes to DR and is added to mTotalDR, while 0 goes to CR.
                if (vTran.InclTax < 0)
                {
                    mTotalDR += vTran.InclTax;
                    mExcelView.setCellValue(mRow, mCol++, vTran.InclTax.ToString());
                    mExcelView.setCellValue(mRow, mCol++, "");
                }
                else
                {
                    mTotalCR += vTran.InclTax;
                    mExcelView.setCellValue(mRow, mCol++, "");
                    mExcelView.setCellValue(mRow, mCol++, vTran.InclTax.ToString());
                }

                mRow++;
            }

            // mRow is now the row after the last transaction. For example, with the header at 10
            // and data in rows 11 to 13, the group and sums cover 11 to 14, and the increment
            // below leaves row 14 blank and continues at 15.
            groupAndPrintSummaryHeader(pSubHeader, vStart, vStart + 1, mRow);

            mRow++;

            mCol = 1;
        }

        /// <summary>
        /// Groups the data rows so they collapse under their header, and puts SUM formulas for
        /// Excl, Tax, Incl, DR and CR into the header row. Columns 8 to 10 are fixed numbers and
        /// must stay in line with the heading layout in generateReport.
        /// </summary>
        private void groupAndPrintSummaryHeader(string pSubHeader, int pHeaderRow, int pDataStartRow, int pLastRow)
        {
            mExcelView.group(pDataStartRow, pLastRow);

            mExcelView.setRowFontSize(pHeaderRow, 9);
            mExcelView.setRowFontBold(pHeaderRow);

            mExcelView.setCellValue(pHeaderRow, 2, pSubHeader);

            mExcelView.setCellFormula(pHeaderRow, 8, ("=SUM(" + mExcelView.getCellName(pDataStartRow, 8) + ":" + mExcelView.getCellName(pLastRow, 8) + ")"));
            mExcelView.setCellFormula(pHeaderRow, 9, ("=SUM(" + mExcelView.getCellName(pDataStartRow, 9) + ":" + mExcelView.getCellName(pLastRow, 9) + ")"));
            mExcelView.setCellFormula(pHeaderRow, 10, ("=SUM(" + mExcelView.getCellName(pDataStartRow, 10) + ":" + mExcelView.getCellName(pLastRow, 10) + ")"));

            mExcelView.setCellFormula(pHeaderRow, mDRCol, ("=SUM(" + mExcelView.getCellName(pDataStartRow, mDRCol) + ":" + mExcelView.getCellName(pLastRow, mDRCol) + ")"));
            mExcelView.setCellFormula(pHeaderRow, mCRCol, ("=SUM(" + mExcelView.getCellName(pDataStartRow, mCRCol) + ":" + mExcelView.getCellName(pLastRow, mCRCol) + ")"));
        }

        /// <summary>
        /// Writes a bold category label, then one grouped block per summary item (for example, one
        /// per product type), each headed by that item's Header.
        /// </summary>
        private void printCategory(string pCategoryName, List<DataHelper.SummaryTranItem> pSummaryItems)
        {
            mCol = 1;

            mExcelView.setRowFontSize(mRow, 9);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, pCategoryName);

            mRow++;

            if (pSummaryItems != null && pSummaryItems.Count > 0)
            {
                foreach (DataHelper.SummaryTranItem vCatItem in pSummaryItems)
                {
                    printTransactions(vCatItem, vCatItem.Header);
                }
            }
        }

        #endregion Printing Methods

        #endregion Private Methods
        /// <summary>
        /// Usable only after a constructor has built the report. The subheadings and description
        /// are rebuilt from mParameters on every call.
        /// </summary>
        public Report GetViewer()
        {
            List<string> vSubHeadings, vDescription;
            getHeaderAndDescription(out vSubHeadings, out vDescription);

            return Converter.ConvertFromExcel(mExcelView, mReportName, vSubHeadings, vDescription, mParameters.StartDate, mParameters.EndDate);
        }
        /// <summary>
        /// Returns the workbook as bytes from the same mExcelView that GetViewer converts.
        /// </summary>
        public byte[] GetBytes()
        {
            return mExcelView.GetAsStreamBytes();
        }

        #region Inner classes
        /// <summary>
        /// Turns report parameters into transaction lists. Each Get method loops over one lookup
        /// list (product types, levies, expense types or payment types), builds a WHERE fragment
        /// for each item and runs getTransactions for it in parallel. Items with no rows are
        /// dropped, and the rest are sorted by header, because ConcurrentBag returns them in no
        /// fixed order.
        /// </summary>
        public class DataHelper
        {
            /// <summary>
            /// Read by getTransactions on every row, including from inside parallel loops. The
            /// report changes it only between Get calls, never while one is running.
            /// </summary>
            public bool InvertAmounts { get; internal set; }
            private Parameters mParameters;
            private List<SdhProductType> mProductTypes;
            private List<GarletorExpenseType> mExpenseTypes;
            private List<LevyInfo> mLevies;
            private List<GarletorPaymentType> mPayments;

            public ConcurrentBag<int> TransactionIDs = new ConcurrentBag<int>();

            public DataHelper(Parameters pParameters)
            {
                mParameters = pParameters;

                // LINQ OrderBy is stable, so the second OrderBy makes Description the main sort
                // key and Name the tie-breaker. The Get methods re-sort their results by header
                // anyway.
                mProductTypes = SdhProductTypes.LoadAll().OrderBy(pt => pt.Name).OrderBy(pt => pt.Description).ToList();
                mExpenseTypes = GarletorExpenseTypes.LoadAll().OrderBy(pt => pt.Name).OrderBy(pt => pt.Description).ToList();
                mLevies = SdhLevies.LoadAll().OrderBy(pt => pt.mName).OrderBy(pt => pt.mDescription).ToList();
                mPayments = GarletorPaymentTypes.LoadAll().OrderBy(pt => pt.Name).OrderBy(pt => pt.Description).ToList();

                TransactionIDs = new ConcurrentBag<int>();
            }

            #region SQLs

            #region Headers
            /// <summary>
            /// One printed group: a header and its transactions. The constructor sums the excl.,
            /// tax and incl. amounts; a null or empty list leaves them at zero.
            /// </summary>
            public class SummaryTranItem
            {
                public string Header;

                public List<TranItem> Transactions;
                public decimal TotalExclTax, TotalTax, TotalInclTax, TotalDR, TotalCR;
                public double TotalTaxPerc;

                public SummaryTranItem(string pHeader, List<TranItem> pTransactions)
                {
                    Header = pHeader;

                    Transactions = pTransactions;

                    TotalExclTax =
                        TotalTax =
                            TotalInclTax = TotalDR = TotalCR = 0M;
                    TotalTaxPerc = 0;

                    if (Transactions != null && Transactions.Count > 0)
                    {
                        foreach (TranItem vItem in Transactions)
                        {
                            TotalExclTax += vItem.ExclTax;
                            TotalTax += vItem.Tax;
                            TotalInclTax += vItem.InclTax;
                        }
                    }
                }
            }
            #endregion Headers

            #region Transactions
            /// <summary>
            /// TranItem is a struct, so adding it to a list copies it. That lets getTransactions
            /// reuse one variable for every row.
            /// </summary>
            public struct TranItem
            {
                public bool Reversed;
                public string Product, ProductDescr, ReservationID;
                public DateTime EffectiveDate, BankDate, CaptureDate;
                public decimal ExclTax, Tax, InclTax;
                public double TaxPerc;
            }

            /// <summary>
            /// Runs one query and maps each row to a TranItem. pWhereStr is appended after the base
            /// WHERE condition, so it must start with " AND". It may name the tables SdTransactions
            /// and GarletorProducts in full, since they are rewritten to the aliases T and P. ID
            /// mode selects by recon or month-end ID, and date mode by a date window. Failures are
            /// rethrown with the same message, and the caller's Parallel.ForEach passes them on
            /// inside an AggregateException.
            /// </summary>
            private List<TranItem> getTransactions(string pWhereStr)
            {
                List<TranItem> vResultList = new List<TranItem>();

                string vSql = string.Empty;

                try
                {
                    // For example, "SdTransactions.CategoryID" becomes "T.CategoryID". Subquery
                    // tables such as SdReservations and SdPOSTerminals are untouched because their
                    // names do not contain these strings.
                    pWhereStr = pWhereStr.Replace("SdTransactions", "T")
                                            .Replace("GarletorProducts", "P");

                    if (mParameters.FromID > 0)
                    {
                        // Expands the range into an explicit IN list, so FromID 3 and ToID 5 give
                        // "3,4,5".
                        int vCount = mParameters.ToID - mParameters.FromID + 1;
                        int[] vSalesIDArray = Enumerable.Range(mParameters.FromID, vCount).ToArray();
                        string vSalesIDStr = string.Join(",", vSalesIDArray);

                        // Rows are taken if they were created in the range or reversed in it. The
                        // CASE keeps the sign for rows whose own ID is in the range and negates
                        // the rest. A transaction created before the range but reversed inside it
                        // therefore shows as a negative amount.
                        vSql = "SELECT T.Reversed_SalesReconID " +
                                ",P.Name " +
                                ",T.Comments " +
                                ",T.ReservationID " +
                                ",T.DateEffective " +
                                ",T.BankDate " +
                                ",T.DateCreated " +
                                ",ISNULL((CASE WHEN T.SalesReconID IN (" + vSalesIDStr + ") THEN T.Amount ELSE(T.Amount * -1) END), 0) AS Amount " +
                                ",ISNULL((CASE WHEN T.SalesReconID IN (" + vSalesIDStr + ") THEN T.Tax1 ELSE(T.Tax1 * -1) END), 0) AS Tax1 " +
                                ",ISNULL((CASE WHEN T.SalesReconID IN (" + vSalesIDStr + ") THEN T.Tax1Perc ELSE(T.Tax1Perc * -1) END), 0) AS Tax1Perc " +
                                ",T.TransactionID " +
                            "FROM SdTransactions AS T WITH (NOLOCK) " +
                            "LEFT OUTER JOIN GarletorProducts AS P WITH (NOLOCK) ON T.ProductID = P.ProductID " +
                            "WHERE " +
                            " (T.SalesReconID IN (" + vSalesIDStr + ") OR T.Reversed_SalesReconID IN (" + vSalesIDStr + "))";

                        // Month-end mode renames every SalesReconID reference, including the
                        // reversed column, to its MonthEndID equivalent.
                        if (!mParameters.IsDayEnd)
                            vSql = vSql.Replace("SalesReconID", "MonthEndID").Replace("Reversed_SalesReconID", "Reversed_MonthEndID");
                    }
                    else
                    {
                        // Date mode has no CASE, so reversed rows come back with their stored sign
                        // and are negated later in the read loop. Cancelled transactions are
                        // excluded here but not in ID mode.
                        vSql = "SELECT T.Reversed_SalesReconID " +
                                    ",P.Name " +
                                    ",T.Comments " +
                                    ",T.ReservationID " +
                                    ",T.DateEffective " +
                                    ",T.BankDate " +
                                    ",T.DateCreated " +
                                    ",ISNULL(T.Amount, 0) AS Amount " +
                                    ",ISNULL(T.Tax1, 0) AS Tax1 " +
                                    ",ISNULL(T.Tax1Perc, 0) AS Tax1Perc " +
                                "FROM SdTransactions AS T WITH (NOLOCK) " +
                                "LEFT OUTER JOIN GarletorProducts AS P WITH (NOLOCK) ON T.ProductID = P.ProductID " +
                                "WHERE ";

                        // With PayByEff false, payment rows are filtered by bank date with an
                        // exclusive upper bound, while all other rows use the effective date with
                        // an inclusive one.
                        if (mParameters.PayByEff)
                            vSql += " T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate";
                        else
                        {
                            vSql += " ((T.PaymentTypeID IS NULL and T.DateEffective >= @StartDate AND T.DateEffective <= @EndDate)";
                            vSql += " OR (T.PaymentTypeID IS NOT NULL and BankDate >= @StartDate and BankDate < @EndDate))";
                        }

                        vSql += " AND T.Cancel_TransactionID IS NULL";
                    }

                    vSql += pWhereStr;

                    // Sorting by product name, then description, then reservation newest first
                    // sets the row order inside each printed group.
                    vSql += " ORDER BY P.Name, P.Description, T.ReservationID DESC";

                    using (IDatabase vDatabase = DatabaseHandler.GetDatabaseHandler())
                    {

                        vDatabase.CreateCommand(vSql);

                        // Both parameters are bound in every mode; the ID-mode SQL just does not
                        // reference them.
                        vDatabase.AddParameter("@StartDate", DbType.DateTime, mParameters.StartDate.Date);
                        vDatabase.AddParameter("@EndDate", DbType.DateTime, mParameters.EndDate.ToEndOfDay());

                        using (DbDataReader vDataReader = vDatabase.ExecuteReader())
                        {
                            if (vDataReader.HasRows)
                            {
                                vResultList = new List<TranItem>();

                                // Declared once outside the loop. Every field is assigned again on
                                // each row, so no value carries over to the next row.
                                TranItem vResultItem = new TranItem();

                                while (vDataReader.Read())
                                {
                                    // Column 0 is the reversing recon or month-end ID, and any
                                    // positive value marks the row as reversed.
                                    vResultItem.Reversed = vDatabase.SQLGetId(vDataReader, 0) > 0;
                                    vResultItem.Product = vDatabase.SQLGetString(vDataReader, 1);
                                    vResultItem.ProductDescr = vDatabase.SQLGetString(vDataReader, 2);

                                    // A missing or non-positive reservation ID becomes an empty
                                    // Folio cell.
                                    vResultItem.ReservationID = vDatabase.SQLGetId(vDataReader, 3) > 0 ?
                                        vDatabase.SQLGetId(vDataReader, 3).ToString() : "";

                                    vResultItem.EffectiveDate = vDatabase.SQLGetDateTime(vDataReader, 4);
                                    vResultItem.BankDate = vDatabase.SQLGetDateTime(vDataReader, 5);
                                    vResultItem.CaptureDate = vDatabase.SQLGetDateTime(vDataReader, 6);

                                    // Amount is treated as tax-inclusive, and excl. tax is derived
                                    // from it: 115.00 with tax 15.00 gives 100.00.
                                    vResultItem.InclTax = vDatabase.SQLGetDecimal(vDataReader, 7);
                                    vResultItem.Tax = vDatabase.SQLGetDecimal(vDataReader, 8);
                                    // TaxPerc is not negated in the block below, but in ID mode
                                    // the query's CASE may already have negated it.
                                    vResultItem.TaxPerc = Utils.SQLGetDouble(vDataReader[9]);

                                    vResultItem.ExclTax = vResultItem.InclTax - vResultItem.Tax;

                                    // InvertAmounts or Reversed negates the amounts once. When
                                    // both are true the result is still negated only once. In ID
                                    // mode the query's CASE has already negated the reversals.
                                    if (InvertAmounts || (vResultItem.Reversed && mParameters.FromID <= 0))
                                    {
                                        vResultItem.InclTax = -vResultItem.InclTax;
                                        vResultItem.Tax = -vResultItem.Tax;
                                        vResultItem.ExclTax = -vResultItem.ExclTax;
                                    }

                                    vResultList.Add(vResultItem);
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
                return vResultList;
            }
            #endregion Transactions

            #region Sections
            /// <summary>
            /// Runs one query per product type whose kind matches the section: accommodation types
            /// for Accommodation, conference types for Conference. A transaction belongs to a type
            /// through its CategoryID when that is set, otherwise through its product's
            /// ProductTypeID. Callers pass only Accommodation and Conference.
            /// </summary>
            internal List<SummaryTranItem> GetRoomSales(DepartmentSection pSection)
            {
                var vSales = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mProductTypes, (PT) =>
               {
                   #region SQL
                   string vWhereStr = string.Empty;

                   switch (pSection)
                   {
                       case DepartmentSection.Accommodation:
                           if (PT.ProductTypeType != ProductTypeTypes.Accommodation)
                               return;

                           vWhereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))" +
                                                " OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))";
                           break;
                       case DepartmentSection.Conference:
                           if (PT.ProductTypeType != ProductTypeTypes.Conference)
                               return;

                           vWhereStr = " AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))" +
                                                " OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))";
                           break;
                   }
                   #endregion

                   List<TranItem> vAllTrans = getTransactions(vWhereStr);

                   if (vAllTrans != null && vAllTrans.Count > 0)
                   {
                       SummaryTranItem vSaleItem = new SummaryTranItem(PT.Name, vAllTrans);
                       vSales.Add(vSaleItem);
                   }
               });

                // ConcurrentBag has no order, so the results are sorted by header to keep the
                // sheet layout the same from run to run.
                return vSales.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Covers extras product types only, with one query each. It returns null rather than
            /// an empty list when the given POS unit cannot be filtered, meaning a revenue group of
            /// zero or less or an empty terminal number. The print helpers treat null the same as
            /// an empty list.
            /// </summary>
            internal List<SummaryTranItem> GetExtras(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false, bool pPostedFromPOS = false)
            {
                var vExtras = new ConcurrentBag<SummaryTranItem>();

                if (pPosTerminal != null)
                {
                    if (pUseRevGroup)
                    {
                        if (pPosTerminal.RevGroup <= 0)
                            return null;
                    }
                    else if (string.IsNullOrEmpty(pPosTerminal.TermNo))
                        return null;
                }

                Parallel.ForEach(mProductTypes, (PT) =>
                 {
                     if (PT.ProductTypeType != ProductTypeTypes.Extras)
                         return;

                     #region SQL
                     string vWhereStr = string.Empty;

                     switch (pSection)
                     {
                         case DepartmentSection.Accommodation:
                         case DepartmentSection.Conference:
                             {
                                 // Accommodation takes rows transferred from reservations that are
                                 // neither conferences nor conference rooms; Conference takes rows
                                 // from reservations that are either. Product 3 is excluded here
                                 // because GetCancellationFees reports it.
                                 bool vIsConference = pSection == DepartmentSection.Conference;

                                 vWhereStr = " AND SdTransactions.TransferedFrom_ReservationID IN " +
                                     "(SELECT R.ReservationID FROM SdReservations R WHERE (R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + " " +
                                         (vIsConference ? ("OR" + " R.IsConfRoom=") : ("AND" + " R.IsConfRoom=")) + DatabaseHandler.SQLBoolean(vIsConference) + ")) " +
                                     (" AND SdTransactions.ProductID<>" + 3) +
                                     (" AND SdTransactions.PosTabID IS NULL ") +
                                     (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + ")) ") +
                                     (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))");
                             }
                             break;
                         case DepartmentSection.Debtors:
                             // Debtors rows are account postings with no reservation and no POS
                             // tab.
                             vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NULL" +
                                 (" AND SdTransactions.ProductID<>" + 3) +
                                 (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))") +
                                 (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))");
                             break;
                         case DepartmentSection.POS:
                             vWhereStr = " AND SdTransactions.PosTabID IS NOT NULL" +
                                 (" AND SdTransactions.ProductID<>" + 3) +
                                 (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID =" + PT.ProductTypeID + ")) ") +
                                 (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID =" + PT.ProductTypeID + ")))");

                             // POS rows are split by whether they were charged to a reservation or
                             // account (posted) or not (casual).
                             if (pPostedFromPOS)
                                 vWhereStr += " AND (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)";
                             else
                                 vWhereStr += " AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL)";
                             break;
                     }

                     if (pPosTerminal != null)
                     {
                         // Group mode matches rows whose POSTerminalIds is a terminal in the
                         // group, falling back to TerminalID when POSTerminalIds is null. Terminal
                         // mode matches POSTerminalIDs to this terminal's number.
                         if (pUseRevGroup) //use rev Group
                         {
                             vWhereStr += " AND ((SdTransactions.POSTerminalIds IS NULL AND SdTransactions.TerminalID IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))" +
                                 " OR (SdTransactions.POSTerminalIds IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))) ";
                         }
                         else
                             vWhereStr += " AND POSTerminalIDs=" + pPosTerminal.TermNo.SQLString();
                     }
                     #endregion

                     var vAllTrans = getTransactions(vWhereStr);

                     if (vAllTrans != null && vAllTrans.Count > 0)
                     {
                         SummaryTranItem vExtraItem = new SummaryTranItem(PT.Name, vAllTrans);

                         vExtras.Add(vExtraItem);
                     }
                 });

                return vExtras.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Returns extras rows with ConsumedIndicator set, one query per product type.
            /// Accommodation and Conference test only the reservation's IsConference flag, unlike
            /// GetExtras, which also checks IsConfRoom. Debtors needs an account, a POS tab and no
            /// reservation. Callers pass only department sections.
            /// </summary>
            internal List<SummaryTranItem> GetSwoppedInPOS(DepartmentSection pSection, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
            {
                var vSwoppedTrans = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mProductTypes, (PT) =>
                {
                    if (PT.ProductTypeType != ProductTypeTypes.Extras)
                        return;

                    #region SQL

                    string vWhereStr = string.Empty;

                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool vIsConference = pSection == DepartmentSection.Conference;

                            vWhereStr = " AND SdTransactions.ReservationID IN" +
                                            "(SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ")" +
                                            (" AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) + " ") +
                                            (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))") +
                                            (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))");
                            break;
                        case DepartmentSection.Debtors:
                            vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NOT NULL" +
                                            (" AND SdTransactions.ConsumedIndicator=" + DatabaseHandler.SQLBoolean(true) + " ") +
                                            (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))") +
                                            (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))");
                            break;
                    }

                    if (pPosTerminal != null)
                    {
                        if (pUseRevGroup) //use rev Group
                        {
                            vWhereStr += " AND ((SdTransactions.POSTerminalIds IS NULL AND SdTransactions.TerminalID IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))" +
                                " OR (SdTransactions.POSTerminalIds IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))) ";
                        }
                        else
                            vWhereStr += " AND POSTerminalIDs=" + pPosTerminal.TermNo.SQLString();
                    }

                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vSwopped = new SummaryTranItem(PT.Name, vAllTrans);
                        vSwoppedTrans.Add(vSwopped);
                    }
                });

                return vSwoppedTrans.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Returns POS sales charged to a department: rows with a POS tab and either a
            /// reservation (Accommodation, Conference) or an account without a reservation
            /// (Debtors). Product 3 is excluded. Callers pass only department sections.
            /// </summary>
            internal List<SummaryTranItem> GetPosSalesPostedTo(DepartmentSection pSection, SdhTerminal pPosTerminal, bool pUseRevGroup)
            {
                var vSalesPostedTo = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mProductTypes, (PT) =>
               {
                   if (PT.ProductTypeType != ProductTypeTypes.Extras)
                       return;

                   #region SQL

                   string vWhereStr = string.Empty;

                   switch (pSection)
                   {
                       case DepartmentSection.Accommodation:
                       case DepartmentSection.Conference:
                           bool vIsConference = pSection == DepartmentSection.Conference;

                           vWhereStr = " AND SdTransactions.ReservationID IN" +
                                           "(SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ")" +
                                               " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.PosTabID IS NOT NULL" +
                                               (" AND SdTransactions.ProductID<>" + 3) +
                                               (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))") +
                                               (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")") +
                                               " AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";
                           break;
                       case DepartmentSection.Debtors:
                           vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NOT NULL" +
                                           (" AND SdTransactions.ProductID<>" + 3) +
                                           (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))") +
                                           (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")") +
                                           " AND ConsumedIndicator = " + DatabaseHandler.SQLBoolean(false) + "))";

                           break;
                   }

                   if (pPosTerminal != null)
                   {
                       if (pUseRevGroup) //use rev Group
                       {
                           vWhereStr += " AND ((SdTransactions.POSTerminalIds IS NULL AND SdTransactions.TerminalID IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))" +
                               " OR (SdTransactions.POSTerminalIds IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))) ";
                       }
                       else
                           vWhereStr += " AND POSTerminalIDs=" + pPosTerminal.TermNo.SQLString();
                   }

                   #endregion

                   List<TranItem> vAllTrans = getTransactions(vWhereStr);

                   if (vAllTrans != null && vAllTrans.Count > 0)
                   {
                       SummaryTranItem vSalesPosted = new SummaryTranItem(PT.Name, vAllTrans);
                       vSalesPostedTo.Add(vSalesPosted);
                   }
               });

                return vSalesPostedTo.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// One query per levy, matched by LevyID. Accommodation and Conference take non-POS
            /// reservation rows by IsConference. Debtors takes account rows with no reservation or
            /// POS tab. POS splits posted and casual rows as GetExtras does. It returns null for a
            /// POS unit that cannot be filtered.
            /// </summary>
            internal List<SummaryTranItem> GetLevies(DepartmentSection pSection, SdhTerminal pPosTerminal, bool pUseRevGroup, bool pPostedFromPOS = false)
            {
                var vLevies = new ConcurrentBag<SummaryTranItem>();

                if (pPosTerminal != null)
                {
                    if (pUseRevGroup)
                    {
                        if (pPosTerminal.RevGroup <= 0)
                            return null;
                    }
                    else if (string.IsNullOrEmpty(pPosTerminal.TermNo))
                        return null;
                }

                Parallel.ForEach(mLevies, (L) =>
                {
                    #region SQL
                    string vWhereStr = string.Empty;

                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool vIsConference = pSection == DepartmentSection.Conference;

                            vWhereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID" +
                                            " IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ")" +
                                            " AND SdTransactions.LevyID IS NOT NULL" +
                                            (" AND SdTransactions.LevyID = " + L.mLevyID);
                            break;
                        case DepartmentSection.Debtors:
                            vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NULL AND SdTransactions.LevyID IS NOT NULL" +
                                (" AND SdTransactions.LevyID = " + L.mLevyID);
                            break;
                        case DepartmentSection.POS:
                            vWhereStr = " AND SdTransactions.PosTabID IS NOT NULL AND SdTransactions.LevyID IS NOT NULL" +
                                (" AND SdTransactions.LevyID = " + L.mLevyID);

                            if (pPostedFromPOS)
                                vWhereStr += " AND (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)";
                            else
                                vWhereStr += " AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL)";
                            break;
                    }

                    if (pPosTerminal != null)
                    {
                        if (pUseRevGroup) //use rev Group
                        {
                            vWhereStr += " AND ((SdTransactions.POSTerminalIds IS NULL AND SdTransactions.TerminalID IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))" +
                                " OR (SdTransactions.POSTerminalIds IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))) ";
                        }
                        else
                            vWhereStr += " AND POSTerminalIDs=" + pPosTerminal.TermNo.SQLString();
                    }
                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vLevy = new SummaryTranItem(L.mName, vAllTrans);

                        vLevies.Add(vLevy);
                    }
                });

                return vLevies.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// A single query rather than one per type: product 3 rows for the section, headed with
            /// that product's name. It returns at most one item, so no sorting is needed.
            /// </summary>
            internal List<SummaryTranItem> GetCancellationFees(DepartmentSection pSection)
            {
                var vCancellationFees = new ConcurrentBag<SummaryTranItem>();

                #region SQL
                string vWhereStr = string.Empty;

                switch (pSection)
                {
                    case DepartmentSection.Accommodation:
                    case DepartmentSection.Conference:
                        vWhereStr = " AND SdTransactions.PosTabID IS NULL AND SdTransactions.ReservationID" +
                                    " IN (SELECT R.ReservationID from SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(pSection == DepartmentSection.Conference) + ")" +
                                    " AND SdTransactions.ProductID=" + 3;
                        break;
                    case DepartmentSection.Debtors:
                        vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NULL" +
                                    " AND SdTransactions.ProductID=" + 3;
                        break;
                }
                #endregion

                List<TranItem> vAllTrans = getTransactions(vWhereStr);

                if (vAllTrans != null && vAllTrans.Count > 0)
                {
                    SummaryTranItem vCancelFee = new SummaryTranItem(SdhProducts.GetProductName(3), vAllTrans);

                    vCancellationFees.Add(vCancelFee);
                }

                return vCancellationFees.ToList();
            }

            /// <summary>
            /// One query per expense type, skipping refund types, which GetRefunds reports. A
            /// positive pExpenseTypeID keeps only that type. Zero or less keeps every other type
            /// except the listed IDs. pPostedTo picks rows with a POS tab (posted from POS) or
            /// without one; for POS it picks rows with or without a reservation or account.
            /// </summary>
            internal List<SummaryTranItem> GetExpenses(DepartmentSection pSection, bool pPostedTo, int pExpenseTypeID, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
            {
                var Expenses = new ConcurrentBag<SummaryTranItem>();

                if (pPosTerminal != null)
                {
                    if (pUseRevGroup)
                    {
                        if (pPosTerminal.RevGroup <= 0)
                            return null;
                    }
                    else if (string.IsNullOrEmpty(pPosTerminal.TermNo))
                        return null;
                }

                Parallel.ForEach(mExpenseTypes, (E) =>
                {
                    // Refund-flagged types are left to GetRefunds, so the same rows do not appear
                    // both as expenses and as refunds.
                    if (E.ShowAsRefund)
                        return;

                    if (pExpenseTypeID > 0)
                    {
                        if (E.ExpenseTypeID != pExpenseTypeID)
                            return;
                    }
                    else if (new List<int> { 26, 6, 12, 10, 11, 7 }.Contains(E.ExpenseTypeID))
                        return;

                    #region SQL
                    string vWhereStr = string.Empty;

                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool vIsConference = pSection == DepartmentSection.Conference;

                            if (pPostedTo)
                                vWhereStr = " AND SdTransactions.ReservationID" +
                                                " IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ") " +
                                                " AND SdTransactions.PosTabID IS NOT NULL" +
                                                (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            else
                                vWhereStr = " AND SdTransactions.ReservationID" +
                                                " IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ") " +
                                                " AND SdTransactions.PosTabID IS NULL" +
                                                (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            break;
                        case DepartmentSection.Debtors:
                            if (pPostedTo)
                                vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NOT NULL" +
                                 (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            else
                                vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NULL" +
                                (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            break;
                        case DepartmentSection.POS:
                            if (pPostedTo)
                                vWhereStr = " AND SdTransactions.PosTabID IS NOT NULL AND (SdTransactions.ReservationID IS NOT NULL OR SdTransactions.AccountID IS NOT NULL)" +
                                (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            else
                                vWhereStr = " AND SdTransactions.PosTabID IS NOT NULL AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL)" +
                                (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            break;
                    }

                    if (pPosTerminal != null)
                    {
                        if (pUseRevGroup) //use rev Group
                        {
                            vWhereStr += " AND ((SdTransactions.POSTerminalIds IS NULL AND SdTransactions.TerminalID IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))" +
                                " OR (SdTransactions.POSTerminalIds IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))) ";
                        }
                        else
                            vWhereStr += " AND POSTerminalIDs=" + pPosTerminal.TermNo.SQLString();
                    }
                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vSaleItem = new SummaryTranItem(E.Name, vAllTrans);

                        Expenses.Add(vSaleItem);
                    }
                });

                return Expenses.ToList().OrderBy(s => s.Header).ToList();
            }
            /// <summary>
            /// One query per payment type; a positive pPaymentTypeID keeps only that type. The
            /// section filters follow GetExpenses: department rows with or without a POS tab, and
            /// POS rows split by whether a reservation or account is attached.
            /// </summary>
            internal List<SummaryTranItem> GetPayments(DepartmentSection pSection, bool pPostedTo, int pPaymentTypeID, SdhTerminal pPosTerminal = null, bool pUseRevGroup = false)
            {
                var Payments = new ConcurrentBag<SummaryTranItem>();

                if (pPosTerminal != null)
                {
                    if (pUseRevGroup)
                    {
                        if (pPosTerminal.RevGroup <= 0)
                            return null;
                    }
                    else if (string.IsNullOrEmpty(pPosTerminal.TermNo))
                        return null;
                }

                Parallel.ForEach(mPayments, (P) =>
                 {
                     if (pPaymentTypeID > 0 && P.PaymentTypeID != pPaymentTypeID)
                         return;

                     #region SQL
                     string vWhereStr = string.Empty;

                     switch (pSection)
                     {
                         case DepartmentSection.Accommodation:
                         case DepartmentSection.Conference:
                             bool vIsConference = pSection == DepartmentSection.Conference;

                             if (pPostedTo)
                                 vWhereStr = " AND SdTransactions.ReservationID" +
                                                 " IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ") " +
                                                 " AND SdTransactions.PosTabID IS NOT NULL" +
                                                 (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);
                             else
                                 vWhereStr = " AND SdTransactions.ReservationID" +
                                                 " IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ") " +
                                                 " AND SdTransactions.PosTabID IS NULL" +
                                                 (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);
                             break;
                         case DepartmentSection.Debtors:
                             if (pPostedTo)
                                 vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NOT NULL" +
                                 (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);
                             else
                                 vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NULL" +
                                     (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);
                             break;
                         case DepartmentSection.POS:
                             if (pPostedTo)
                                 vWhereStr = " AND SdTransactions.PosTabID IS NOT NULL AND (SdTransactions.AccountID IS NOT NULL OR SdTransactions.ReservationID IS NOT NULL)" +
                                     (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);
                             else
                                 vWhereStr = " AND SdTransactions.PosTabID IS NOT NULL AND (SdTransactions.AccountID IS NULL AND SdTransactions.ReservationID IS NULL)" +
                                     (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);
                             break;
                     }

                     if (pPosTerminal != null)
                     {
                         if (pUseRevGroup) //use rev Group
                         {
                             vWhereStr += " AND ((SdTransactions.POSTerminalIds IS NULL AND SdTransactions.TerminalID IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))" +
                                 " OR (SdTransactions.POSTerminalIds IN (SELECT TerminalNo FROM SdPOSTerminals (NOLOCK) WHERE RevGroup = " + pPosTerminal.RevGroup + "))) ";
                         }
                         else
                             vWhereStr += " AND POSTerminalIDs=" + pPosTerminal.TermNo.SQLString();
                     }
                     #endregion

                     List<TranItem> vAllTrans = getTransactions(vWhereStr);

                     if (vAllTrans != null && vAllTrans.Count > 0)
                     {
                         SummaryTranItem vSaleItem = new SummaryTranItem(P.Name, vAllTrans);

                         Payments.Add(vSaleItem);
                     }
                 });

                return Payments.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Refunds are the expense types flagged ShowAsRefund, which is exactly the set
            /// GetExpenses skips. Only non-POS department rows are queried, and only printSection
            /// calls this.
            /// </summary>
            internal List<SummaryTranItem> GetRefunds(DepartmentSection pSection)
            {
                var Refunds = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mExpenseTypes, (E) =>
                {
                    if (!E.ShowAsRefund)
                        return;

                    #region SQL
                    string vWhereStr = string.Empty;

                    switch (pSection)
                    {
                        case DepartmentSection.Accommodation:
                        case DepartmentSection.Conference:
                            bool vIsConference = pSection == DepartmentSection.Conference;

                            vWhereStr = " AND SdTransactions.ReservationID" +
                                            " IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsConference=" + DatabaseHandler.SQLBoolean(vIsConference) + ")" +
                                            " AND SdTransactions.PosTabID IS NULL" +
                                            (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            break;
                        case DepartmentSection.Debtors:
                            vWhereStr = " AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND SdTransactions.PosTabID IS NULL" +
                                (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                            break;
                    }
                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vSaleItem = new SummaryTranItem(E.Name, vAllTrans);

                        Refunds.Add(vSaleItem);
                    }
                });

                return Refunds.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Returns rows tied to no reservation, account or POS tab, one query per extras
            /// product type, excluding product 3.
            /// </summary>
            internal List<SummaryTranItem> GetOtherExtras()
            {
                var Extras = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mProductTypes, (PT) =>
                {
                    if (PT.ProductTypeType != ProductTypeTypes.Extras)
                        return;

                    #region SQL
                    string vWhereStr = " AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL AND SdTransactions.PosTabID IS NULL)" +
                                                    (" AND SdTransactions.ProductID<>" + 3) +
                                                    (" AND (((SdTransactions.CategoryID IS NULL) AND (GarletorProducts.ProductTypeID = " + PT.ProductTypeID + "))") +
                                                    (" OR ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = " + PT.ProductTypeID + ")))");
                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vExtraItem = new SummaryTranItem(PT.Name, vAllTrans);

                        Extras.Add(vExtraItem);
                    }
                });

                return Extras.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Uses the same unattached-row filter, one query per levy.
            /// </summary>
            internal List<SummaryTranItem> GetOtherLevies()
            {
                var vLevies = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mLevies, (L) =>
                {
                    #region SQL
                    string vWhereStr = " AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL AND SdTransactions.PosTabID IS NULL) AND SdTransactions.LevyID IS NOT NULL" +
                                            (" AND SdTransactions.LevyID = " + L.mLevyID);
                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vLevy = new SummaryTranItem(L.mName, vAllTrans);

                        vLevies.Add(vLevy);
                    }
                });

                return vLevies.ToList().OrderBy(s => s.Header).ToList();
            }

            /// <summary>
            /// Returns unattached rows per non-refund expense type. Unlike GetExpenses with -1, no
            /// type IDs are excluded, so gratuities and commissions fall into this one list.
            /// </summary>
            internal List<SummaryTranItem> GetOtherExpenses()
            {
                var Expenses = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mExpenseTypes, (E) =>
                {
                    if (E.ShowAsRefund)
                        return;

                    #region SQL
                    string vWhereStr = " AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL AND SdTransactions.PosTabID IS NULL)" +
                                            (" AND SdTransactions.ExpenseTypeID=" + E.ExpenseTypeID);
                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vSaleItem = new SummaryTranItem(E.Name, vAllTrans);

                        Expenses.Add(vSaleItem);
                    }
                });

                return Expenses.ToList().OrderBy(s => s.Header).ToList();
            }
            /// <summary>
            /// Returns unattached rows per payment type, with every payment type included.
            /// </summary>
            internal List<SummaryTranItem> GetOtherPayments()
            {
                var Payments = new ConcurrentBag<SummaryTranItem>();

                Parallel.ForEach(mPayments, (P) =>
                {
                    #region SQL
                    string vWhereStr = " AND (SdTransactions.ReservationID IS NULL AND SdTransactions.AccountID IS NULL AND SdTransactions.PosTabID IS NULL)" +
                        (" AND SdTransactions.PaymentTypeID = " + P.PaymentTypeID);

                    #endregion

                    List<TranItem> vAllTrans = getTransactions(vWhereStr);

                    if (vAllTrans != null && vAllTrans.Count > 0)
                    {
                        SummaryTranItem vSaleItem = new SummaryTranItem(P.Name, vAllTrans);

                        Payments.Add(vSaleItem);
                    }
                });

                return Payments.ToList().OrderBy(s => s.Header).ToList();
            }
            #endregion Sections
            #endregion
        }
        #endregion
    }
}
