namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    /// <summary>
    /// Error texts of the Graph calendar and category helpers. ErrEntityIsNull and
    /// ErrCategoryMessage frame the user's address: ErrEntityIsNull + user + ErrCategoryMessage.
    /// </summary>
    public static class GraphErrorMessages
    {
        public const string ErrNotConnected = "The Microsoft Graph service is not connected.";
        public const string ErrEntityIsNull = "Microsoft Graph returned no data for '";
        public const string ErrCategoryMessage = "' while reading the mailbox's categories or calendars.";
    }
}
