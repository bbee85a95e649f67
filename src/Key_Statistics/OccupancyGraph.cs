/*
 * Builds occupancy figures for the active venue over an inclusive date range, either as an Excel
 * workbook with a day-by-day table and two charts, or only as summary totals. The filters in
 * OccGraphStruct become SQL fragments through getResSQLString and getTransSQLString. getOccInfo
 * then runs two queries per day, one counting staying reservations and guests and one summing
 * transaction amounts, and fills one OccItem per day against capacity from getTotalRooms.
 * viewOccDetails always folds the days into the struct kept in mRefreshCalculateViewData; only
 * when mViewOnly is false do printOccDetails and then printGraph write the sheet that GetBytes
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DatabaseHandlers;
using GarletorUtils;
using GarletorUtils.Structs;
using SBase;

namespace TorteBex.Key_Statistics
{
    public class OccupancyGraph
    {
        /// <summary>
        /// Workbook filled by printOccDetails and printGraph and serialised by GetBytes.
        /// </summary>
        private ClosedXML mExcelView;
        private DateTime mStartDate;
        /// <summary>
        /// Stored as the last second of the requested end day, so the end day itself falls inside
        /// the range.
        /// </summary>
        private DateTime mEndDate;
        /// <summary>
        /// Write cursor in the worksheet. printOccDetails moves mRow down as it writes, and
        /// printGraph reads mRow afterwards to find the last data row, so those two must run in
        /// that order.
        /// </summary>
        private int mCol = 1, mRow = 1;
        /// <summary>
        /// When true, getOccInfo stops after computing totals and nothing is written to the
        /// workbook.
        /// </summary>
        private bool mViewOnly;
        /// <summary>
        /// Result of the last viewOccDetails call, which CalcOccupancyGraph returns.
        /// </summary>
        private OccGraphStruct mRefreshCalculateViewData;
        /// <summary>
        /// Carries both the filter inputs and the computed results. For the int filters, -1 means
        /// no filter. For BookedBy and PayResp, values below -1 instead select reservations where
        /// that account is empty. TotalRooms through BedOcc are filled in by viewOccDetails.
        /// </summary>
        public struct OccGraphStruct
        {
            /// <summary>
            /// Qualifying rooms for one night, not multiplied by the number of days; TotalBeds is
            /// likewise single-night bed capacity.
            /// </summary>
            public int TotalRooms;
            public int AdultNight;
            public int ChildrenNight;
            public int TotalBeds;
            public int RoomNights;
            public int BedNights;
            /// <summary>
            /// Sum of matching transaction amounts over the whole range.
            /// </summary>
            public decimal AccValue;
            /// <summary>
            /// Percentages from 0 to 100 of room nights and bed nights, measured against capacity
            /// summed over every day.
            /// </summary>
            public decimal RoomOcc;
            public decimal BedOcc;
            public bool Product; // Get details for a whole product type OR individual product, specified by ints below
            public bool Complimentary; // Get details for a Complimentary Book, or Non Complimentary Book
            public int Type;
            public int BusSource;
            public int Nationality;
            public int ReservationStatus;
            public int BookedBy;
            public int PayResp;
            public int ResText1;
            /// <summary>
            /// One ProductID, used only when Product is true and this value is above -1.
            /// </summary>
            public int Room;
            /// <summary>
            /// Product type IDs that restrict reservations, transactions and capacity; an empty
            /// list adds no type restriction to the SQL.
            /// </summary>
            public List<TypeStruct> ProductTypes;
        };
        /// <summary>
        /// Builds the exported report straight away, so GetBytes can be called as soon as
        /// construction returns.
        /// </summary>
        public OccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            mStartDate = pStartDate;
            // Moves the end to 23:59:59 of the given day so the range is inclusive; for 1 Jan to 3
            // Jan this yields three days in getOccInfo.
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            mCol = mRow = 1;
            mExcelView = new ClosedXML("OccupancyGraph");
            mViewOnly = false;
            // Runs the whole pipeline with mViewOnly false, so the sheet and charts exist before
            // the constructor returns.
            printOccInfo(pOccGraphStruct.ProductTypes, pOccGraphStruct);
        }

        // TO CALCULATE TOTAL ROOMS, NOT PRINT
        public OccGraphStruct CalcOccupancyGraph(DateTime pStartDate, DateTime pEndDate, OccGraphStruct pOccGraphStruct)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate.AddDays(1).AddSeconds(-1);
            // Skips all workbook writing; the workbook made by the constructor is left as it was.
            mViewOnly = true;
            // Seeds the result. viewOccDetails replaces it with a copy of pOccGraphStruct that has
            // the totals filled in, because the struct parameter it changes is only a local copy.
            mRefreshCalculateViewData = pOccGraphStruct;
            printOccInfo(pOccGraphStruct.ProductTypes, pOccGraphStruct);
            return mRefreshCalculateViewData;
        }

        private void printOccInfo(List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            // The reservation and transaction filter strings are built once here and reused for
            // every day of the loop.
            getOccInfo(mStartDate, mEndDate, getResSQLString(pProductTypes, pOccGraphStruct), getTransSQLString(pProductTypes, pOccGraphStruct), pProductTypes, pOccGraphStruct);
        }

        private void getOccInfo(DateTime pStartDate, DateTime pEndDate, string pResWhereStr, string pTransWhereStr, List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            // One slot per calendar day, which is (pEndDate - pStartDate).Days plus one. With
            // start 1 Jan 00:00 and end 3 Jan 23:59:59 the span is 2 days 23:59:59, so Days gives
            // 2 and there are three slots.
            OccItem[] lItemArray = new OccItem[(pEndDate - pStartDate).Days + 1];
            string lSql, lSqlT;
            int lRow;
            lRow = 0;
            // Days are counted from midnight of the start date, and that midnight value is the
            // @Date each query receives.
            DateTime lDate = pStartDate.Date;
            mCol = 1;
            int lTotalRooms, lTotalMaxPax;
            // Single-night capacity, used as the default for every day; days with reservations
            // adjust it further down.
            getTotalRooms(out lTotalRooms, out lTotalMaxPax, pProductTypes, pOccGraphStruct);
            try
            {

                // Runs two queries per day. lRow advances in step with lDay, so slot lRow always
                // holds the day lDay after the start.
                for (int lDay = 0; lDay < lItemArray.Length; lDay++)
                {
                    // SQL String for transaction data
                    lSqlT = "SELECT SUM(Amount) FROM SdTransactions (NOLOCK) WHERE Cancel_TransactionID IS NULL AND DateEffective=@Date AND ProductID IS NOT NULL" +
                            " AND ReservationID IS NOT NULL";
                    // Filter Transactions by those reservations matching the Res filter
                    string lResSearch = string.Empty;
                    // Repeats the reservation filters of getResSQLString but without a leading
                    // AND, because this text goes straight after WHERE in a subquery on
                    // SdReservations. Product restrictions are left out here; they reach the
                    // transaction query through pTransWhereStr.
                    if (pOccGraphStruct.Nationality > -1)
                    {
                        lResSearch = lResSearch +
                                    " SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + GarletorCache.GetSharedTableName("SlCountries") + ".CountryID " +
                                    "WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + pOccGraphStruct.Nationality + " )";
                    }

                    if (pOccGraphStruct.Type > -1)
                    {
                        // " AND" is added only when a condition is already present, so the first
                        // condition opens the clause.
                        if (!string.IsNullOrEmpty(lResSearch))
                        { lResSearch += " AND"; }
                        lResSearch = lResSearch +
                                    " SdReservations.ReservationTypeID = " + pOccGraphStruct.Type;
                    }

                    if (pOccGraphStruct.ReservationStatus > -1)
                    {
                        if (!string.IsNullOrEmpty(lResSearch))
                        { lResSearch += " AND"; }
                        lResSearch = lResSearch +
                                    " SdReservations.ReservationStatusID = " + pOccGraphStruct.ReservationStatus;
                    }

                    if (pOccGraphStruct.ResText1 > -1)
                    {
                        if (!string.IsNullOrEmpty(lResSearch))
                        { lResSearch += " AND"; }
                        lResSearch = lResSearch +
                                    " SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID" +
                                    " WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + pOccGraphStruct.ResText1 + " )";
                    }

                    if (pOccGraphStruct.BusSource > -1)
                    {
                        if (!string.IsNullOrEmpty(lResSearch))
                        { lResSearch += " AND"; }
                        lResSearch = lResSearch +
                                    " SdReservations.ReferalID = " + pOccGraphStruct.BusSource;
                    }

                    // -1 means no filter. Values above -1 match that account, and any other
                    // negative value matches reservations with no such account.
                    if (pOccGraphStruct.BookedBy != -1)
                    {
                        if (!string.IsNullOrEmpty(lResSearch))
                        { lResSearch += " AND"; }
                        if (pOccGraphStruct.BookedBy > -1)
                        {
                            lResSearch = lResSearch +
                                                " SdReservations.Other_AccountID = " + pOccGraphStruct.BookedBy;
                        }
                        else
                        {
                            lResSearch += " SdReservations.Other_AccountID IS NULL";
                        }
                    }

                    if (pOccGraphStruct.PayResp != -1)
                    {
                        if (!string.IsNullOrEmpty(lResSearch))
                        { lResSearch += " AND"; }
                        if (pOccGraphStruct.PayResp > -1)
                        {
                            lResSearch = lResSearch +
                                                " SdReservations.Agent_AccountID = " + pOccGraphStruct.PayResp;
                        }
                        else
                        {
                            lResSearch += " SdReservations.Agent_AccountID IS NULL";
                        }
                    }

                    // Transactions are narrowed to matching reservations only when at least one
                    // filter was set.
                    if (!string.IsNullOrEmpty(lResSearch))
                    { lSqlT = lSqlT + " AND ReservationID IN (SELECT ReservationID FROM SdReservations WITH (NOLOCK) WHERE " + lResSearch + ")"; }

                    // Adds the no-show exclusion and the product or product type restriction.
                    lSqlT += pTransWhereStr;

                    // SQL String for occupancy data
                    lSql = " SELECT COUNT(*),SUM(SdReservations.Adults),SUM(SdReservations.Child1),SUM(SdReservations.Child2),SUM(SdReservations.Child3)";
                    // In non-complimentary mode, two extra columns are added at index 5 and 6. One
                    // counts the complimentary reservations staying that night, and the other sums
                    // the MaxPax of their product types, using the same filters moved onto the
                    // alias subR. These figures are later subtracted from capacity.
                    if (!pOccGraphStruct.Complimentary)
                    {
                        lSql +=
                            ",(SELECT COUNT(*) FROM SdReservations AS subR (NOLOCK) WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date))" +
                            " AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + GarletorCache.ActiveVenue.VenueID +
                            " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + (int)ReservationStatus.Cancelled + pResWhereStr.Replace("SdReservations.", "subR.") +
                            " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
                            ")" +
                            ",(SELECT SUM(maxBN) FROM (SELECT (SELECT MaxPax FROM SdlProductTypes (NOLOCK) WHERE ProductTypeID = (SELECT p.ProductTypeID FROM SdlProducts AS p (NOLOCK) WHERE p.ProductID = subR.ProductID)) AS maxBN " +
                            " FROM SdReservations AS subR (NOLOCK) WHERE ((subR.DateDepart>@Date AND subR.DateArrival<=@Date) OR (subR.DateDepart=@Date AND subR.DateArrival=@Date))" +
                            " AND subR.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND subR.VenueID=" + GarletorCache.ActiveVenue.VenueID +
                            " AND subR.NoShow=" + DatabaseHandler.SQLBoolean(false) + " AND subR.ReservationStatusID<>" + (int)ReservationStatus.Cancelled + pResWhereStr.Replace("SdReservations.", "subR.") +
                            " AND subR.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(true) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")" +
                            ") AS bedsData)";
                    }
                    // A reservation counts on @Date when it arrived on or before that date and
                    // departs after it, or when it arrives and departs on that same date. With
                    // both dates at midnight, a stay from 1 Jan to 3 Jan counts on 1 and 2 Jan but
                    // not on 3 Jan.
                    lSql += " FROM SdReservations (NOLOCK) WHERE ((SdReservations.DateDepart>@Date AND SdReservations.DateArrival<=@Date) OR (SdReservations.DateDepart=@Date AND SdReservations.DateArrival=@Date))" +
                        " AND SdReservations.VenueID=" + GarletorCache.ActiveVenue.VenueID + " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                        " AND SdReservations.ReservationStatusID<>" + (int)ReservationStatus.Cancelled +
                        " AND SdReservations.NoShow=" + DatabaseHandler.SQLBoolean(false) +
                        pResWhereStr;
                    // Only in non-complimentary mode is the main count kept to non-complimentary
                    // reservation types. In complimentary mode both kinds are counted and no
                    // capacity is deducted.
                    if (!pOccGraphStruct.Complimentary)
                    {
                        lSql += " AND SdReservations.ReservationTypeID IN (SELECT SdlReservationTypes.ReservationTypeID FROM SdlReservationTypes (NOLOCK) WHERE SdlReservationTypes.IsComplimentary=" + DatabaseHandler.SQLBoolean(false) + " AND SdlReservationTypes.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
                    }
                    // The WHERE clause fixes both grouped columns, so at most one row comes back.
                    // When nothing matches, grouping returns no row rather than a row of zeros,
                    // and the Rows.Count check below relies on that.
                    lSql += " GROUP BY SdReservations.IsActive,SdReservations.VenueID";

                    List<DBParam> lDBParams = new List<DBParam>();
                    DBParam lPram = new DBParam();
                    lPram.Name = "@Date";
                    lPram.DBType = DbType.DateTime;
                    // The same @Date parameter list serves both queries of the day.
                    lPram.Value = lDate.AddDays(lDay);
                    lDBParams.Add(lPram);
                    DataTable lLastOccDataTable = HelperClass.GetDataSetTable(HelperClass.GetDataSet(lSql, lDBParams));
                    DataTable lDataT = HelperClass.GetDataSetTable(HelperClass.GetDataSet(lSqlT, lDBParams));
                    // These defaults describe a day with no reservations: zero guests and full
                    // capacity.
                    lItemArray[lRow].mRooms = 0;
                    lItemArray[lRow].mAdults = 0;
                    lItemArray[lRow].mChild1 = 0;
                    lItemArray[lRow].mChild2 = 0;
                    lItemArray[lRow].mChild3 = 0;
                    lItemArray[lRow].mAccValue = 0;
                    lItemArray[lRow].mMaxRooms = lTotalRooms;
                    lItemArray[lRow].mMaxPax = lTotalMaxPax;
                    

                    if (lLastOccDataTable.Rows.Count > 0)
                    {
                        foreach (DataRow lRowNow in lLastOccDataTable.Rows)
                        {
                            // When Utils.SQLObjectGetId gives -1 the figure is stored as 0;
                            // otherwise the value is converted directly.
                            lItemArray[lRow].mRooms = Utils.SQLObjectGetId(lRowNow[0]) == -1 ? 0 : Convert.ToInt32(lRowNow[0]);
                            lItemArray[lRow].mAdults = Utils.SQLObjectGetId(lRowNow[1]) == -1 ? 0 : Convert.ToInt32(lRowNow[1]);
                            lItemArray[lRow].mChild1 = Utils.SQLObjectGetId(lRowNow[2]) == -1 ? 0 : Convert.ToInt32(lRowNow[2]);
                            lItemArray[lRow].mChild2 = Utils.SQLObjectGetId(lRowNow[3]) == -1 ? 0 : Convert.ToInt32(lRowNow[3]);
                            lItemArray[lRow].mChild3 = Utils.SQLObjectGetId(lRowNow[4]) == -1 ? 0 : Convert.ToInt32(lRowNow[4]);
                            // Capacity for the night minus complimentary rooms; for example, 20
                            // rooms with 2 complimentary gives 18. The Complimentary test comes
                            // first, so columns 5 and 6, which exist only in non-complimentary
                            // mode, are never read when they are absent.
                            lItemArray[lRow].mMaxRooms = lTotalRooms - (pOccGraphStruct.Complimentary ? 0 : Utils.SQLObjectGetId(lRowNow[5]) == -1 ? 0 : Convert.ToInt32(lRowNow[5]));
                            lItemArray[lRow].mMaxPax = lTotalMaxPax - (pOccGraphStruct.Complimentary ? 0 : Utils.SQLObjectGetId(lRowNow[6]) == -1 ? 0 : Convert.ToInt32(lRowNow[6]));
                        }
                    }
                    if (lDataT.Rows.Count > 0)
                    {
                        foreach (DataRow lRowNow in lDataT.Rows)
                        {
                            // SUM without GROUP BY yields one row, and its value becomes the day's
                            // accommodation value.
                            lItemArray[lRow].mAccValue = Utils.SQLObjectGetDecimal(lRowNow[0]);
                        }
                    }
                    lRow++;
                }
                // Totals are always computed, and the workbook is written only when not view-only.
                // printGraph must follow printOccDetails because it uses the final mRow.
                if (mViewOnly)
                {
                    viewOccDetails(lItemArray, pProductTypes, pOccGraphStruct);
                }
                else
                {
                    viewOccDetails(lItemArray, pProductTypes, pOccGraphStruct);
                    printOccDetails(lItemArray);
                    printGraph();
                }
                
            }
            catch (Exception Ex)
            {
                // Rethrows as a plain Exception that keeps the message and carries the original as
                // InnerException.
                throw new Exception(Ex.Message, Ex);
            }
        }

        /// <summary>
        /// Every piece starts with " AND " so the result can be appended after an existing WHERE
        /// clause; an empty string means no reservation filter.
        /// </summary>
        private string getResSQLString(List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            string lWhereStr = "";

            // Get Nationality filtering started
            if (pOccGraphStruct.Nationality > -1)
            {
                lWhereStr = lWhereStr +
                            " AND SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SlCountries") + " (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + GarletorCache.GetSharedTableName("SlCountries") + ".CountryID " +
                            "WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".CountryID = " + pOccGraphStruct.Nationality + " )";
            }

            if (pOccGraphStruct.Type > -1)
            {
                lWhereStr = lWhereStr +
                            " AND SdReservations.ReservationTypeID = " + pOccGraphStruct.Type;
            }

            if (pOccGraphStruct.ReservationStatus > -1)
            {
                lWhereStr = lWhereStr +
                            " AND SdReservations.ReservationStatusID = " + pOccGraphStruct.ReservationStatus;
            }

            if (pOccGraphStruct.ResText1 > -1)
            {
                lWhereStr = lWhereStr +
                            " AND SdReservations.ContactID IN (SELECT ContactID FROM " + GarletorCache.GetSharedTableName("SdContacts") + " (NOLOCK) LEFT OUTER JOIN SdlMarketCategories (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID = SdlMarketCategories.MarketCategoryID" +
                            " WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".MarketCategoryID= " + pOccGraphStruct.ResText1 + " )";
            }

            if (pOccGraphStruct.BusSource > -1)
            {
                lWhereStr = lWhereStr +
                            " AND SdReservations.ReferalID = " + pOccGraphStruct.BusSource;
            }

            // Same three-way rule as in getOccInfo: exactly -1 adds nothing.
            if (pOccGraphStruct.BookedBy > -1)
            {
                lWhereStr = lWhereStr +
                                    " AND SdReservations.Other_AccountID = " + pOccGraphStruct.BookedBy;
            }
            else if (pOccGraphStruct.BookedBy < -1)
            {
                lWhereStr += " AND SdReservations.Other_AccountID IS NULL";
            }


            if (pOccGraphStruct.PayResp > -1)
            {
                lWhereStr = lWhereStr +
                                    " AND SdReservations.Agent_AccountID = " + pOccGraphStruct.PayResp;
            }
            else if (pOccGraphStruct.PayResp < -1)
            {
                lWhereStr += " AND SdReservations.Agent_AccountID IS NULL";
            }

            // Now we check which product type(s) to search for
            // First check if we are looking for a specific type
            if (pOccGraphStruct.Product)
            {
                // A single product takes the place of the type list.
                if (pOccGraphStruct.Room > -1)
                {
                    lWhereStr = lWhereStr +
                                    " AND SdReservations.ProductID = " + pOccGraphStruct.Room;
                }
                else
                {
                    //If we are looking for more than 1 then go through the product list          
                    for (int a = 0; a < pProductTypes.Count; a++)
                    {
                        // With type IDs 3 and 7 the result is " AND (SdReservations.ProductID IN
                        // (... = 3) OR SdReservations.ProductID IN (... = 7))". The opening
                        // bracket comes with the first item and the closing one with the last, so
                        // the ORs stay grouped under one AND. An empty list adds nothing, and a
                        // null list throws when Count is read.
                        if (a == 0)
                        {
                            lWhereStr += " AND (SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                        }
                        else
                        {
                            lWhereStr += " OR SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                        }
                        // If we are at the end of our list then add the closing bracket
                        if (a == pProductTypes.Count - 1)
                        {
                            lWhereStr += ")";
                        }
                    }
                }
            }
            else// We are looking at the product type instead
            {
                //If we are looking for more than 1 then go through the product list          
                for (int a = 0; a < pProductTypes.Count; a++)
                {
                    // Same list building as above, used when Product is false.
                    if (a == 0)
                    {
                        lWhereStr += " AND (SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                    }
                    else
                    {
                        lWhereStr += " OR SdReservations.ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                    }
                    // If we are at the end of our list then add the closing bracket
                    if (a == pProductTypes.Count - 1)
                    {
                        lWhereStr += ")";
                    }
                }
            }
            return lWhereStr;
        }

        /// <summary>
        /// Builds the same product restriction for SdTransactions, with ProductID left unqualified
        /// because it is the transaction's own column. Reservation-level filters are added
        /// separately in getOccInfo.
        /// </summary>
        private string getTransSQLString(List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            string lWhereStr = "";
            // Transactions of no-show reservations are always left out, matching the NoShow test
            // in the occupancy query.
            lWhereStr = lWhereStr + " AND ReservationID IN (SELECT ReservationID FROM SdReservations (NOLOCK) WHERE NoShow=" + DatabaseHandler.SQLBoolean(false) + ")";
            // Now we check which product type(s) to search for
            // First check if we are looking for a specific type
            if (pOccGraphStruct.Product)
            {
                if (pOccGraphStruct.Room > -1)
                {
                    lWhereStr = lWhereStr +
                                    " AND ProductID = " + pOccGraphStruct.Room;
                }
                else
                {
                    //If we are looking for more than 1 then go through the product list          
                    for (int a = 0; a < pProductTypes.Count; a++)
                    {
                        // Builds the same bracketed OR list as getResSQLString, here on the
                        // transaction's ProductID.
                        if (a == 0)
                        {
                            lWhereStr += " AND (ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                        }
                        else
                        {
                            lWhereStr += " OR ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                        }
                        // If we are at the end of our list then add the closing bracket
                        if (a == pProductTypes.Count - 1)
                        {
                            lWhereStr += ")";
                        }
                    }
                }
            }
            else// We are looking at the product type instead
            {
                //If we are looking for more than 1 then go through the product list          
                for (int a = 0; a < pProductTypes.Count; a++)
                {
                    if (a == 0)
                    {
                        lWhereStr += " AND (ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                    }
                    else
                    {
                        lWhereStr += " OR ProductID IN (SELECT ProductID From SdlProducts (NOLOCK) WHERE ProductTypeID = " + pProductTypes[a].TypeID.ToString() + ")";
                    }
                    // If we are at the end of our list then add the closing bracket
                    if (a == pProductTypes.Count - 1)
                    {
                        lWhereStr += ")";
                    }
                }
            }
            return lWhereStr;
        }

        /// <summary>
        /// Counts each active, visible accommodation product in GarletorCache.Products as one room
        /// and adds its product type's MaxPax to the bed count. Both figures are for a single
        /// night, and both stay 0 when the cached list is null.
        /// </summary>
        private void getTotalRooms(out int totalRooms, out int totalMaxPax, List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            //Set default returns
            totalRooms = 0;
            totalMaxPax = 0;

            if (GarletorCache.Products != null)
            {
                foreach (SdhProduct P in GarletorCache.Products)
                {
                    if (P.IsActive && GarletorCache.IsAccommodation(P.ProductID) && !P.IsHidden) // is product active?
                    {
                        // With Product set and Room above -1, only that product is counted. With
                        // Product set and Room at -1 or less, no further product check is made
                        // here.
                        if (pOccGraphStruct.Product)
                        {
                            // are we checking an individual product?
                            if (pOccGraphStruct.Room > -1)
                            {
                                //If so we check the passed in value against the list of products
                                if (P.ProductID != pOccGraphStruct.Room)
                                {
                                    // if it isn't one we're looking for then continue
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Get product Type from list and see if it matches the Current Product Type of the product we are checking against
                            int lProductTypeID = pProductTypes.Find(PT => PT.TypeID == P.ProductTypeID).TypeID;
                            // The product is counted only when the list gives a TypeID above zero
                            // for its ProductTypeID.
                            if (lProductTypeID <= 0)
                            {
                                // Not the one
                                continue;
                            }

                        }

                        //Add 1 to the total count
                        totalRooms++;

                        //Now sort out how many pax max on this product
                        foreach(var ProductType in GarletorCache.ProductTypes)
                        {
                            // Only the first active matching type adds its MaxPax. A product whose
                            // type is missing or inactive still counts as a room but adds no beds.
                            if (ProductType.ProductTypeID == P.ProductTypeID && ProductType.IsActive)
                            {
                                totalMaxPax += ProductType.MaxPax;
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Folds the per-day items into the totals fields of a copy of the filter struct and stores
        /// that copy in mRefreshCalculateViewData. pOccGraphStruct is passed by value, so the
        /// caller's struct is not changed.
        /// </summary>
        private void viewOccDetails(OccItem[] pItemArray, List<TypeStruct> pProductTypes, OccGraphStruct pOccGraphStruct)
        {
            int lDayAdults, lDayChild1, lDayChild2, lDayChild3, lDayOcc, lDayTotalGuests;
            int lChildrenNight;
            decimal lAccval, lTotalAccVal;
            int lMaxRooms = 0, lMaxPax = 0;
            int lTotalRooms = 0, lTotalMaxPax = 0;
            lAccval = 0;
            lChildrenNight = 0;
            lDayAdults = 0;
            lDayChild1 = 0;
            lDayChild2 = 0;
            lDayChild3 = 0;
            lDayOcc = 0;
            lDayTotalGuests = 0;
            lTotalAccVal = 0;

            // Recomputed single-night capacity, stored as TotalRooms and TotalBeds and used only
            // to decide whether the percentages are 0.
            getTotalRooms(out lTotalRooms, out lTotalMaxPax, pProductTypes, pOccGraphStruct);

            for (int a = 0; a < pItemArray.Length; a++)
            {
                lDayAdults += pItemArray[a].mAdults;
                lDayChild1 += pItemArray[a].mChild1;
                lDayChild2 += pItemArray[a].mChild2;
                lDayChild3 += pItemArray[a].mChild3;
                lDayOcc += pItemArray[a].mRooms;
                // Guests for the day are adults plus the three child groups, so BedNights counts
                // people per night.
                lDayTotalGuests += pItemArray[a].mAdults + pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3;
                lTotalAccVal += pItemArray[a].mAccValue;
                // Capacity is summed per day so the percentage compares like with like; 3 days of
                // 10 rooms with 1 complimentary room each gives 27.
                lMaxRooms += pItemArray[a].mMaxRooms;
                lMaxPax += pItemArray[a].mMaxPax;
                lChildrenNight += pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3;
            }
            pOccGraphStruct.AdultNight = lDayAdults;
            pOccGraphStruct.ChildrenNight = lChildrenNight;
            pOccGraphStruct.AccValue = lTotalAccVal;
            pOccGraphStruct.RoomNights = lDayOcc;
            pOccGraphStruct.BedNights = lDayTotalGuests;
            pOccGraphStruct.TotalRooms = lTotalRooms;
            pOccGraphStruct.TotalBeds = lTotalMaxPax;
            // Room Occupancy
            if (lTotalRooms > 0)
            {
                // With 18 room nights against 27, this gives 100 * 18 / 27 = 66.67. A zero sum is
                // replaced by 1 to avoid dividing by zero.
                lAccval = 100 * (decimal)lDayOcc / (decimal)(lMaxRooms == 0 ? 1 : lMaxRooms);
                pOccGraphStruct.RoomOcc = lAccval;
            }
            else
            {
                pOccGraphStruct.RoomOcc = 0.00m;
            }
            // Bed Occupancy
            if (lTotalMaxPax > 0)
            {
                // Bed occupancy divides the guests by the summed per-day MaxPax, using the same
                // zero guard.
                lAccval = 100 * (decimal)lDayTotalGuests / (decimal)(lMaxPax == 0 ? 1 : lMaxPax);
                pOccGraphStruct.BedOcc = lAccval;
            }
            else
            {
                pOccGraphStruct.BedOcc = 0.00m;
            }
            mRefreshCalculateViewData = pOccGraphStruct;
        }

        private void printOccDetails(OccItem[] pItemArray)
        {
            int lChild1, lChild2, lChild3, lDayAdults, lDayChild1, lDayOcc, lDayTotalGuests;
            decimal lTotalAccVal;
            double lTotalRooms = 0, lTotalMaxPax = 0;
            lChild1 = 0;
            lChild2 = 0;
            lChild3 = 0;
            lDayAdults = 0;
            lDayChild1 = 0;
            lDayOcc = 0;
            lDayTotalGuests = 0;
            lTotalAccVal = 0;

            // 
            // Set up standard report settings
            // 
            mExcelView.setPageOrientation(true);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Name);

            mRow++;
            mExcelView.setRowFontBold(mRow);
            // mEndDate holds 23:59:59 of the end day, so its Date part is the requested end day.
            mExcelView.setCellValue(mRow, mCol, "Occupancy for " + mStartDate.Date.ToString("dd/MM/yyyy") + " to " + mEndDate.Date.ToString("dd/MM/yyyy"));

            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Generated on " + DateTime.Now.ToString("dd/MM/yyyy  HH:mm:ss"));

            mRow++;
            mExcelView.setCellValue(mRow++, mCol, "Occupancy Graph for user specified criteria.");

            mRow++;
            mCol = 1;
            // Fixed header row, so data starts at row 48, the first row printGraph charts.
            // Changing this row means changing printGraph too.
            mRow = 47;

            // Set up header texts
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Date");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Left);
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setCellValue(mRow, mCol, "Room Nights");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);

            // Column C holds the rooms still free each day; it is hidden, but the room chart uses
            // it.
            mExcelView.setColWidthHidden(mCol);
            mExcelView.setColFormat(mCol++, "0");

            mExcelView.setCellValue(mRow, mCol, "Bed Nights");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);

            // Bed nights avail (hidden)
            mExcelView.setColWidthHidden(mCol);
            // Column E, also hidden, holds the beds still free each day for the bed chart.
            mExcelView.setColFormat(mCol++, "0");

            mExcelView.setCellValue(mRow, mCol, "Adults Per Night");
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);

            // The header cell is formatted as text before the venue's child label is written into
            // it.
            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child1Text);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child2Text);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            mExcelView.setCellFormatText(mRow, mCol);
            mExcelView.setCellValue(mRow, mCol, GarletorCache.ActiveVenue.Child3Text);
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 17);

            mExcelView.setCellValue(mRow, mCol, "Room Nights %");
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 12);

            mExcelView.setCellValue(mRow, mCol, "Bed Nights %");
            mExcelView.setColFormat(mCol, "0.00");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 10);

            // The mRow++ here moves the cursor to the first data row, 48.
            mExcelView.setCellValue(mRow++, mCol, "Acc Value");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColAlignment(mCol, HorizontalAlignment.Right);
            mExcelView.setColWidth(mCol++, 16);


            // Loop Through Array:
            for (int a = 0; a < pItemArray.Length; a++)
            {
                // Set up Date
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, mStartDate.AddDays(a).ToString("dd/MM/yyyy"));
                // Room nights are the number of reservations staying that night.
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mRooms);

                // Rooms avail (hidden)
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mMaxRooms - pItemArray[a].mRooms);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mAdults + pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3);
                // Beds free that night are MaxPax less every guest; with 10 beds and 7 guests this
                // gives 3.
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mMaxPax - (pItemArray[a].mAdults + pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3));
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mAdults);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mChild1);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mChild2);
                mExcelView.setCellValue(mRow, mCol++, pItemArray[a].mChild3);

                // Per-day percentages. A zero capacity is replaced by 1 so the cell shows 0.00;
                // for example, 9 rooms occupied out of 18 gives 50.00.
                mExcelView.setCellValue(mRow, mCol++, ((double)pItemArray[a].mRooms / (pItemArray[a].mMaxRooms == 0 ? 1 : pItemArray[a].mMaxRooms) * 100).ToString("0.00"));
                mExcelView.setCellValue(mRow, mCol++, ((double)(pItemArray[a].mAdults + pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3) / (pItemArray[a].mMaxPax == 0 ? 1 : pItemArray[a].mMaxPax) * 100).ToString("0.00"));
                // The mRow++ after the last column moves to the next day's row.
                mExcelView.setCellValue(mRow++, mCol, pItemArray[a].mAccValue.ToString("0.00"));

                //Add to Totals
                lDayAdults += pItemArray[a].mAdults;
                lDayChild1 += pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3;
                lDayOcc += pItemArray[a].mRooms;
                lDayTotalGuests += pItemArray[a].mAdults + pItemArray[a].mChild1 + pItemArray[a].mChild2 + pItemArray[a].mChild3;
                lTotalAccVal += pItemArray[a].mAccValue;

                lChild1 += pItemArray[a].mChild1;
                lChild2 += pItemArray[a].mChild2;
                lChild3 += pItemArray[a].mChild3;

                // Capacity summed over the days, used for the totals percentages.
                lTotalRooms += pItemArray[a].mMaxRooms;
                lTotalMaxPax += pItemArray[a].mMaxPax;
            }
            mCol = 1;

            // 
            // Print out results totals
            // 
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Grand Totals");

            mExcelView.setCellValue(mRow, mCol++, lDayOcc);
            // Leaves hidden column C empty; the increment two lines below does the same for column
            // E.
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lDayTotalGuests);
            mCol++;
            mExcelView.setCellValue(mRow, mCol++, lDayAdults);
            mExcelView.setCellValue(mRow, mCol++, lChild1);
            mExcelView.setCellValue(mRow, mCol++, lChild2);
            mExcelView.setCellValue(mRow, mCol++, lChild3);

            // Overall room percentage: room nights over the summed per-day capacity, the same
            // ratio viewOccDetails stores as RoomOcc.
            mExcelView.setCellValue(mRow, mCol++, (((double)lDayOcc) / lTotalRooms * 100).ToString("0.00"));
            mExcelView.setCellValue(mRow, mCol++, (((double)lDayTotalGuests) / lTotalMaxPax * 100).ToString("0.00"));
            // The final mRow++ leaves mRow two rows below the last data row, which printGraph
            // relies on.
            mExcelView.setCellValue(mRow++, mCol, lTotalAccVal.ToString("0.00"));
        }

        private void printGraph()
        {
            // Charts rows 48 to mRow - 2. After three days, data sits on rows 48 to 50, totals on
            // 51, and mRow is 52, so 52 - 2 = 50 and the totals row stays out. Column A supplies
            // the dates, and B and C the occupied and free rooms. Because B plus C is that night's
            // capacity, the 100% stacked line shows B as the share of capacity used.
            mExcelView.CreateChart(5, 60, 650, 450, "48", Convert.ToString(mRow - 2), "A", "B", "C", "Room Occupancy for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy"), ClosedXML.ChartTypes.xlLineStacked100);
            // Same chart for beds, using bed nights in D and free beds in E.
            mExcelView.CreateChart(650, 60, 650, 450, "48", Convert.ToString(mRow - 2), "A", "D", "E", "Bed Occupancy for " + mStartDate.ToString("dd MMMM yyyy") + " - " + mEndDate.ToString("dd MMMM yyyy"), ClosedXML.ChartTypes.xlLineStacked100);
        }

        public byte[] GetBytes()
        {
            // Serialises the workbook filled by the constructor; CalcOccupancyGraph calls leave it
            // unchanged.
            return mExcelView.GetAsStreamBytes();
        }

        /// <summary>
        /// One day's figures. mMaxRooms and mMaxPax are that night's capacity, net of complimentary
        /// rooms and beds unless the Complimentary flag was set.
        /// </summary>
        public struct OccItem
        {
            public int mAdults;
            public int mChild1;
            public int mChild2;
            public int mChild3;
            /// <summary>
            /// Reservations staying that night, each counted as one room.
            /// </summary>
            public int mRooms;
            public int mMaxRooms;
            public int mMaxPax;
            /// <summary>
            /// Sum of that day's transaction amounts.
            /// </summary>
            public decimal mAccValue;
        };


    }
}
