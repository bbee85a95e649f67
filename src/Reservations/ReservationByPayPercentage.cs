/*
 * Builds a payment-percentage spreadsheet report for reservations that fall inside a date range
 * and converts it into a Report. The method first writes a bold header row, recording the column
 * numbers of the money columns as it goes. It then runs one parameterised SQL query and writes one
 * sheet row per reservation, with a per-row Excel formula giving the share paid. A bold totals row
 * sums the money columns and computes an overall percentage. The conference flag controls both an
 * extra column and a query filter, and every column index used in the formulas depends on it.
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
    /// This is the class that carries out all the functionality of the Payment Percentage Report from the Reservation Area
    /// </summary>
    public class ReservationByPayPercentage
    {
        /// <summary>
        /// ClosedXML here is the project's own sheet wrapper; the type name only matches the
        /// library's. mRow starts again on each call's fresh sheet.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// mCol is a 1-based column cursor that each header and data write advances with mCol++.
        /// Both cursors are reset inside each report call, so they carry nothing from one call to
        /// the next.
        /// </summary>
        private int mCol, mRow;

        /// <summary>
        /// Lists reservations arriving on or after pStartDate and departing on or before pEndDate,
        /// with accommodation, optional conference charge, payments and the share paid.
        /// pInclConfRes adds a conference column and keeps conference reservations in the query.
        /// </summary>
        public Report ReservationByPayPercentageReport(System.DateTime pStartDate, DateTime pEndDate, bool pInclConfRes)
        {
            // The first filter line acts as the report title and the second as its description;
            // both go to ConvertFromExcel at the end.
            List<string> mFilter = new List<string>();
            string mReportName;

            mReportName = "Payment Percentage";
            mFilter.Add("Payment Percentage");
            mFilter.Add("This report lists all reservations with payment percentage dates specified by the user.");


            // A new sheet is created on every call, replacing any sheet left from an earlier call.
            mExcelView = new ClosedXML("Payment Percentage");
            // StartRow and FinalRow bound the data rows that the totals formulas sum. The index
            // variables hold the column numbers of the money columns so the percentage formulas
            // can reference them. indexTotConfCharge stays 0 when the conference column is omitted
            // and is read only when pInclConfRes is true.
            int StartRow = 0;
            int FinalRow = 0;
            int indexTotAccommCharge = 0;
            int indexTotConfCharge = 0;
            int indexTotPayment = 0;
            string strPayment = "";
            string strConfAccomm = "";


            try
            {
                mExcelView.setPageOrientation(false);
                //setup report header
                //Titles

                mCol = 1;
                // The header goes on row 1 of each call's fresh sheet.
                mRow = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Folio"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Room"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 10);
                mExcelView.setCellValue(mRow, mCol, "Room Type"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColFormatText(mCol);
                mExcelView.setCellValue(mRow, mCol, "Booked By"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Pay Responsebility"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 20);
                mExcelView.setCellValue(mRow, mCol, "Guest"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Group"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 12);
                mExcelView.setCellValue(mRow, mCol, "Number of rooms"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 15);
                mExcelView.setCellValue(mRow, mCol, "Created"); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol, "Arrival"); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol, "Departure"); mExcelView.setColFormat(mCol, "dd/MM/yyyy"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 8);
                mExcelView.setCellValue(mRow, mCol, "Pax"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                // Accom Charge always lands in column 13, because twelve fixed columns precede it.
                // The totals row further down depends on this position.
                indexTotAccommCharge = mCol;
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, "Accom Charge"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
                //Add conf charge column
                if (pInclConfRes)
                {
                    // Conference Charge takes column 14 only when requested, so every later column
                    // shifts right by one.
                    indexTotConfCharge = mCol;
                    mExcelView.setColWidth(mCol, 13);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, "Conference Charge"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);
                }
                // Payment is column 14 without the conference column and column 15 with it.
                indexTotPayment = mCol;
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                mExcelView.setColWidth(mCol, 13);
                mExcelView.setCellValue(mRow, mCol, "Payment"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 10);
                // The percent format displays a fraction such as 0.5 as 50.00%, so the formulas
                // produce fractions rather than multiplying by 100.
                mExcelView.setColFormat(mCol, "0.00%");
                mExcelView.setCellValue(mRow, mCol, "Payment %"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                mExcelView.setColWidth(mCol, 30);
                mExcelView.setCellValue(mRow, mCol, "Remarks"); mExcelView.setColAlignment(mCol++, HorizontalAlignment.Left);

                // Data rows start on row 2, column 1.
                mCol = 1;
                mRow++;

                //build statement to pull data
                StringBuilder sb = new StringBuilder();
                //select
                sb.Append(" SELECT SdReservations.ReservationID");
                // The order of this select list fixes the dr[] indexes read below: 0 folio, 1
                // room, 2 room type, 3 booked by, 4 pay responsibility, 5 guest, 6 group, 7 rooms,
                // 8 to 10 dates, 11 pax, 12 accommodation, 13 conference, 14 payments, 15 remarks.
                // Inserting or moving a column here shifts every later index.
                sb.Append(",GarletorProducts.Name");
                // Conference reservations show their group name in the Room Type column instead of
                // the product type description.
                sb.Append(",case when SdReservations.IsConference = 1 then SdReservations.GroupName else GarletorProductTypes.Description end");
                // Booked By is the name of the Other_AccountID account, or '< Guest >' when no
                // account matches. Pay Responsibility below does the same with Agent_AccountID.
                sb.Append(",ISNULL((SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Other_AccountID), '< Guest >')");
                sb.Append(",ISNULL((SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdReservations.Agent_AccountID),  '< Guest >')");
                sb.Append(",C1.FirstName + ' ' + C1.LastName");
                sb.Append(",SdReservations.GroupName");
                // A group's charge-master row (its own ReservationID equals Group_ReservationID)
                // reports the number of reservations in the group. Every other row reports 1.
                sb.Append(",case when (SdReservations.Group_ReservationID = SdReservations.ReservationID AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + ") then (SELECT COUNT (*) FROM SdReservations R (NOLOCK) WHERE R.Group_ReservationID = SdReservations.ReservationID) else 1 end ");
                sb.Append(",SdReservations.DateCreated");
                sb.Append(",SdReservations.DateArrival");
                sb.Append(",SdReservations.DateDepart");
                // For a charge master that has a group ID, Pax sums adults and all three child
                // counts across every reservation in that group. Otherwise it uses the row's own
                // counts.
                sb.Append(",(CASE WHEN SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.Group_ReservationID IS NOT NULL THEN (SELECT SUM(X.Adults + X.Child1 + X.Child2 + X.Child3) FROM " + GarletorCache.GetSharedTableName("SdReservations") + " X WHERE X.Group_ReservationID = SdReservations.Group_ReservationID ) ELSE   (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3) END)");
                // The accommodation charge sums non-payment, non-expense, uncancelled transactions
                // whose product type is of the Accom kind, plus any levy transactions. ISNULL
                // turns "no transactions" into 0.
                sb.Append(",isnull((SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID = SdReservations.ReservationID AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.ExpenseTypeID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND (((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType = " + (int)GarletorEnums.ProductTypeType.Accom + ")) OR SdTransactions.LevyID IS NOT NULL)),0)");
                // This column uses the same filters as the accommodation charge but matches
                // product types whose ProductTypeType is 2. It is read as dr[13].
                sb.Append(",isnull((SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID = SdReservations.ReservationID AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.ExpenseTypeID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL AND((SELECT GarletorProducts.ProductTypeID FROM GarletorProducts(NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) IN (SELECT GarletorProductTypes.ProductTypeID FROM GarletorProductTypes(NOLOCK) WHERE GarletorProductTypes.ProductTypeType = 2))),0)");
                // Payments are the uncancelled transactions that carry a payment type.
                sb.Append(", isnull((SELECT SUM(SdTransactions.Amount) FROM SdTransactions (NOLOCK) WHERE SdTransactions.ReservationID = SdReservations.ReservationID AND SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.Cancel_TransactionID IS NULL),0)");
                sb.Append(",SdReservations.Remarks");
                //from
                sb.Append(" FROM SdReservations (NOLOCK)");
                // The inner join drops reservations without a matching contact. The left joins
                // below keep reservations that have no product, which leaves room and type empty.
                sb.Append(" INNER JOIN " + GarletorCache.GetSharedTableName("SdContacts") + " C1 (NOLOCK) ON C1.ContactID = SdReservations.ContactID");
                sb.Append(" LEFT JOIN GarletorProducts (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID");
                sb.Append(" LEFT JOIN GarletorProductTypes (NOLOCK) ON GarletorProducts.ProductTypeID = GarletorProductTypes.ProductTypeID");
                //where
                sb.Append(" WHERE SdReservations.DateArrival >= @StartDate AND SdReservations.DateDepart <= @EndDate AND SdReservations.IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND SdReservations.IsConfRoom = " + DatabaseHandler.SQLBoolean(false) + " AND C1.Lastname != 'Out of Service' ");
                //group reservations
                sb.Append(" AND ((SdReservations.Group_ReservationID IS NULL OR (SdReservations.ReservationID = SdReservations.Group_ReservationID AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(true) + ")) OR (SdReservations.Group_ReservationID IS NULL OR (SdReservations.Group_ReservationID IS NOT NULL AND SdReservations.ChargeMaster = " + DatabaseHandler.SQLBoolean(false) + ")))");

                //central reservations
                sb.Append(" AND (SdReservations.Conf_ReservationID IS NULL OR SdReservations.Group_ReservationID IS NULL OR SdReservations.ReservationID = SdReservations.Group_ReservationID)");

                // Without the flag, conference reservations are filtered out. With it, they stay
                // in the result and their conference charge is written.
                if (!pInclConfRes)
                {
                    sb.Append(" AND SdReservations.IsConference = " + DatabaseHandler.SQLBoolean(false));
                }
                // Rows come out in folio order.
                sb.Append(" ORDER BY SdReservations.ReservationID");
                //Init parameters for statement
                List<DBParam> lstParams = new List<DBParam>();

                // Both dates are bound as DateTime parameters under the names used in the WHERE
                // clause.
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

                // When no table comes back, the sheet keeps only its header row and no totals row
                // is written.
                DataTable dt = HelperClass.GetDataSetTable(HelperClass.GetDataSet(sb.ToString(), lstParams));
                if (dt != null)
                {
                    // StartRow is row 2, the first data row.
                    StartRow = mRow;
                    foreach (DataRow dr in dt.Rows)
                    {
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetId(dr[0])); //Folio
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[1])); //Room Name
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[2])); //Category Name
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[3])); //Booked By
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[4])); //Pay Responsibility
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[5])); //Contact Name
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[6])); //Group Name
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[7])); //Rooms
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[8])); //Creation 
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[9])); //Arrival
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[10])); //Departure 
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[11])); //Adults + Children
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[12])); //Accomodation charge
                        // dr[13] is always selected but written only when the header has a
                        // conference column, which keeps data aligned with the titles.
                        if (pInclConfRes)
                            mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[13])); //Conference charge

                        //Total Payment
                        decimal TotalPayment = SBase.Utils.SQLObjectGetDecimal(dr[14]);
                        // A zero payment is written as the text "0.00"; any other amount is
                        // written as the decimal's string form.
                        mExcelView.setCellValue(mRow, mCol++, TotalPayment == 0 ? "0.00" : TotalPayment.ToString());
                        //Percentage calculations
                        strPayment = mExcelView.getCellName(mRow, indexTotPayment);
                        strConfAccomm = mExcelView.getCellName(mRow, indexTotAccommCharge);
                        if (pInclConfRes)
                        { strConfAccomm = "(" + mExcelView.getCellName(mRow, indexTotConfCharge) + "+" + mExcelView.getCellName(mRow, indexTotAccommCharge) + ")"; }
                        // The outer IFs return 0 when the payment or the charge is 0. This keeps a
                        // division error out of the cell.
                        string Formula = "=IF(" + "SUM(" + strPayment + " = 0),0, IF(SUM(" + strConfAccomm + " = 0),0,SUM((" + (strPayment + " / " + strConfAccomm) + ") * -1)))";
                        mExcelView.setCellFormula(mRow, mCol++, Formula);//Percentage

                        //remarks
                        mExcelView.setCellValue(mRow, mCol++, SBase.Utils.SQLObjectGetString(dr[15])); //remarks
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");


                        mRow++;
                    }
                    // FinalRow is the last data row. mRow now points at the row below it, which
                    // becomes the totals row.
                    FinalRow = mRow - 1;
                    mExcelView.setCellAlignment(mRow, mCol, HorizontalAlignment.Left);
                    mExcelView.setRowFontBold(mRow);
                    // The "Total" label goes in column 12, so the sums start in column 13, where
                    // Accom Charge sits. If columns are added before Accom Charge, this 12 must
                    // move with them.
                    mCol = 12;
                    mExcelView.setCellValue(mRow, mCol++, "Total");
                    // Sums the accommodation column from the first to the last data row.
                    mExcelView.setCellFormula(mRow, mCol, "=SUM(" + mExcelView.getCellName(StartRow, mCol) + ":" + mExcelView.getCellName(FinalRow, mCol) + ")");
                    mCol++;

                    //total conf charge
                    if (pInclConfRes)
                    {
                        // The conference total is written only when that column exists, keeping
                        // the payment total under the Payment column.
                        mExcelView.setCellFormula(mRow, mCol, "=SUM(" + mExcelView.getCellName(StartRow, mCol) + ":" + mExcelView.getCellName(FinalRow, mCol) + ")");
                        mCol++;
                    }

                    //total payment
                    mExcelView.setCellFormula(mRow, mCol, "=SUM(" + mExcelView.getCellName(StartRow, mCol) + ":" + mExcelView.getCellName(FinalRow, mCol) + ")");
                    mCol++;
                    //Set Total Percentage
                    strPayment = mExcelView.getCellName(mRow, indexTotPayment);
                    strConfAccomm = mExcelView.getCellName(mRow, indexTotAccommCharge);
                    if (pInclConfRes)
                    { strConfAccomm = "(" + mExcelView.getCellName(mRow, indexTotConfCharge) + "+" + mExcelView.getCellName(mRow, indexTotAccommCharge) + ")"; }

                    // The overall percentage uses the totals-row cells. For example, total
                    // payments of -1500 against charges of 3000 give 0.5. A zero charge total
                    // gives 0.
                    string FormulaT = "=IF(" + strConfAccomm + "=0, 0, " + "SUM(" + strPayment + "/" + strConfAccomm + ") * -1)";
                    mExcelView.setCellFormula(mRow, mCol, FormulaT);
                }
            }
            catch (Exception ex)
            { throw new Exception(ex.Message, ex); }

            // The sheet is handed over with the report name, filter lines and date range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, mReportName, mFilter, pStartDate, pEndDate);
        }
    }
}
