using System;
using System.Collections.Generic;
using GarletorUtils.Enums;

namespace GarletorUtils
{
    /// <summary>
    /// The logged-in venue and its lookup lists. The hotel program fills it; the reports read it.
    /// </summary>
    public static class GarletorCache
    {
        public static GarletorVenue ActiveVenue { get; set; }
        public static List<GarletorUser> Users { get; set; }

        /// <summary>
        /// The venue's products, in display order.
        /// </summary>
        public static List<SdhProduct> Products { get; set; }
        public static List<SdhProductType> ProductTypes { get; set; }
        public static List<GarletorPaymentType> PaymentTypes { get; set; }
        public static List<GarletorExpenseType> ExpenseTypes { get; set; }
        public static List<SdhTerminal> Terminals { get; set; }
        public static List<SdhRateName> RateNames { get; set; }

        /// <summary>
        /// The database that holds the tables shared between venues; empty when they sit in the
        /// venue's own database.
        /// </summary>
        public static string SharedDatabaseName { get; set; }

        /// <summary>
        /// The table name as SQL should use it: prefixed with the shared database where there is one.
        /// </summary>
        public static string GetSharedTableName(string pTableName)
        {
            return string.IsNullOrEmpty(SharedDatabaseName) ? pTableName : SharedDatabaseName + ".dbo." + pTableName;
        }

        /// <summary>
        /// "First Last" of the cached user; "" for a user not in the cache.
        /// </summary>
        public static string UserDisplayName(int pUserID)
        {
            GarletorUser user = Users == null ? null : Users.Find(u => u.UserID == pUserID);
            return user == null ? "" : (user.FirstName + " " + user.LastName).Trim();
        }

        /// <summary>
        /// True when the product's type is an accommodation type.
        /// </summary>
        public static bool IsAccommodation(int pProductID)
        {
            SdhProduct product = Products == null ? null : Products.Find(p => p.ProductID == pProductID);
            SdhProductType type = product == null || ProductTypes == null ? null : ProductTypes.Find(t => t.ProductTypeID == product.ProductTypeID);
            return type != null && type.ProductTypeType == ProductTypeTypes.Accommodation;
        }

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        /// <summary>
        /// True when the amount is zero to the cent.
        /// </summary>
        public static bool IsZero(decimal pValue)
        {
            return Math.Round(pValue, 2) == 0;
        }
    }
}
