using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    /// <summary>
    /// Which well-known Outlook folders have a place in a Gmail mailbox. Mail of the sync-issue,
    /// search, outbox and recoverable-items folders is not exported; user folders and the other
    /// well-known folders are.
    /// </summary>
    public static class GmailWellKnownFolderFilter
    {
        public static bool ShouldExportToGmail(MsGraphEnumUtil.WellKnownFolderType folderType)
        {
            return GetUnsupportedReason(folderType) == null;
        }

        /// <summary>
        /// Why the folder is not exported, or null when it is.
        /// </summary>
        public static string GetUnsupportedReason(MsGraphEnumUtil.WellKnownFolderType folderType)
        {
            switch (folderType)
            {
                case MsGraphEnumUtil.WellKnownFolderType.SyncIssues:
                case MsGraphEnumUtil.WellKnownFolderType.Conflicts:
                case MsGraphEnumUtil.WellKnownFolderType.LocalFailures:
                case MsGraphEnumUtil.WellKnownFolderType.ServerFailures:
                    return "sync issues folder";
                case MsGraphEnumUtil.WellKnownFolderType.SearchFolders:
                    return "search folder";
                case MsGraphEnumUtil.WellKnownFolderType.Outbox:
                    return "outbox (unsent mail)";
                case MsGraphEnumUtil.WellKnownFolderType.RecoverableItemsRoot:
                case MsGraphEnumUtil.WellKnownFolderType.RecoverableItemsDeletions:
                case MsGraphEnumUtil.WellKnownFolderType.RecoverableItemsPurges:
                case MsGraphEnumUtil.WellKnownFolderType.RecoverableItemsVersions:
                case MsGraphEnumUtil.WellKnownFolderType.RecoverableItemsDiscoveryHolds:
                    return "recoverable items folder";
                default:
                    return null;
            }
        }
    }
}
