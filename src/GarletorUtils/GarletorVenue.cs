using System;
using System.Collections.Generic;
using System.Data;
using DatabaseHandlers;
using GarletorUtils.Structs;
using SBase;

namespace GarletorUtils
{
    /// <summary>
    /// The venue a report is made for.
    /// </summary>
    public class GarletorVenue
    {
        public int VenueID { get; set; }
        public string Name { get; set; }
        public string CurrencySymbol { get; set; }

        // The venue's own captions for the contact and reservation user fields.
        public string ContactText1 { get; set; }
        public string ContactText2 { get; set; }
        public string ReservationText1 { get; set; }
        public string ReservationText2 { get; set; }
        public string ReservationText3 { get; set; }
        public string ReservationText4 { get; set; }

        // The venue's names for its three child age bands.
        public string Child1Text { get; set; }
        public string Child2Text { get; set; }
        public string Child3Text { get; set; }

        /// <summary>
        /// The number of active reservations on each product of GarletorCache.Products, in that
        /// order, that overlap pStart to pEnd; 0 means the product is free.
        /// </summary>
        public List<int> CountReservationsOnAllProducts(DateTime pStart, DateTime pEnd, string pArg3, string pArg4, int pArg5)
        {
            IEnumerable<DataRow> mRows = GarletorLookups.Rows(
                "SELECT ProductID, COUNT(ReservationID) FROM SdReservations WITH (NOLOCK)" +
                " WHERE VenueID = @VenueID AND IsActive = " + DatabaseHandler.SQLBoolean(true) +
                " AND NoShow = " + DatabaseHandler.SQLBoolean(false) +
                " AND DateArrival < @End AND DateDepart > @Start GROUP BY ProductID",
                new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = VenueID },
                new DBParam { Name = "@Start", DBType = DbType.DateTime, Value = pStart },
                new DBParam { Name = "@End", DBType = DbType.DateTime, Value = pEnd });

            Dictionary<int, int> mCounts = new Dictionary<int, int>();
            foreach (DataRow mRow in mRows)
            {
                mCounts[Utils.SQLObjectGetId(mRow[0])] = Utils.SQLObjectGetId(mRow[1]);
            }
            List<int> mResult = new List<int>();
            foreach (SdhProduct mProduct in GarletorCache.Products)
            {
                int mCount;
                mResult.Add(mCounts.TryGetValue(mProduct.ProductID, out mCount) ? mCount : 0);
            }
            return mResult;
        }
    }
}
