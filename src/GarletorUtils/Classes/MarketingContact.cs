/*
 * A plain holder of settable contact values with no logic; nothing checks, trims or formats them,
 * and NumberOfVisits defaults to zero.
 */
namespace GarletorUtils.Classes
{
    /// <summary>
    /// A guest's contact details for marketing.
    /// </summary>
    public class MarketingContact
    {
        public string TitleName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string CellNumber { get; set; }
        public int NumberOfVisits { get; set; }
        public string AddressCountryName { get; set; }
        public string AddressPostalProv { get; set; }
        public string AddressPostalCity { get; set; }
        public string AddressPostalCode { get; set; }
    }
}
