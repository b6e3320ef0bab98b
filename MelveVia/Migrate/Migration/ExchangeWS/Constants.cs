using MelveVia.Migrate.Migration.Core.Storage;

namespace MelveVia.Migrate.Migration.ExchangeWS
{
    /// <summary>
    /// Names and values the Exchange connector shares between its exporters and importers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Extended property (public strings) that carries an imported group's metadata id.
        /// </summary>
        public const string MetadataId = "MetadataId";

        /// <summary>
        /// Column of the stored messages that holds the user they belong to.
        /// </summary>
        public const string Credentials = DBConstants.USER_ID;

        /// <summary>
        /// PidLidTaskStatus of a completed task.
        /// </summary>
        public const int TaskCompleteStatus = 2;

        /// <summary>
        /// Folder of stored messages that name no folder and no special folder.
        /// </summary>
        public const string UnknownFolderName = "Unknown";

        /// <summary>
        /// Message class of Outlook notes kept as plain items.
        /// </summary>
        public const string ClassFlatNotes = "IPM.StickyNote";

        /// <summary>
        /// The user configuration of the OWA options, and the keys written into it.
        /// </summary>
        public const string ROOT_OBJECT = "OWA.UserOptions";
        public const string OwaUserOptions = ROOT_OBJECT;
        public const string OwaComposeSignatureNew = "signaturehtml";
        public const string OutOfOffice = "OutOfOffice";

        public static class Common
        {
            /// <summary>
            /// Separators of a delegate entry "Type:Value=…".
            /// </summary>
            public const string Del = ":";
            public static readonly string[] EqualSymbols = { "=" };
        }
    }

    /// <summary>
    /// Message classes of Exchange items.
    /// </summary>
    public static class ItemClass
    {
        public const string Note = Constants.ClassFlatNotes;
    }

    /// <summary>
    /// The item kinds a user's import works through, with the names its status shows.
    /// </summary>
    public static class ItemTypeHelper
    {
        public static readonly ItemTypeName Contact = new ItemTypeName("Contacts");
        public static readonly ItemTypeName Task = new ItemTypeName("Tasks");
        public static readonly ItemTypeName Note = new ItemTypeName("Notes");

        public sealed class ItemTypeName
        {
            public ItemTypeName(string fullName)
            {
                FullName = fullName;
            }

            public string FullName { get; }
        }
    }
}
