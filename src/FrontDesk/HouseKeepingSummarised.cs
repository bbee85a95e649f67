/*
 * Builds a one-day housekeeping sheet. Column 1 holds section labels, and each further column
 * belongs to one responsible user and lists that user's products for stay-overs, arrivals and
 * departures, followed by a list of free accommodation products. HouseKeepingSummarisedReport
 * first gets the user order from getDistinctRespUsers and writes the user headings. Each selected
 * section then calls printHouseKeepingSum with its own SQL filter; that method fetches rows
 * through getHouseKeepingDetails and writes them column by column. mRow and mCol are shared
 * cursors: each section leaves mRow below the deepest row written and resets mCol to 2 before its
 * call.
 */
using System;
using System.Collections.Generic;
using GarletorUtils;
using TorteBex.ReportConverter;
using Utils = SBase.Utils;
using GarletorUtils.Enums;
using GarletorUtils.Structs;
using System.Windows.Forms;
using System.Data;
using DatabaseHandlers;
namespace TorteBex.FrontDesk
{
    #region Class HouseKeepingSummarised

    public class HouseKeepingSummarised
    {
        #region public struct ProductDetailsStruct
        /// <summary>
        /// One product row from getHouseKeepingDetails. mRespUserID is matched against the user
        /// column order, and products whose value is -1 go in the unallocated column.
        /// </summary>
        public struct ProductDetailsStruct
        {
            public int mRespUserID;
            public String mProdName;
            public String mProdDesc;
        }
        #endregion

        #region private Class Variables
        /// <summary>
        /// Recreated on each report call. mRow and mCol are write cursors shared by every method of
        /// the class.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol, mRow;        
        #endregion

