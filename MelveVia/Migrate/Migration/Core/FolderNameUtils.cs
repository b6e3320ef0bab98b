/*
 * Maps mail folders onto one normalized naming scheme and decides from it which folders take part
 * in a migration. Special folders (inbox, sent, drafts, deleted) get a bracketed prefix such as
 * "[!Inbox]", with any subfolder path after a slash; other folders keep their name. A folder's
 * location comes from a mail message's flags, from a BasicFolderType, or from an IMAP name via a
 * mapping table. For an IMAP name the special top segment is stripped, so GetFolderName can add
 * the prefix back. AllowFolderMigration compares the normalized name against the exclusion and
 * inclusion lists in Configuration.
 */
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    public static class FolderNameUtils
    {
        private static readonly Logger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.Core.FolderNameUtils");

        /// <summary>
        /// Configured folder lists must use these prefixes to match special folders, e.g. "[!Sent]"
        /// or "[!Sent]/Archive".
        /// </summary>
        public const string FolderNameInbox = "[!Inbox]";
        public const string FolderNameSent = "[!Sent]";
        public const string FolderNameDrafts = "[!Drafts]";
        public const string FolderNameDeleted = "[!Deleted]";

        /// <summary>
        /// Gets the normalized folder name (matches folder names)
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="folderLocation"></param>
        /// <returns></returns>
        public static string GetFolderName(string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            // Inbox with "Work" gives "[!Inbox]/Work", and with null or "" gives "[!Inbox]". Other
            // returns the name as is, or "" for null, so no branch returns null.
            switch (folderLocation)
            {
                case FolderLocation.Inbox:
                    return !string.IsNullOrEmpty(folderName) ?
                        FolderNameInbox + "/" + folderName : FolderNameInbox;
                case FolderLocation.Sent:
                    return !string.IsNullOrEmpty(folderName) ?
                        FolderNameSent + "/" + folderName : FolderNameSent;
                case FolderLocation.Drafts:
                    return !string.IsNullOrEmpty(folderName) ?
                        FolderNameDrafts + "/" + folderName : FolderNameDrafts;
                case FolderLocation.Deleted:
                    return !string.IsNullOrEmpty(folderName) ?
                        FolderNameDeleted + "/" + folderName : FolderNameDeleted;
                case FolderLocation.Other:
                default:
                    return folderName ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the folder name from a mail object
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        public static string GetFolderNameFromInternalEmail(IInternalMailMessage mail)
        {
            // The checks run in this order, so a message flagged both inbox and sent is filed
            // under "[!Inbox]", and one flagged draft and sent under "[!Drafts]".
            if (mail.IsInbox)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Inbox);
            }
            else if (mail.IsDraft)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Drafts);
            }
            else if (mail.IsSent)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Sent);
            }
            else if (mail.IsTrash)
            {
                return GetFolderName(mail.FolderName, FolderLocation.Deleted);
            }
            return GetFolderName(mail.FolderName, FolderLocation.Other);
        }

        /// <summary>
        /// Determines if folders should be migrated
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="folderName"></param>
        /// <param name="folderLocation"></param>
        /// <returns></returns>
        public static bool AllowFolderMigration(Configuration configuration, string folderName, FolderLocation folderLocation = FolderLocation.Other)
        {
            bool allowFolderMigration = AllowFolderMigrationInternal(configuration, folderName, folderLocation);
            if (!allowFolderMigration)
            {
                // An empty name is logged as "none"; the "g" format prints the enum member name.
                logger.Debug("Excluding folder from migration: {0}, FolderLocation: {1}", string.IsNullOrEmpty(folderName) ? "none" : folderName, folderLocation.ToString("g"));
            }
            return allowFolderMigration;
        }

        private static bool AllowFolderMigrationInternal(Configuration configuration, string folderName, FolderLocation folderLocation)
        {
            // Normalizing first means both lists are matched against prefixed names, so excluding
            // "Work" does not exclude "[!Inbox]/Work".
            folderName = GetFolderName(folderName, folderLocation);
            // An excluded name is rejected under every mode, All included.
            if (folderName != null && configuration.ExcludedFolders.Contains(folderName))
            {
                return false;
            }

            switch (configuration.MigrationFolders)
            {
                case MigrationFolders.All:
                    return true;
                case MigrationFolders.SpecifiedOnly:
                    // Here the whole normalized name must be listed; the folder location plays no
                    // part.
                    return configuration.IncludedFolders.Contains(folderName);
                case MigrationFolders.NoInbox:
                    return folderLocation != FolderLocation.Inbox;
                case MigrationFolders.NoSent:
                    return folderLocation != FolderLocation.Sent;
                case MigrationFolders.NoInboxAndSent:
                    return folderLocation != FolderLocation.Inbox && folderLocation != FolderLocation.Sent;
                case MigrationFolders.InboxAndSent:
                    return folderLocation == FolderLocation.Inbox || folderLocation == FolderLocation.Sent;
                case MigrationFolders.InboxOnly:
                    return (folderLocation == FolderLocation.Inbox);
                case MigrationFolders.SentOnly:
                    return (folderLocation == FolderLocation.Sent);
                case MigrationFolders.NoDeleted:
                    return folderLocation != FolderLocation.Deleted;
            }
            // A MigrationFolders value without a case above excludes every folder.
            return false;
        }

        /// <summary>
        /// Gets the folder location from basic folder type
        /// </summary>
        /// <param name="folderType"></param>
        /// <returns></returns>
        public static FolderLocation GetFolderLocationFromBasicFolderType(BasicFolderType folderType)
        {
            // Subfolder types map to the same location as their parent, Drafts has a single case,
            // and every other type becomes Other.
            switch (folderType)
            {
                case BasicFolderType.InboxMail:
                case BasicFolderType.InboxMailSub:
                    return FolderLocation.Inbox;
                case BasicFolderType.SentItems:
                case BasicFolderType.SentItemsSub:
                    return FolderLocation.Sent;
                case BasicFolderType.Drafts:
                    return FolderLocation.Drafts;
                case BasicFolderType.Deleted:
                case BasicFolderType.DeletedSub:
                    return FolderLocation.Deleted;
                default:
                    return FolderLocation.Other;
            }
        }

        /// <summary>
        /// Gets the folder location from an imap folder name
        /// </summary>
        /// <param name="folderTypeMappings"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static FolderLocation GetFolderLocationFromImapName(Dictionary<ImapSpecialFolderType, string> folderTypeMappings, ref string folderName)
        {
            return GetFolderLocationFromImapNameInternal(folderTypeMappings, ref folderName);
        }

        private static FolderLocation GetFolderLocationFromImapNameInternal(Dictionary<ImapSpecialFolderType, string> folderTypeMappings, ref string folderName)
        {
            // A null or empty name returns Other, leaves folderName untouched and reads no
            // mappings.
            if (string.IsNullOrEmpty(folderName))
            {
                return FolderLocation.Other;
            }

            string topFolder = folderName;
            // Only the segment before the first "/" decides the location; without a slash the
            // whole name is the top folder.
            int index = folderName.IndexOf("/", StringComparison.OrdinalIgnoreCase);
            if (index > -1)
            {
                topFolder = folderName.Substring(0, index);
            }

            FolderLocation folderLocation = FolderLocation.Other;
            // Names are compared ordinally and case-sensitively, so a mapping "INBOX" does not
            // match "Inbox". The mappings are read in the order inbox, sent, drafts, deleted and
            // reading stops at the first match, so every key reached must be present or the
            // indexer throws KeyNotFoundException.
            if (topFolder.Equals(folderTypeMappings[ImapSpecialFolderType.Inbox]))
            {
                folderLocation = FolderLocation.Inbox;
            }
            else if (topFolder.Equals(folderTypeMappings[ImapSpecialFolderType.SentItems]))
            {
                folderLocation = FolderLocation.Sent;
            }
            else if (topFolder.Equals(folderTypeMappings[ImapSpecialFolderType.Drafts]))
            {
                folderLocation = FolderLocation.Drafts;
            }
            else if (topFolder.Equals(folderTypeMappings[ImapSpecialFolderType.Deleted]))
            {
                folderLocation = FolderLocation.Deleted;
            }

            if (folderLocation != FolderLocation.Other)
            {
                // For a special folder the top segment is cut off: with Inbox mapped to "INBOX",
                // "INBOX/Receipts" becomes "Receipts" and "INBOX" becomes "". Other folders keep
                // their full name.
                folderName = index < 0 ? string.Empty : folderName.Substring(index + 1);
            }

            return folderLocation;
        }
    }
}
