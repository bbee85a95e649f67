namespace GarletorUtils.Enums
{
    /// <summary>
    /// The kind of a product type, as the ProductTypeType column holds it.
    /// </summary>
    public enum ProductTypeTypes
    {
        Accommodation = 0,
        Conference = 2,
        Extras,
        VenueGeneral,
        // Older names of Accommodation, Extras and Conference.
        Standard = Accommodation,
        HotelExtras = Extras,
        ConferenceRoom = Conference
    }

    public class GarletorEnums
    {
        /// <summary>
        /// ProductTypeType values.
        /// </summary>
        public enum ProductTypeType
        {
            Accom = 0
        }
    }
}