        #region public functions
        /// <summary>
        /// pStartDate is the only day used: it is passed as both date parameters to every query and
        /// as both report dates. Each Boolean switches one section on.
        /// </summary>
        public Report HouseKeepingSummarisedReport(DateTime pStartDate, Boolean pArrivals, Boolean pRoomingList, Boolean pDepartures,
                                         Boolean pAvailableProducts, Boolean pCheckResStatus)
        {
            String roomingStr = "", finalOrdStr = "";
            int lastRow = 0, productID = 0;
            // Holds user IDs ordered by user name, with unused trailing slots left at 0.
            int[] respUsers = getDistinctRespUsers(" AND GarletorProducts.Responsible_UserID IS NOT NULL ", pStartDate);
            List<int> countInventoryList = null;
            string reportTitle;            
            List<string> meta = new List<string>();
                                    
            reportTitle = "Sumarised Housekeeping";
            
            meta.Add("Sumarised Housekeeping");
            meta.Add("This is a combined list of the arrivals, departures, stayovers and available products based on a user name.");
            meta.Add("The report is based on reservation statuses.");

            mExcelView = new ClosedXML("Sumarised Housekeeping");

            // Row 1 carries the user headings from column 2 onward. Column 1, widened here, is
            // kept for section labels.
            mRow = 1; mCol = 2;
            mExcelView.setColWidth(1, 20);
            mExcelView.setRowFontBold(mRow);

            if (respUsers != null)
            {
                // Writes the user name headings from column 2, beside the section labels of column
                // 1, in the same order as respUsers; printHouseKeepingSum fills columns in that
                // same order.
                for (int i = 0; i < respUsers.Length; i++)
                {
                    // Zero entries are unused slots of the fixed-size array and are skipped.
                    if (respUsers[i] > 0)
                    {
                        foreach (GarletorUser user in GarletorCache.Users)
                        {
                            if (respUsers[i] == user.UserID)
                            {
                                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                                mExcelView.setColFontSize(mCol, 8);
                                mExcelView.setColWidth(mCol, 20);
                                mExcelView.setCellValue(mRow, mCol, GarletorCache.UserDisplayName(user.UserID));
                                mCol++;
                            }
                        }
                    }
                }
            }

            if (pRoomingList)
            {
                // The Stay Overs label goes on row 1, next to the user names, and its products
                // start on row 2.
                mCol = 2;
                mExcelView.setRowFontBold(mRow);
                // Next the stayovers
                mExcelView.setCellValue(mRow, 1, "Stay Overs");
                mRow++;
                // A stay-over is a reservation that departs after the day. Without
                // pCheckResStatus, arrival must be before the day, so same-day arrivals are left
                // to the Arrivals section. With it, arrival on the day is allowed, but the
                // reservation must be RoomOccupied.
                roomingStr = " AND SdReservations.DateDepart>@Date1 AND SdReservations.DateArrival" + (pCheckResStatus ? "<=" : "<") + "@Date2";
                if (pCheckResStatus)
                    roomingStr = roomingStr + " AND SdReservations.ReservationStatusID=" + ((int)ReservationStatusTypes.RoomOccupied).ToString();
                finalOrdStr = (" Order By GarletorProducts.DispSequence");
                // Returns the deepest row written, or the start row when nothing matched. The
                // increment that follows moves the cursor below it.
                lastRow = printHouseKeepingSum(mRow, respUsers, roomingStr, finalOrdStr, pStartDate);
                mRow = lastRow;
                mRow++;
            }

            if (pArrivals)
            {
                mCol = 2;
                // This extra increment leaves one blank row between sections.
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setCellValue(mRow, 1, "Arrivals");
                mRow++;
                // Arrivals are reservations arriving on the day. With the status check, only
                // reservations whose status value is numerically below RoomOccupied are included.
                roomingStr = (" AND SdReservations.DateArrival=@Date1");
                if (pCheckResStatus)
                    roomingStr = roomingStr + " AND SdReservations.ReservationStatusID<" + ((int)ReservationStatusTypes.RoomOccupied).ToString();
                finalOrdStr = (" Order By GarletorProducts.DispSequence");
                lastRow = printHouseKeepingSum(mRow, respUsers, roomingStr, finalOrdStr, pStartDate);
                mRow = lastRow;
                mRow++;
            }

            if (pDepartures)
            {
                mCol = 2;
                mRow++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setCellValue(mRow, 1, "Departures");
                mRow++;
                // Departures are reservations leaving on the day; with the status check they must
                // still be RoomOccupied. Two increments follow, which leave a blank row before
                // Available Products.
                roomingStr = (" AND SdReservations.DateDepart=@Date2");
                if (pCheckResStatus)
                    roomingStr = roomingStr + " AND SdReservations.ReservationStatusID=" + ((int)ReservationStatusTypes.RoomOccupied).ToString();
                finalOrdStr = (" Order By GarletorProducts.DispSequence");
                lastRow = printHouseKeepingSum(mRow, respUsers, roomingStr, finalOrdStr, pStartDate);
                mRow = lastRow;
                mRow++;
                mRow++;
            }

            if (pAvailableProducts)
            {
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setCellValue(mRow, 1, "Available Products");
                mRow++;
                DateTime endDate = pStartDate;
                // Counts reservations per product for the single night from pStartDate to the next
                // day. The list is read by position, so entry i is taken to belong to
                // GarletorCache.Products[i], and the index check stops at whichever list is
                // shorter.
                countInventoryList = GarletorCache.ActiveVenue.CountReservationsOnAllProducts(pStartDate, endDate.AddDays(1), "", "", -1);

                if (countInventoryList != null)
                {
                    if (countInventoryList != null)
                    {
                        for (int i = 0; i < countInventoryList.Count; i++)
                        {
                            if (i < GarletorCache.Products.Count)
                            {
                                productID = GarletorCache.Products[i].ProductID;
                                // A product is listed only when nothing is booked that night and
                                // it is active accommodation. The name goes in column 1 and the
                                // description in column 2, and mRow++ inside the call moves to the
                                // next row.
                                if (countInventoryList[i] == 0 && GarletorCache.IsAccommodation(productID) && GarletorCache.Products[i].IsActive)
                                {                                    
                                    mCol = 1;
                                    mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
                                    mExcelView.setColFontSize(mCol, 8);
                                    mExcelView.setCellValue(mRow, mCol++, GarletorCache.Products[i].Name);
                                    mExcelView.setCellValue(mRow++, mCol, GarletorCache.Products[i].Description);
                                }
                            }
                        }
                    }
                }
            }

            return Converter.ConvertFromExcel(mExcelView, reportTitle, meta, pStartDate, pStartDate);

        }
        #endregion

