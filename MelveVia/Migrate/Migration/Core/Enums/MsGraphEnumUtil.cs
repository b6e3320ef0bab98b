namespace MelveVia.Migrate.Migration.Core.Enums
{
    /// <summary>
    /// Enums of Microsoft Graph mail, shared by the Graph exporter and its folder services.
    /// </summary>
    public static class MsGraphEnumUtil
    {
        /// <summary>
        /// The well-known mail folders of a Graph mailbox; None is a user folder. The *Folder names
        /// are other spellings of the same folders.
        /// </summary>
        public enum WellKnownFolderType
        {
            None,
            Inbox,
            Drafts,
            SentItems,
            DeletedItems,
            Outbox,
            JunkEmail,
            Archive,
            ConversationHistory,
            Clutter,
            Scheduled,
            SyncIssues,
            Conflicts,
            LocalFailures,
            ServerFailures,
            SearchFolders,
            RecoverableItemsRoot,
            RecoverableItemsDeletions,
            RecoverableItemsPurges,
            RecoverableItemsVersions,
            RecoverableItemsDiscoveryHolds,
            InboxFolder = Inbox,
            SentItemsFolder = SentItems,
            DeletedItemsFolder = DeletedItems,
            ArchiveFolder = Archive,
        }
    }
}
