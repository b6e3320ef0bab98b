namespace MelveVia.Migrate.Migration.Core
{
    using System.ComponentModel;

    /// <summary>
    /// The NotesSentItemsDestination enum.
    /// </summary>
    public enum NotesSentItemsDestination
    {
        /// <summary>
        /// Defines the Sent Items only.
        /// </summary>
        [Description("Sent Items")]
        SentItemsOnly,

        /// <summary>
        /// Defines the Folder Within Sent Items.
        /// </summary>
        [Description("Folder Within Sent Items")]
        SentItemsFolder,

        /// <summary>
        /// Defines the Original folder.
        /// </summary>
        [Description("Original Folder")]
        OriginalFolder,

        // Other spellings that callers use for the values above.
        Inbox = SentItemsOnly,
        Mirror = SentItemsFolder,
        Folder = OriginalFolder,
    }
}
