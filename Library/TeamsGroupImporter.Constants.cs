/// <summary>
/// The names and texts that TeamsGroupImporter reads and that no other file holds.
/// </summary>
internal sealed partial class TeamsGroupImporter
{
    // The channel keys of the export's key values, as the Space import reads them from the same dictionary.
    private const string ChannelNameDisplay = "ChannelNameKey";
    private const string ChannelNameId = "ChannelIdKey";

    // Prefix of the per-channel state list; with the 32-character MD5 it stays within the list title's 50 characters.
    private const string MigrationMetadataName = "Msg-";

    private const string ManualStop = "Migration stopped manually";
    private const string SuccessMessage = "Migration OK";
    private const string SkipMessageAlreadyExists = "Member already exists";
    private const string MessageAlreadyMigratedWarning = "Message already migrated";
    private const string TeamMessagesCompleted = "Team messages completed: ";

    private static class Seperators
    {
        public const string UNIQUE_HISTORY_ID_SEPERATOR = "|";
    }

    /// <summary>The result details of the items that the importer records.</summary>
    private static class ItemClassType
    {
        public const string ITEM_MESSAGE_EXPORT = "Channel message";
        public const string ITEM_OTHER_SHAREPOINT_DRIVE = "SharePoint drive item";
        public const string ITEM_GROUP_MEMBER_EXPORT = "Group member";
        public const string ITEM_GROUP_MEMBER_SKIP = "Group member skipped";
    }

    /// <summary>The columns of the exported chat messages (InternalObjects.InternalChatMessage) that the import filters on.</summary>
    private static class CoreConstants
    {
        public const string COLUMN_NAME_USER_ID = "UserId";
        public const string COLUMN_NAME_EXPORT_ID = "ChannelId";
        public const string COLUMN_NAME_IMPORT_RELATED_ID = "ConversationId";
    }
}
