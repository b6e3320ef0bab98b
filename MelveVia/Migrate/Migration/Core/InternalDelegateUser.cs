/*
 * Holds one delegate's access settings: a permission level for each of six folder types, plus
 * flags for receiving meeting-message copies and viewing private items. It is a value object built
 * on InternalValueBase with a null second base argument, and its id is either a fresh GUID or the
 * supplied user id.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalDelegateUser : InternalValueBase, IBasicInternalItem
    {
        public InternalDelegateUser(Configuration configuration)
        : base(configuration, null)
        {
            // With no user id given, a new GUID string becomes the id, so each instance built this
            // way gets its own id.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The given user id is stored as the id unchanged, so two delegates built from the same
        /// user id share an id.
        /// </summary>
        public InternalDelegateUser(Configuration configuration, string userId)
        : base(configuration, null)
        {
            Id = userId;
        }

        /// <summary>
        /// The attribute keeps this out of persistence; reading yields an empty string and any
        /// assignment throws NotSupportedException.
        /// </summary>
        [NotPersistable]
        public string ExtraInfo
        {
            get { return string.Empty; }
            set
            {
                throw new NotSupportedException();
            }
        }

        public DelegateFolderPermissionLevel CalendarFolderPermissionLevel { get; set; } = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel ContactsFolderPermissionLevel { get; set; } = DelegateFolderPermissionLevel.NotDefined;
        /// <summary>
        /// Like the other folders this defaults to NotDefined, not the first enum member, Editor.
        /// </summary>
        public DelegateFolderPermissionLevel InboxFolderPermissionLevel { get; set; } = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel JournalFolderPermissionLevel { get; set; } = DelegateFolderPermissionLevel.NotDefined;
        public DelegateFolderPermissionLevel NotesFolderPermissionLevel { get; set; } = DelegateFolderPermissionLevel.NotDefined;
        /// <summary>
        /// This flag and ViewPrivateItems have no initializer, so they start as false.
        /// </summary>
        public bool ReceiveCopiesOfMeetingMessages { get; set; }

        /// <summary>
        /// Default is unknown.
        /// </summary>
        public DelegateFolderPermissionLevel TasksFolderPermissionLevel { get; set; } = DelegateFolderPermissionLevel.NotDefined;
        public bool ViewPrivateItems { get; set; }

        public enum DelegateFolderPermissionLevel
        {
            /// <summary>
            /// Members take implicit values 0 (Editor) through 5 (NotDefined), so reordering them
            /// changes their numbers.
            /// </summary>
            Editor,
            Reviewer,
            Author,
            Custom,
            None,
            NotDefined,

            // Other spellings that callers use for the values above.
            Default = Editor,
            /// <summary>
            /// Folder_Visible is the value 1, the same as Reviewer, not a separate level, so a
            /// switch cannot have case labels for both.
            /// </summary>
            Folder_Visible = Reviewer,
        }
    }
}
