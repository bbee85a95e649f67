namespace GarletorUtils
{
    /// <summary>
    /// The logged-in venue and its lookup lists. The hotel program fills it; the reports read it.
    /// </summary>
    public static class GarletorCache
    {
        public static GarletorVenue ActiveVenue { get; set; }
    }
}