        #region private functions
        /// <summary>
        /// Returns product name, description and responsible user for reservations matching the
        /// extra filter. The array is sized by counting active accommodation and venue products, and
        /// grows to the row count where more rows match; unused slots keep default values.
        /// </summary>
        private ProductDetailsStruct[] getHouseKeepingDetails(DateTime pDate1, DateTime pDate2, String pWhereStr, String pOrderByStr)
        {
            ProductDetailsStruct[] retArry = null;
            ProductDetailsStruct prodStruct;
            int custCount = 0, recCount = 0;

            foreach (SdhProductType type in GarletorCache.ProductTypes)
            {
                if (type.IsActive)
                {
                    if (type.ProductTypeType == ProductTypeTypes.Accommodation || type.ProductTypeType == ProductTypeTypes.VenueGeneral)
                    {
                        foreach (SdhProduct prod in GarletorCache.Products)
                        {
                            if (prod.IsActive && prod.ProductTypeID == type.ProductTypeID)
                            {
                                custCount++;
                            }
                        }
                    }
                }
            }
            retArry = new ProductDetailsStruct[custCount];

            try
            {
                // The WHERE clause tests SdReservations columns, so a product without a matching
                // reservation fails it. Only booked products come back, once per matching
                // reservation: a product with two matching reservations appears twice. pWhereStr
                // must begin with AND, and pOrderByStr follows it directly.
                String mSQLStr = "SELECT GarletorProducts.Name,GarletorProducts.Description,GarletorProducts.Responsible_UserID " +

                 " FROM GarletorProducts (NOLOCK) " +

                 " LEFT OUTER JOIN SdReservations (NOLOCK) ON SdReservations.ProductID = GarletorProducts.ProductID" +

                 " WHERE  GarletorProducts.IsActive= " + DatabaseHandler.SQLBoolean(true) + " " + "AND SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) +
                 " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.ReservationStatusID<>" + ((int)ReservationStatusTypes.Void).ToString() +
                 " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) + pWhereStr + pOrderByStr;

                DBParam param;
                List<DBParam> parameters = new List<DBParam>();

                // .Date removes any time, so equality tests such as DateArrival=@Date1 compare
                // against midnight of the day.
                param = new DBParam { Name = "@Date1", DBType = DbType.DateTime, Value = pDate1.Date };
                parameters.Add(param);
                param = new DBParam { Name = "@Date2", DBType = DbType.DateTime, Value = pDate2.Date };
                parameters.Add(param);

                DataTable table = HelperClass.GetDataSetTable(HelperClass.GetDataSet(mSQLStr, parameters));
                if (table.Rows.Count > retArry.Length)
                    Array.Resize(ref retArry, table.Rows.Count);
                foreach (DataRow rw in table.Rows)
                {

                    prodStruct.mProdName = Utils.SQLObjectGetString(rw[0]).Trim();
                    prodStruct.mProdDesc = Utils.SQLObjectGetString(rw[1]).Trim();
                    prodStruct.mRespUserID = Utils.SQLObjectGetId(rw[2]);
                    // All three fields are set before the copy into the array, as C# requires for
                    // a struct local that is never constructed.
                    retArry[recCount] = prodStruct;
                    recCount++;
                }
            }
            
           catch (Exception ex)
            {
                // Wraps the error with the same message and keeps the original as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
            return retArry;
        }
        /// <summary>
        /// Returns the responsible users of active products that have an active reservation at the
        /// active venue spanning pStartDate, ordered by last name joined to first name. Both date
        /// comparisons include the day, so reservations arriving or departing on it count.
        /// pStartDate is passed with any time of day it holds.
        /// </summary>
        private int[] getDistinctRespUsers(String pWhereStr, DateTime pStartDate)
        {
            int recCount = 0;
            // One slot per cached user. Rows fill from the front, and the rest stay 0, which
            // callers treat as unused.
            int[] retArry = new int[GarletorCache.Users.Count];

            try
            {
                String mSQLStr = "SELECT DISTINCT GarletorProducts.Responsible_UserID, (SELECT (SdUsers.Lastname + SdUsers.Firstname) FROM SdUsers (NOLOCK) WHERE SdUsers.UserID = GarletorProducts.Responsible_UserID) AS UserName " +
                    " FROM GarletorProducts (NOLOCK) " +
                    " LEFT OUTER JOIN SdReservations (NOLOCK) ON SdReservations.ProductId = GarletorProducts.ProductID" +
                    " WHERE  GarletorProducts.IsActive= " + DatabaseHandler.SQLBoolean(true) + " " + "AND SdReservations.IsActive= " + DatabaseHandler.SQLBoolean(true) +
                    " AND SdReservations.VenueID= " + GarletorCache.ActiveVenue.VenueID.ToString() + " AND SdReservations.DateArrival <= @Date1 AND SdReservations.DateDepart >= @Date2" +
                    pWhereStr + " ORDER BY UserName";
                
                DBParam param;
                List<DBParam> parameters = new List<DBParam>();

                param = new DBParam { Name = "@Date1", DBType = DbType.DateTime, Value = pStartDate };
                parameters.Add(param);
                param = new DBParam { Name = "@Date2", DBType = DbType.DateTime, Value = pStartDate };
                parameters.Add(param);

                foreach (DataRow rw in HelperClass.GetDataSetTable(HelperClass.GetDataSet(mSQLStr, parameters)).Rows)
                {
                    retArry[recCount] = Utils.SQLObjectGetId(rw[0]);                   
                    recCount++;
                }
            }
            
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            return retArry;
        }
        /// <summary>
        /// Writes one column per non-zero entry of pRespUsers, starting at mCol, each listing that
        /// user's products downward from pStartRow, then one more column for products with no
        /// responsible user. Example: starting at row 2, a user with three products fills rows 2 to
        /// 4 and a user with one fills row 2, so 4 is returned. mCol ends one past the unallocated
        /// column.
        /// </summary>
        private int printHouseKeepingSum(int pStartRow, int[] pRespUsers, String pWhereStr, String pOrderByStr, DateTime pStartDate)
        {
            // row tracks the deepest row written. It starts at mRow, which callers set equal to
            // pStartRow.
            int row = mRow, recCount = 0;
            ProductDetailsStruct[] prodDetails = getHouseKeepingDetails(pStartDate, pStartDate, pWhereStr, pOrderByStr);

            if (pRespUsers != null)
            {
                recCount = 0;
                for (; recCount < pRespUsers.Length; recCount++)
                {
                    if (pRespUsers[recCount] > 0)
                    {
                        foreach (ProductDetailsStruct prodDetail in prodDetails)
                        {
                            if (pRespUsers[recCount] == prodDetail.mRespUserID)
                            {                                
                                mExcelView.setCellValue(mRow, mCol, prodDetail.mProdName + " - " + prodDetail.mProdDesc);

                                if (row < mRow)
                                {
                                    row = mRow;
                                }
                                mRow++;
                            }
                        }
                        // The column advances even when the user has no products in this section,
                        // so each user keeps the same column in every section.
                        mCol++;
                        mRow = pStartRow;
                    }
                }

                // The unallocated column comes after all user columns and has no heading, since
                // the headings come only from products that have a responsible user.
                foreach (ProductDetailsStruct prodDetail in prodDetails)
                {
                    // Now the un-allocated products
                    if (prodDetail.mRespUserID == -1)
                    {
                        
                        mExcelView.setCellValue(mRow,mCol, prodDetail.mProdName + " - " + prodDetail.mProdDesc);
                        if (row < mRow)
                        {
                            row = mRow;
                        }
                        mRow++;
                    }
                }
                mCol++;
                mRow = pStartRow;
            }
            return row;
        }
        #endregion
    }
     
    #endregion
}
