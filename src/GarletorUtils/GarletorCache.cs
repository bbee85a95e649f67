namespace GarletorUtils
{
    /// <summary>
    /// The logged-in venue and its lookup lists. The hotel program fills it; the reports read it.
    /// </summary>
    public static class GarletorCache
    {
        public static GarletorVenue ActiveVenue { get; set; }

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
    }
}
