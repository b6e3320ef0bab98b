/*
 * Decides which PST folders and items take part in a migration, and builds the folder names used
 * on the source side and the target side. Folder and item filtering compares message classes
 * against one fixed set of mail classes. Configuration can widen which folders are accepted or
 * narrow which items are accepted. Classification starts at the root: a top-level folder is typed
 * by matching its display name against configured or default special-folder names, and each deeper
 * folder gets its type from its parent through GetChildFolderType. That type then decides the
 * location handed to FolderNameUtils and whether a top-level folder's source-comparison name is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Pst.Wrappers;
using Independentsoft.Pst;
using Item = Independentsoft.Pst.Item;

namespace MelveVia.Migrate.Migration.Pst
{
    public class PstMigrationHelper
    {
        /// <summary>
        /// Becomes the whole parent path when personal folders are prefixed and the parent has no
        /// migration name of its own.
        /// </summary>
        public const string PERSONAL_FOLDER_NAME = "Personal Folders";

        private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.Pst");

        /// <summary>
        /// Matching is case-insensitive, so the lower-case spelling here does not limit matches.
        /// Folders must match an entry exactly, while items may also match as a dotted sub-class of
        /// an entry.
        /// </summary>
        private static readonly HashSet<string> _mailMessageClasses = new HashSet<string>()
        {
            "ipm.note",
            "ipm.note.smime",
            "report.ipm.note.ndr",
            "report.ipm.note.delivery.failure",
            "report.ipm.note.non_delivery",
            "ipm.schedule.meeting",
            "report.ipm.note.deliveryreceiptrequested",
            "report.ipm.note.non_deliveryreceiptrequested",
            "ipm.abs.addressgetlist",
            "ipm.activity",
            "ipm.recall.report",
            "ipm.mapi",
            "ipm.voicenotes"
        }; 

        /// <summary>
        /// Builds a PstFolder from only the wrapper's name and container class, so wrapped folders
        /// and plain PstFolder values go through the same rules.
        /// </summary>
        internal static bool IsFolderWrapperValid(Configuration configuration, IFolderWrapper source)
        {
            var pstFolder = new PstFolder(source.DisplayName, source.ContainerClass);
            return PstFolderIsValid(configuration, pstFolder);
        }


        public static bool PstFolderIsValid(Configuration configuration, PstFolder folder)
        {
            // A nameless folder is rejected before its class is looked at, even when missing
            // classes are allowed.
            if (string.IsNullOrEmpty(folder.Name))
            {
                _logger.Debug("No folder name, excluding");
                return false;
            }

            // Folder classes need an exact match; unlike items, a class such as "IPM.Note.Custom"
            // is not accepted here.
            if (!_mailMessageClasses.Any(c => string.Equals(c, folder.Class, StringComparison.InvariantCultureIgnoreCase)))
            {
                // The placeholder only keeps the log readable; the check below still tests the
                // real, possibly null, class.
                string messageclass = string.IsNullOrEmpty(folder.Class) ? "empty_message_class" : folder.Class;
                // Only a null or empty class can be let in by configuration; a non-empty class
                // outside the set is always excluded.
                if (string.IsNullOrEmpty(folder.Class) && configuration.PstIncludeFolderWithMissingContainerClass)
                {
                    _logger.Debug("Including mail folder with empty type, Folder class name {messageclass}", messageclass);
                    return true;
                }
                _logger.Debug("Excluding mail folder, folder class name {messageclass}", messageclass);
                return false;
            }

            return true;
        }

        public static bool ItemIsValid(Item item, Configuration configuration)
        {
            // Copies only the message class and the hidden and system flags, so the rules can be
            // tested without a library Item.
            return PstItemIsValid(new PstItem(item.MessageClass, item.IsHidden, item.IsSystem), configuration);
        }

        public static bool PstItemIsValid(PstItem item, Configuration configuration)
        {
            // Hidden and system items are dropped before the class check, whatever their class.
            if (item.IsHidden)
            {
                _logger.Debug("Item is hidden");
                return false;
            }
            if (item.IsSystem)
            {
                _logger.Debug("Item is system");
                return false;
            }
            if (!ItemClassIsValid(item, configuration))
            {
                string messageclass = string.IsNullOrEmpty(item.Class) ? "empty_message_class" : item.Class;
                _logger.Debug("Excluding mail item, item type {messageclass}", messageclass);
                return false;
            }

            return true;
        }

        static bool ItemClassIsValid(PstItem item, Configuration configuration)
        {
            // The configured exclusion list is checked before the built-in set, so listing a class
            // there drops it even if _mailMessageClasses contains it. A null class is rejected
            // here before StartsWith below could be called on it.
            if (item.Class == null || configuration.PstExcludedItemTypes.Contains(item.Class))
            {
                return false;
            }

            // Accepts an exact case-insensitive match or a dotted sub-class. For example,
            // "IPM.Note.Custom" passes through "ipm.note", but "IPM.NoteX" does not, because the
            // prefix must be followed by a dot.
            return _mailMessageClasses.Any(c => string.Equals(c, item.Class, StringComparison.InvariantCultureIgnoreCase) ||
                                                item.Class.StartsWith(c + ".", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Junk and RSS folders are refused outright. Every other type is mapped to a location and
        /// passed to FolderNameUtils, which applies the configured rules.
        /// </summary>
        public static bool AllowFolderMigration(Configuration configuration, string folderName, PstFolderType folderType, PstFolderType parentFolderType)
        {
            if (folderType == PstFolderType.Junk || folderType == PstFolderType.Rss)
            {
                return false;
            }
            var folderLocation = GetFolderLocationFromType(folderType);
            return FolderNameUtils.AllowFolderMigration(configuration, folderName, folderLocation);
        }

        /// <summary>
        /// Returns true only when the given type is Root and the folder is Inbox, Deleted Items,
        /// Sent Items or Drafts by name. ComposeFolderName then gives such a folder an empty source
        /// name.
        /// </summary>
        static bool RemovePersonalFolderNameFromTopFolders(Configuration configuration, IFolderWrapper folder, PstFolderType folderType)
        {
            if (folderType != PstFolderType.Root)
            {
                return false;
            }
            var topLevelFolderType = GetTopLevelFolderType(configuration, folder);
            switch (topLevelFolderType)
            {
                case PstFolderType.InboxMail:
                case PstFolderType.DeletedItems:
                case PstFolderType.SentItems:
                case PstFolderType.Draft:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Here folderType is the parent's type, as GetFolderNameForSourceComparison passes it. For
        /// example, a parent source name "Inbox" with a child "Work" gives "Inbox/Work", while
        /// Inbox itself directly under Root gives an empty string.
        /// </summary>
        internal static string ComposeFolderName(Configuration configuration, IFolderWrapper folder, string parentFolderSourceName, PstFolderType folderType)
        {
            var useDefaultName = RemovePersonalFolderNameFromTopFolders(configuration, folder, folderType);
            if (useDefaultName)
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(parentFolderSourceName))
            {
                // Source names keep the raw display name, slashes included, unlike migration
                // names, which replace them.
                return parentFolderSourceName + "/" + folder.DisplayName;
            }

            return folder.DisplayName;
        }

        public static string GetFolderNameForSourceComparison(Configuration configuration, IFolderWrapper folder, FolderInfo parentFolderInfo)
        {
            return ComposeFolderName(configuration, folder, parentFolderInfo.SourceName, parentFolderInfo.Type);
        }

        /// <summary>
        /// Only the two label-based archive naming modes produce a root name; every other mode
        /// leaves the root unnamed.
        /// </summary>
        public static string GetRootFolderName(Configuration configuration)
        {
            if (configuration.PstArchiveNaming == PstArchiveNaming.PstPathWithPersonalLabel || configuration.PstArchiveNaming == PstArchiveNaming.PstPathWithLabel)
            {
                return configuration.PstArchiveLabel;
            }

            return string.Empty;
        }

        /// <summary>
        /// Example: with PrefixPersonalFolders on, a top-level "Projects" folder under a root with
        /// an empty name becomes "Personal Folders/Projects". Under a root named "Archive" it
        /// becomes "Archive/Personal/Projects". Special top-level folders such as Inbox or Junk
        /// E-Mail get no prefix.
        /// </summary>
        public static string GetFolderNameForMigraton(Configuration configuration, IFolderWrapper folder, FolderInfo parentFolderInfo)
        {
            string parentFolderMigrationName = parentFolderInfo.Name;
            if (parentFolderInfo.Type == PstFolderType.Root && configuration.PrefixPersonalFolders && GetTopLevelFolderType(configuration, folder) == PstFolderType.PersonalMail)
            {
                if (string.IsNullOrEmpty(parentFolderMigrationName))
                {
                    parentFolderMigrationName = PERSONAL_FOLDER_NAME;
                }
                else
                {
                    parentFolderMigrationName += "/Personal";
                }
            }

            if (!string.IsNullOrEmpty(parentFolderMigrationName))
            {
                return parentFolderMigrationName + "/" + GetFolderMigrationName(folder);
            }

            return GetFolderMigrationName(folder);
        }

        static string GetFolderMigrationName(IFolderWrapper folder)
        {
            // A slash inside a display name would be read as a path separator, so "Q1/Q2" becomes
            // "Q1-Q2".
            return folder.DisplayName.Replace('/', '-').Replace("&/", string.Empty);
        }

        /// <summary>
        /// The enum's numeric value is the index into the configured list. A list too short for
        /// that index falls back to the default, so an empty list means every default name is used.
        /// </summary>
        public static string GetSpecialFolderName(string defaultName, IList<string> names, PstSpecialFolderType folderType)
        {
            int index = (int)folderType;
            if (names.Count <= index)
            {
                return defaultName;
            }

            return names[index];
        }

        /// <summary>
        /// Only direct children of Root are typed by name. Deeper folders take their type from the
        /// parent, so a folder named "Inbox" nested under a personal folder is still
        /// PersonalMailSub.
        /// </summary>
        public static PstFolderType GetFolderType(Configuration configuration, IFolderWrapper folder, PstFolderType parentFolderType)
        {
            if (parentFolderType == PstFolderType.Root)
            {
                return GetTopLevelFolderType(configuration, folder);
            }
            else
            {
                return GetChildFolderType(parentFolderType);
            }
        }

        public static PstFolderType GetTopLevelFolderType(Configuration configuration, IFolderWrapper folder)
        {
            string inboxName = GetSpecialFolderName("Inbox", configuration.PstSpecialFolderNames, PstSpecialFolderType.Inbox);
            // The comparison is ordinal and case-sensitive, so "inbox" does not match "Inbox" and
            // falls through to PersonalMail.
            if (folder.DisplayName.Equals(inboxName))
            {
                return PstFolderType.InboxMail;
            }
            string sentItemsName = GetSpecialFolderName("Sent Items", configuration.PstSpecialFolderNames, PstSpecialFolderType.Sent);
            if (folder.DisplayName.Equals(sentItemsName))
            {
                return PstFolderType.SentItems;
            }
            string deletedItemsName = GetSpecialFolderName("Deleted Items", configuration.PstSpecialFolderNames, PstSpecialFolderType.Deleted);
            if (folder.DisplayName.Equals(deletedItemsName))
            {
                return PstFolderType.DeletedItems;
            }
            string draftItemsName = GetSpecialFolderName("Drafts", configuration.PstSpecialFolderNames, PstSpecialFolderType.Drafts);
            if (folder.DisplayName.Equals(draftItemsName))
            {
                return PstFolderType.Draft;
            }
            string junkMailName = GetSpecialFolderName("Junk E-Mail", configuration.PstSpecialFolderNames, PstSpecialFolderType.Junk);
            if (folder.DisplayName.Equals(junkMailName))
            {
                return PstFolderType.Junk;
            }
            string rssName = GetSpecialFolderName("RSS Feeds", configuration.PstSpecialFolderNames, PstSpecialFolderType.Rss);
            if (folder.DisplayName.Equals(rssName))
            {
                return PstFolderType.Rss;
            }
            // Any top-level name not matched above counts as a personal folder.
            return PstFolderType.PersonalMail;
        }

        /// <summary>
        /// Sub types carry down through every deeper level. Children of Draft stay Draft, and
        /// children of Junk, RSS or Unknown become Unknown.
        /// </summary>
        public static PstFolderType GetChildFolderType(PstFolderType parentFolderType)
        {
            switch (parentFolderType)
            {
                case PstFolderType.InboxMail:
                case PstFolderType.InboxMailSub:
                    return PstFolderType.InboxMailSub;
                case PstFolderType.SentItems:
                case PstFolderType.SentItemsSub:
                    return PstFolderType.SentItemsSub;
                case PstFolderType.DeletedItems:
                case PstFolderType.DeletedItemsSub:
                    return PstFolderType.DeletedItemsSub;
                case PstFolderType.PersonalMail:
                case PstFolderType.PersonalMailSub:
                    return PstFolderType.PersonalMailSub;
                case PstFolderType.Draft:
                    return PstFolderType.Draft;
                default:
                    return PstFolderType.Unknown;
            }
        }

        /// <summary>
        /// Unknown, Junk, RSS and the personal types all map to Generic.
        /// </summary>
        public static FolderLocation GetFolderLocationFromType(PstFolderType folderType)
        {
            switch (folderType)
            {
                case PstFolderType.InboxMail:
                case PstFolderType.InboxMailSub:
                    return FolderLocation.Inbox;
                case PstFolderType.SentItems:
                case PstFolderType.SentItemsSub:
                    return FolderLocation.Sent;
                case PstFolderType.DeletedItems:
                case PstFolderType.DeletedItemsSub:
                    return FolderLocation.Deleted;
                case PstFolderType.Draft:
                    return FolderLocation.Drafts;
                default:
                    return FolderLocation.Generic;
            }
        }
    }
}
