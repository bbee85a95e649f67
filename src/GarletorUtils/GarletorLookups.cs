/*
 * Loads the venue's lookup tables and single names from the database through GarletorLookups. Rows
 * runs a query through HelperClass and copies the first table's rows into a list, so the query
 * runs only once per call. Each LoadAll maps those rows by column position into its struct. The
 * single-name lookups pass one integer as @ID and read the first column of the first row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarletorUtils.Enums;
using GarletorUtils.Structs;
using SBase;
using TorteBex;

namespace GarletorUtils
{
    // The venue's lookup tables and single values, read from the database.

    public class SdhProductTypes
    {
        public static IEnumerable<SdhProductType> LoadAll()
        {
            // Columns are read by index, so the SELECT list order must match r[0] to r[5]. The
            // mapping is lazy: every enumeration of the result builds new objects from the already
            // loaded rows.
            return GarletorLookups.Rows("SELECT ProductTypeID, Name, Description, ProductTypeType, IsActive, MaxPax FROM GarletorProductTypes WITH (NOLOCK)")
                .Select(r => new SdhProductType
                {
                    ProductTypeID = Utils.SQLObjectGetId(r[0]), Name = Utils.SQLObjectGetString(r[1]), Description = Utils.SQLObjectGetString(r[2]),
                    ProductTypeType = (ProductTypeTypes)Utils.SQLObjectGetId(r[3]), IsActive = Utils.SQLGetObjectBoolean(r[4]), MaxPax = Utils.SQLObjectGetId(r[5])
                });
        }
    }

    public class GarletorExpenseTypes
    {
        public static IEnumerable<GarletorExpenseType> LoadAll()
        {
            return GarletorLookups.Rows("SELECT ExpenseTypeID, Name, Description, IsActive, ShowAsRefund FROM GarletorExpenseTypes WITH (NOLOCK)")
                .Select(r => new GarletorExpenseType
                {
                    ExpenseTypeID = Utils.SQLObjectGetId(r[0]), Name = Utils.SQLObjectGetString(r[1]), Description = Utils.SQLObjectGetString(r[2]),
                    IsActive = Utils.SQLGetObjectBoolean(r[3]), ShowAsRefund = Utils.SQLGetObjectBoolean(r[4])
                });
        }
    }

    public class GarletorPaymentTypes
    {
        public static IEnumerable<GarletorPaymentType> LoadAll()
        {
            return GarletorLookups.Rows("SELECT PaymentTypeID, Name, Description, IsActive FROM GarletorPaymentTypes WITH (NOLOCK)")
                .Select(r => new GarletorPaymentType
                {
                    PaymentTypeID = Utils.SQLObjectGetId(r[0]), Name = Utils.SQLObjectGetString(r[1]), Description = Utils.SQLObjectGetString(r[2]),
                    IsActive = Utils.SQLGetObjectBoolean(r[3])
                });
        }
    }

    public class SdhLevies
    {
        public static IEnumerable<LevyInfo> LoadAll()
        {
            // LevyInfo is filled through its fields rather than through properties.
            return GarletorLookups.Rows("SELECT LevyID, Name, Description FROM GarletorLevies WITH (NOLOCK)")
                .Select(r => new LevyInfo { mLevyID = Utils.SQLObjectGetId(r[0]), mName = Utils.SQLObjectGetString(r[1]), mDescription = Utils.SQLObjectGetString(r[2]) });
        }
    }

    public class SdhPosTab
    {
        /// <summary>
        /// The name of the POS revenue centre; "" when there is none.
        /// </summary>
        public static string GetPosRevenueCenterName(int pRevGroup)
        {
            return GarletorLookups.Name("SELECT Name FROM SdPOSRevenueCentres WITH (NOLOCK) WHERE RevGroup = @ID", pRevGroup);
        }
    }

    public class SdhProducts
    {
        /// <summary>
        /// The product's name; "" when there is none.
        /// </summary>
        public static string GetProductName(int pProductID)
        {
            return GarletorLookups.Name("SELECT Name FROM GarletorProducts WITH (NOLOCK) WHERE ProductID = @ID", pProductID);
        }
    }

    internal static class GarletorLookups
    {
        internal static IEnumerable<DataRow> Rows(string pSql, params DBParam[] pParams)
        {
            // ToList ends the dependence on the data set, so callers can enumerate the rows more
            // than once.
            return HelperClass.GetDataSetTable(HelperClass.GetDataSet(pSql, pParams.ToList())).Rows.Cast<DataRow>().ToList();
        }

        internal static string Name(string pSql, int pID)
        {
            return Utils.SQLObjectGetString(FirstValue(pSql, "@ID", pID));
        }

        /// <summary>
        /// The first column of the first row the query returns for the id; null when none.
        /// </summary>
        internal static object FirstValue(string pSql, string pIDName, int pID)
        {
            // The id is always sent as Int32 under the name given; a query with no rows gives no
            // row, and the method returns null.
            DataRow row = Rows(pSql, new DBParam { Name = pIDName, DBType = DbType.Int32, Value = pID }).FirstOrDefault();
            return row == null ? null : row[0];
        }
    }
}
