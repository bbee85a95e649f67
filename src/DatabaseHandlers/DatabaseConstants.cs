namespace DatabaseHandlers
{
    /// <summary>
    /// Names of the tables that are shared between venues.
    /// </summary>
    public static class DatabaseConstants
    {
        public const string CONTACTS_TABLE = "SdContacts";
        public const string ACCOUNTS_TABLE = "SdAccounts";
    }
}
