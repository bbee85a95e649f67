namespace GarletorUtils
{
    /// <summary>
    /// The venue a report is made for.
    /// </summary>
    public class GarletorVenue
    {
        public string Name { get; set; }
        public string CurrencySymbol { get; set; }
    }
}
