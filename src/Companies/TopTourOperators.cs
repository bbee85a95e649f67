/*
 * Builds a workbook ranking the companies that booked stays overlapping a date range, on three
 * sheets sorted by bed nights, revenue and yield. One query returns a row per active reservation
 * with its booking company, guest count, non-rental revenue and bed nights, ordered by company
 * name. Consecutive rows with the same company name are folded into one TopTourOperatorStruct with
 * totals, a reservation count and a yield of revenue per bed night. The list is then sorted three
 * times, and each sort fills its own sheet with a heading row, one row per company, a row of SUM
 * formulas and an average rate per person. The sheet and the mRow and mCol cursors are fields
 * reused for every sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarletorUtils;
using GarletorUtils.Structs;
using System.Data;
using DatabaseHandlers;
using TorteBex.ReportConverter;
using SBase;
using System.Windows.Forms;

namespace TorteBex.Companies
{
    public class TopTourOperators
    {
        /// <summary>
        /// Cursors into the active sheet; both are reset to 1 at the start of each of the three
        /// sheets.
        /// </summary>
        int mCol = 1, mRow = 1;
        private ClosedXML mExcelView;

        /// <summary>
        /// pIncludeCompTypes keeps comp reservations in when true; pProductTypes limits
        /// reservations to products of those type IDs. Both dates lose their time part before the
        /// query, so the range is compared by day.
        /// </summary>
        public Report GetTopTourOperatorReport(bool pIncludeCompTypes, DateTime pStartDate, DateTime pEndDate, List<TypeStruct> pProductTypes)
        {
            mExcelView = new ClosedXML("Top Tour Operators");
            List<string> ReportInfo = new List<string> { "This report displays a total of all accommodation income for a selected period for selected criteria based on the Booked By company"
                                                        , " and works out the contribution of each company’s value to the total."
                                                        , "As an example, you can now measure the effect a certain Booked By company has on your overall income over a period of time." };

            // Holds one entry per booking company, in name order, before it is re-sorted for each
            // sheet.
            List<TopTourOperatorStruct> companyList = new List<TopTourOperatorStruct>();

            StringBuilder sb = new StringBuilder();
            // Columns by position: 0 company name, 1 a contact name, 2 guests, 3 revenue, 4 bed
            // nights. Revenue sums the reservation's uncancelled transactions on products whose
            // type is not of the Rental kind. Bed nights are guests times the nights of the whole
            // stay; for example 2 adults and 1 child staying 4 nights give 12, even where the stay
            // runs past either end of the range.
            sb.Append("SELECT A.Name" +
                        ",(case when (A.ContactID > 0) then " +
                        " (SELECT ISNULL(" + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + ".Firstname,'') + ' ' + " +
                        " ISNULL(" + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + ".Lastname,'') " +
                        " from " + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + ".ContactID=A.ContactID) " +
                        " else " +
                        " (SELECT ISNULL(" + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + ".Firstname,'') + ' ' + " +
                        " ISNULL(" + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + ".Lastname,'') " +
                        " from " + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName(DatabaseConstants.CONTACTS_TABLE) + ".ContactID=" +
                        " (SELECT TOP 1 (ContactID) FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID = R.ReservationID )) " +
                        " end) AS Agent" +
                        ",(R.Adults + R.Child1 + R.Child2 + R.Child3) " +
                        ",(SELECT SUM(Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.Cancel_TransactionID IS NULL AND T.ProductID IN " +
                        "(SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (SELECT PT.ProductTypeID FROM GarletorProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType <> " + (int)GarletorProductTypes.ProductTypeTypes.Rental + ")))" +
                        ",((R.Adults + R.Child1 + R.Child2 + R.Child3) * DATEDIFF(DAY,R.DateArrival,R.DateDepart))" +
                        " FROM SdReservations R WITH (NOLOCK) " +
                        " INNER JOIN " + GarletorCache.GetSharedTableName(DatabaseConstants.ACCOUNTS_TABLE) + " A WITH (NOLOCK) on A.AccountID = R.Other_AccountID " +
                        " WHERE R.DateArrival <= @EndDate AND R.DateDepart > @StartDate" +
                        " AND R.IsActive = " + DatabaseHandler.SQLBoolean(true));

            // Comp reservations are left out unless the caller asks for them.
            if (!pIncludeCompTypes)
            {
                sb.Append(" AND R.ReservationTypeID <>" + (int)GarletorReservationTypes.ReservationTypes.Comp);
            }

            // The reservation's product must belong to one of the chosen product types; the IN
            // list is filled in below and closed after it.
            sb.Append(" AND R.ProductID IN (SELECT P.ProductID FROM GarletorProducts P WITH (NOLOCK) WHERE P.ProductTypeID IN (");

            if (!GarletorCache.ListIsNullOrEmpty<TypeStruct>(pProductTypes))
            {
                // Writes the type IDs separated by commas, for example 3 , 7 , 9.
                for (int i = 0; i < pProductTypes.Count; i++)
                {
                    if (i != 0)
                    {
                        sb.Append(" , ");
                    }
                    sb.Append(pProductTypes[i].TypeID);
                }
            }
            else
            {
                // With no types chosen the list holds only 0, so only products whose type ID is 0
                // qualify.
                sb.Append(" 0");

            }

            sb.Append(" ))");

            // Sorting by company name keeps each company's reservations together, which the
            // grouping loop below depends on.
            sb.Append(" ORDER BY A.Name,Agent");

            // Both dates are passed as midnight; with arrival <= end and depart > start, a stay
            // arriving on the end day is included and one departing on the start day is not.
            List<DBParam> params_list = new List<DBParam>();
            DBParam paramSet = new DBParam();
            paramSet.Name = "@StartDate";
            paramSet.DBType = System.Data.DbType.DateTime;
            paramSet.Value = pStartDate.Date;
            params_list.Add(paramSet);

            paramSet = new DBParam();
            paramSet.Name = "@EndDate";
            paramSet.DBType = System.Data.DbType.DateTime;
            paramSet.Value = pEndDate.Date;
            params_list.Add(paramSet);

            DataTable l_table = HelperClass.GetDataSetTable(HelperClass.GetDataSet(sb.ToString(), params_list));

            // A null or empty result leaves companyList empty, and then no sheet is written at
            // all.
            if ((l_table != null) && (l_table.Rows != null) && (l_table.Rows.Count > 0))
            {
                string l_prev_name = string.Empty, l_agent= string.Empty;
                int l_pax = 0, l_beds = 0, l_rooms = 0;
                decimal l_rev = 0.000M;
                foreach (DataRow dr in l_table.Rows)
                {
                    // A change of company name closes the group for the previous one; the first
                    // row never closes a group, since l_prev_name starts empty.
                    if ((!string.IsNullOrEmpty(l_prev_name))
                            && (l_prev_name != Utils.SQLObjectGetString(dr[0])))
                    {
                        // Yield is revenue per bed night, 0 when there are no bed nights; for
                        // example revenue 3000 over 20 bed nights gives 150.
                        companyList.Add(new TopTourOperatorStruct()
                        {
                            CompanyName = l_prev_name,
                            Pax = l_pax,
                            Beds = l_beds,
                            Rooms = l_rooms,
                            Revenue = l_rev,
                            Yield = l_beds == 0 ? l_beds : (l_rev/l_beds)
                        });
                        // Counters restart for the new company before the current row is added
                        // below.
                        l_rooms = l_pax = l_beds = 0;
                        l_rev = 0.000M;
                    }
                    // Adds this reservation's bed nights, guests and revenue to the open group.
                    l_beds = l_beds + Utils.SQLObjectGetId(dr[4]);
                    l_prev_name = Utils.SQLObjectGetString(dr[0]);
                    l_agent = Utils.SQLObjectGetString(dr[1]);
                    l_pax = l_pax + Utils.SQLObjectGetId(dr[2]);
                    l_rev = l_rev + Utils.SQLObjectGetDecimal(dr[3]);
                    // Each row is one reservation, so Rooms counts reservations.
                    l_rooms++;
                }
                // The last group is added as the groups closed inside the loop are, whatever its
                // beds and revenue.
                if (!string.IsNullOrEmpty(l_prev_name))
                {
                    companyList.Add(new TopTourOperatorStruct()
                    {
                        AgentName = l_agent,
                        CompanyName = l_prev_name,
                        Pax = l_pax,
                        Beds = l_beds,
                        Rooms = l_rooms,
                        Revenue = l_rev,
                        Yield = l_beds == 0 ? l_beds : (l_rev / l_beds)
                    });
                }
            }
            if (!GarletorCache.ListIsNullOrEmpty<TopTourOperatorStruct>(companyList))
            {
                // Three passes, one per sheet; each re-sorts the same list and writes it from row
                // 1 of its own sheet.
                for (int k = 0; k < 3; k++)
                {
                    // Overwritten with the Revenue column number on every data row; the average
                    // rate row uses it.
                    int c_col = 7;
                    switch (k)
                    {
                        case 0:
                            // The first pass renames the existing sheet; the later passes add a
                            // sheet and make it active by its position, 2 then 3.
                            companyList = companyList.OrderByDescending(D => D.Beds).ToList<TopTourOperatorStruct>();
                            mExcelView.setActiveSheetName("TOP BEDNIGHT PERFORMING");
                            break;
                        case 1:
                            companyList = companyList.OrderByDescending(D => D.Revenue).ToList<TopTourOperatorStruct>();
                            mExcelView.addSheet("TOP REVENUE PERFORMING");
                            mExcelView.setActiveSheet(2);
                            break;
                        case 2:
                            companyList = companyList.OrderByDescending(D => D.Yield).ToList<TopTourOperatorStruct>();
                            mExcelView.addSheet("TOP YIELD PERFORMING");
                            mExcelView.setActiveSheet(3);
                            break;
                    }
                    #region format_table
                    // Heading row of six columns (company, guests, bed nights, rooms, revenue,
                    // yield), with the last two in currency format.
                    mRow = 1;
                    mCol = 1;
                    mExcelView.setRowFontSize(mRow, 12);
                    mExcelView.setRowHeight(mRow, 30);
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 40);
                    mExcelView.setCellValue(mRow, mCol, "BOOKING COMPANY");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);

                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 14);
                    mExcelView.setCellValue(mRow, mCol, "PAX");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);

                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setCellValue(mRow, mCol, "BEDS SOLD");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);

                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 17);
                    mExcelView.setCellValue(mRow, mCol, "ROOMS SOLD");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    
                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColWidth(mCol, 28);
                    mExcelView.setCellValue(mRow, mCol, "TOTAL REVENUE");
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);

                    mCol++;
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setColWidth(mCol, 28);
                    mExcelView.setCellValue(mRow, mCol, "YIELD / ACHIEVED RATE PER PERSON");
                    mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
                    mExcelView.setCellWrapText(mRow, mCol);

                    // Grey fill and borders over the heading cells, columns 1 to 6.
                    mExcelView.setRangeRowColor(mRow, 1, mCol, System.Drawing.Color.FromArgb(216, 216, 216));
                    mExcelView.setBordersThin(mRow, 1, mRow, mCol, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, 1, mRow, mCol, System.Drawing.Color.Black);
                  
                    mCol++;

                    // Data starts one row below the heading; these bounds feed the borders, the
                    // column highlight and each SUM formula below.
                    int tourops_set_start_row = mRow + 1;
                    for (int i = 0; i < companyList.Count; i++)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setRowHeight(mRow, 15.75);
                        mExcelView.setRowFontSize(mRow, 12);
                        mExcelView.setCellValue(mRow, mCol++, companyList[i].CompanyName);
                        mExcelView.setCellValue(mRow, mCol++ ,companyList[i].Pax);
                        mExcelView.setCellValue(mRow, mCol++, companyList[i].Beds);
                        mExcelView.setCellValue(mRow, mCol++, companyList[i].Rooms);
                        // Records the Revenue column, 5, for the average rate row.
                        c_col = mCol;
                        mExcelView.setCellValue(mRow, mCol++, companyList[i].Revenue);
                        // The top company of this sort gets columns 2 to 6 filled green; mCol is 6
                        // here because the revenue write already advanced it.
                        if (i == 0)
                        {
                            mExcelView.setRangeRowColor(mRow, 2, mCol, System.Drawing.Color.FromArgb(197, 224, 178));
                        }
                        mExcelView.setCellValue(mRow, mCol++, companyList[i].Yield);
                    }

                    int tourops_set_end_row = mRow;
                    // mCol is 7 after the yield write, so mCol - 1 is the last column, 6.
                    mExcelView.setBordersThin(tourops_set_start_row, 1, tourops_set_end_row, mCol - 1, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(tourops_set_start_row, 1, tourops_set_end_row, mCol - 1, System.Drawing.Color.Black);

                    // Highlights the column this sheet was sorted by: 3 for bed nights, 5 for
                    // revenue, 6 for yield.
                    switch (k)
                    {
                        case 0:
                            mExcelView.setRangeColColor(3, tourops_set_start_row, tourops_set_end_row, System.Drawing.Color.FromArgb(197, 224, 178));
                            break;
                        case 1:
                            mExcelView.setRangeColColor(5, tourops_set_start_row, tourops_set_end_row, System.Drawing.Color.FromArgb(197, 224, 178));
                            break;
                        case 2:
                            mExcelView.setRangeColColor(6, tourops_set_start_row, tourops_set_end_row, System.Drawing.Color.FromArgb(197, 224, 178));
                            break;
                    }


                    #region total_row

                    // Total row under the data, with SUM formulas for columns 2 to 5 (guests, bed
                    // nights, rooms, revenue) and no yield total.
                    mRow++;
                    mCol = 2;
                    mExcelView.setRowHeight(mRow, 15.75);
                    mExcelView.setRowFontSize(mRow, 12);
                    // Name of the guest total cell, used below as the divisor of the average rate.
                    string l_start_cell_name = mExcelView.getCellName(mRow , mCol);

                    mExcelView.setCellSumFormula(mRow, mCol, tourops_set_start_row, mCol, tourops_set_end_row, mCol);
                  
                    mCol++;
                    mExcelView.setCellSumFormula(mRow, mCol, tourops_set_start_row, mCol, tourops_set_end_row, mCol);

                    mCol++;
                    mExcelView.setCellSumFormula(mRow, mCol, tourops_set_start_row, mCol, tourops_set_end_row, mCol);

                    mCol++;
                    mExcelView.setCellSumFormula(mRow, mCol, tourops_set_start_row, mCol, tourops_set_end_row, mCol);

                    mCol++;
                    mExcelView.setBordersThin(mRow, 2, mRow, (mCol) - 1, System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, 2, mRow, (mCol) - 1, System.Drawing.Color.Black);

                    #endregion
                    #region rate_per_pp
                    // Leaves one blank row below the totals.
                    mRow++;
                    mRow++;
                    mExcelView.setRowHeight(mRow, 15.75);
                    mExcelView.setRowFontSize(mRow, 12);
                    // The label sits in the Revenue column and the formula in the column to its
                    // right, under the yield.
                    mExcelView.setCellFontBold(mRow, c_col);
                    mExcelView.setCellValue(mRow, c_col, "Average Rate p/p");
                    // The range covers the Revenue column.
                    string l_start = mExcelView.getCellName(tourops_set_start_row, c_col);
                    string l_end = mExcelView.getCellName(tourops_set_end_row, c_col);
                    // Divides total revenue by total Pax; for example revenues of 100 and 200 over
                    // 3 guests give 100. A zero Pax total gives a spreadsheet division error.
                    mExcelView.setCellFormula(mRow, c_col + 1, "=SUM(" + l_start + ":" + l_end + ")/"+l_start_cell_name);
                    mExcelView.setBordersThin(mRow, (c_col), mRow, (c_col + 1), System.Drawing.Color.Black, ClosedXML.BorderSide.All);
                    mExcelView.setBorderOutside(mRow, (c_col), mRow, (c_col + 1), System.Drawing.Color.Black);

                    #endregion

                    #endregion
                }
            }
            // Converts whatever was written; with no companies the workbook is passed on with no
            // data in it.
            return Converter.ConvertFromExcel(mExcelView
                                             , "Top Tour Operators"
                                             , ReportInfo
                                             , pStartDate
                                             , pEndDate
                                             );
        }

        private void printReportName(string pReportString)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pReportString);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, "Generated on " + DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));
            mRow++;
        }
        /// <summary>
        /// Totals for one booking company: Rooms counts its reservations, Beds its bed nights, and
        /// Yield is Revenue divided by Beds.
        /// </summary>
        struct TopTourOperatorStruct
        {
            public string CompanyName;
            public string AgentName;
            public int Pax;
            public int Beds;
            public int Rooms;
            public decimal Revenue;
            public decimal Yield;
        }
    }
}
