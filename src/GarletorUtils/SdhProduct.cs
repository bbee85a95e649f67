using GarletorUtils.Enums;

namespace GarletorUtils
{
    /// <summary>
    /// A product of the venue (a room, a conference room, an extra).
    /// </summary>
    public class SdhProduct
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public bool IsHidden { get; set; }
    }

    /// <summary>
    /// A product type; ProductTypeType says what kind of products it holds.
    /// </summary>
    public class SdhProductType
    {
        public int ProductTypeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ProductTypeTypes ProductTypeType { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// The most guests one product of this type sleeps.
        /// </summary>
        public int MaxPax { get; set; }
    }

    /// <summary>
    /// A rate table that reservations are charged by.
    /// </summary>
    public class SdhRateName
    {
        public int RateNameID { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }

    public class GarletorProducts
    {
        /// <summary>
        /// ProductTypeType values.
        /// </summary>
        public enum ProdTypes
        {
            Accommodation = 0,
            Service = 1,
            Conference = 2
        }
    }
}
