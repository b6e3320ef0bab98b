namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Type of delta token for incremental sync.
    /// </summary>
    public enum DeltaTokenType
    {
        /// <summary>
        /// The values are stored with published delta tokens, so keep the numbers fixed.
        /// </summary>
        None = 0,
        MailMessages = 1,
        MailFolders = 2,
        PerFolderMailMessages = 3,
        CalendarEvents = 4,
        CalendarList = 5,

        // Other spellings that callers use for the values above.
        Messages = MailMessages,
    }
}
