/*
 * Describes one file or folder being migrated: its names, parent folder ids and paths, owner, ACL
 * entries, timestamps, hashes, target-side ids, cloud storage references and retry state. The
 * record is persisted through the base class with Id as the primary key. Content bytes are held in
 * memory only and are left out of JSON. Static helpers rewrite folder-name paths and parent-id
 * lists to sit under a configured top-level folder when SharePointTopLevelFolder is set. Another
 * helper picks the location to report for cloud storage imports.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// This class has the use of storaging the contents in a Database 
    /// or doing a file copy.
    /// </summary>
    public class InternalDocument : InternalBase, IContainsAcls, IFailedItemRetry
    {
        /// <summary>
        /// Placeholder folder id name for storage under the top level folder in target.
        /// </summary>
        public const string TopLevelFolderId = "%%__TOP_LEVEL_FOLDER__%%";

        /// <summary>
        /// Placeholder folder id name for storage under the top level folder
        /// of the users Google Drive.
        /// </summary>
        public const string GoogleTeamTopLevelFolderId = "%%__GOOGLE_TEAM_TOP_LEVEL_FOLDER__%%";

        /// <summary>
        /// Orphaned attachments for google appointments get grouped under a "_G AppointmentAttachments_" folder.
        /// </summary>
        public const string GoogleAppointmentAttachmentsFolder = "%_GAAF_%";

        /// <summary>
        /// Google chat docs go under a service created folder.
        /// </summary>
        public const string GoogleChatAttachmentsFolder = "%_GCAF_%";

        /// <summary>
        /// Marker string used where a real folder id would go, in the same style as the
        /// placeholders above.
        /// </summary>
        public const string OrphanFolderId = "%_ORPHAN_FOLDER_%";

        public const string ROOT_FOLDER = "root";

        private string _title = string.Empty;
        private string _description = string.Empty;
        private string _fileName = string.Empty;
        private List<string> _parentFolders = new List<string>();
        private string _ownerEmail = string.Empty;
        private List<string> _folderNames = new();
        /// <summary>
        /// The bytes are also excluded from JSON on the FileBytes property, which ToString
        /// serializes.
        /// </summary>
        [JsonIgnore]
        private byte[] _fileBytes = null;
        private long _fileSize = 0;
        private string _originalLocation = string.Empty;
        private List<string> _previousOriginalLocations = new List<string>();
        private string _originalUriLocation = string.Empty;
        private string _acl_uri = string.Empty;
        private string _uri = string.Empty;
        private bool _isOwnDomain;
        private bool _isOwnDocument;
        private bool _isGoogleDocument;
        private bool _isSharePointLibrary;
        private bool _isStarred;
        private bool _isPresentation;
        private bool _isRestricted;
        private List<AclItem> _acls = new List<AclItem>();
        private string _mimeType = string.Empty;
        private bool _isFolder;
        /// <summary>
        /// Both timestamps start at DateTimeUtility.EpochTime rather than DateTime.MinValue, so an
        /// unset date reads as that epoch value.
        /// </summary>
        private DateTime _lastModified = DateTimeUtility.EpochTime;
        private string _lastModifiedBy = string.Empty;
        private DateTime _created = DateTimeUtility.EpochTime;
        private string _createdBy = string.Empty;
        private bool _writersCanInvite;
        /// <summary>
        /// No initializer, so the stream type starts as the enum's zero value.
        /// </summary>
        private DocumentLocationType _streamType;
        private string _streamLocation = string.Empty;
        private bool _isTeamDriveItem;
        private List<SharePointDocumentLibrary> _sharePointDriveIndex = new List<SharePointDocumentLibrary>();
        private string _extension = string.Empty;
        private List<string> _unknownPermissionIds = new List<string>();
        private bool _forceRemigration = false;
        private bool _isOneNoteNotebook = false;
        private string _hash = string.Empty;
        private List<DocumentComment> _comments = new List<DocumentComment>();
        private string _sourceContentHash = string.Empty;
        private string _destinationContentHash = string.Empty;
        private string _cloudStorageObjectReference = string.Empty;
        private string _cloudStorageOriginalLocation = string.Empty;
        private string _targetFileId = string.Empty;
        private string _targetFileMimeType = string.Empty;
        private string _targetFileHash = string.Empty;
        private bool _isTargetFileExternal = false;
        /// <summary>
        /// Appointment attachments start out pointed at the default top-level parent id until a
        /// real folder id is assigned.
        /// </summary>
        private string appointmentAttachmentFolderId = Defaults.TOP_LEVEL_PARENT_FOLDER_ID_STRING;
        private Dictionary<string, object> metadata = new Dictionary<string, object>();
        private string initializationVector = string.Empty;
        private string parentFileId = string.Empty;
        private string checkInComment = string.Empty;
        private bool isBackupChatAttachment = false;
        private bool isArchiveChatAttachment = false;
        /// <summary>
        /// A fresh document carries a FileVersion built with two null arguments, not a null
        /// Version.
        /// </summary>
        private FileVersion version = new FileVersion(null, null);
        /// <summary>
        /// No initializer and neither constructor sets it, so Id is null until a caller assigns it.
        /// </summary>
        private string id;
        /// <summary>
        /// Stats counting is on by default; callers must set the property to false to opt out.
        /// </summary>
        private bool incrementItemStats = true;
        private bool _aclChangedItemSpecific = false;
        private bool _isDestinationFolderPath = false;
        private bool isTopLevelFolder = false;
        private bool isOrphaned;
        private FailedItemRetry failedItemRetry = null;
        /// <summary>
        /// Nullable so that null (not yet determined) differs from an explicit false.
        /// </summary>
        private bool? inheritedPermissionsDisabled = null;

        /// <summary>
        /// Passes the user id and an optional accessor to the base; when dbAccess is omitted, null
        /// is passed.
        /// </summary>
        public InternalDocument(Configuration configuration, string userId, IDbAccess dbAccess = null)
        : base(configuration, userId, dbAccess)
        {
        }

        /// <summary>
        /// Calls the base parameterless constructor, so no configuration, user id or accessor is
        /// supplied; only the field initializers above apply.
        /// </summary>
        public InternalDocument()
        {
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// The setter stores the caller's list itself, so later edits to that list change this
        /// document's parents too; the same holds for every list and dictionary property here.
        /// </summary>
        public List<string> ParentFolders
        {
            get
            {
                return _parentFolders;
            }

            set
            {
                _parentFolders = value;
            }
        }

        public string OwnerEmail
        {
            get
            {
                return _ownerEmail;
            }

            set
            {
                _ownerEmail = value;
            }
        }

        public List<string> FolderNames
        {
            get
            {
                return _folderNames;
            }

            set
            {
                _folderNames = value;
            }
        }

        /// <summary>
        /// Carries the content in memory only; FileSize keeps the length where the bytes are not
        /// stored.
        /// </summary>
        [JsonIgnore]
        public byte[] FileBytes
        {
            get
            {
                return _fileBytes;
            }

            set
            {
                _fileBytes = value;
            }
        }

        /// <summary>
        /// Used for Azure tables, since length of data can be up to 64k for each byte[] 
        /// item in a row, and one row can not exceed 1MB, 
        /// we do not want to put the byte[] in the row, but still want to store the size.
        /// </summary>
        public long FileSize
        {
            get
            {
                return _fileSize;
            }

            set
            {
                _fileSize = value;
            }
        }

        public string OriginalLocation
        {
            get
            {
                return _originalLocation;
            }

            set
            {
                _originalLocation = value;
            }
        }

        public List<string> PreviousOriginalLocations
        {
            get
            {
                return _previousOriginalLocations;
            }

            set
            {
                _previousOriginalLocations = value;
            }
        }

        public string OriginalUriLocation
        {
            get
            {
                return _originalUriLocation;
            }

            set
            {
                _originalUriLocation = value;
            }
        }

        public string AclUri
        {
            get
            {
                return _acl_uri;
            }

            set
            {
                _acl_uri = value;
            }
        }

        public string Uri
        {
            get
            {
                return _uri;
            }

            set
            {
                _uri = value;
            }
        }

        /// <summary>
        /// This flag and the other plain bool properties below default to false because their
        /// fields have no initializer.
        /// </summary>
        public bool IsOwnDomain
        {
            get
            {
                return _isOwnDomain;
            }

            set
            {
                _isOwnDomain = value;
            }
        }

        public bool IsOwnDocument
        {
            get
            {
                return _isOwnDocument;
            }

            set
            {
                _isOwnDocument = value;
            }
        }

        public bool IsGoogleDocument
        {
            get
            {
                return _isGoogleDocument;
            }

            set
            {
                _isGoogleDocument = value;
            }
        }

        public bool IsSharePointLibrary
        {
            get
            {
                return _isSharePointLibrary;
            }

            set
            {
                _isSharePointLibrary = value;
            }
        }

        public bool IsStarred
        {
            get
            {
                return _isStarred;
            }

            set
            {
                _isStarred = value;
            }
        }

        public bool IsPresentation
        {
            get
            {
                return _isPresentation;
            }

            set
            {
                _isPresentation = value;
            }
        }

        public bool IsRestricted
        {
            get { return _isRestricted; }
            set { _isRestricted = value; }
        }

        /// <summary>
        /// This value has named it a list instead to give the possibility
        /// of applying two different permissions if a document is viewable by both a group and user.
        /// </summary>
        public List<AclItem> AclList
        {
            get
            {
                return _acls;
            }

            set
            {
                _acls = value;
            }
        }

        public string MimeType
        {
            get
            {
                return _mimeType;
            }

            set
            {
                _mimeType = value;
            }
        }

        public bool IsFolder
        {
            get
            {
                return _isFolder;
            }

            set
            {
                _isFolder = value;
            }
        }

        /// <summary>
        /// Starts at the epoch default of its field, so code checking for an unset date must
        /// compare against DateTimeUtility.EpochTime.
        /// </summary>
        public DateTime LastModified
        {
            get
            {
                return _lastModified;
            }

            set
            {
                _lastModified = value;
            }
        }

        public string LastModifiedBy
        {
            get
            {
                return _lastModifiedBy;
            }

            set
            {
                _lastModifiedBy = value;
            }
        }

        public DateTime Created
        {
            get
            {
                return _created;
            }

            set
            {
                _created = value;
            }
        }

        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }

            set
            {
                _createdBy = value;
            }
        }

        public bool WritersCanInvite
        {
            get
            {
                return _writersCanInvite;
            }

            set
            {
                _writersCanInvite = value;
            }
        }

        /// <summary>
        /// StreamType and StreamLocation together say where the content is kept; the location
        /// starts as an empty string.
        /// </summary>
        public DocumentLocationType StreamType
        {
            get { return _streamType; }
            set { _streamType = value; }
        }

        public string StreamLocation
        {
            get { return _streamLocation; }
            set { _streamLocation = value; }
        }

        /// <summary>
        /// Determines this document has a root parent which is a google drive team drive.
        /// </summary>
        public bool IsTeamDriveItem
        {
            get { return _isTeamDriveItem; }
            set { _isTeamDriveItem = value; }
        }

        /// <summary>
        /// This is the Title of the SharePoint Document Library (Top level SharePoint folder).
        /// </summary>
        public List<SharePointDocumentLibrary> SharePointDocumentLibraryTitle
        {
            get { return _sharePointDriveIndex; }
            set { _sharePointDriveIndex = value; }
        }

        /// <summary>
        /// We don't add extension initially to filename because Google Docs don't have an extension and sometimes are 
        /// misidentified as non-Google docs if we get the MimeType and format the filename with extension.
        /// </summary>
        public string Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }
        public List<string> UnknownPermissionIds
        {
            get
            {
                return _unknownPermissionIds;
            }

            set
            {
                _unknownPermissionIds = value;
            }
        }

        /// <summary>
        /// Defaults to false through its field initializer.
        /// </summary>
        public bool ForceRemigration
        {
            get { return _forceRemigration; }
            set { _forceRemigration = value; }
        }

        public bool IsOneNoteNotebook
        {
            get
            {
                return _isOneNoteNotebook;
            }

            set
            {
                _isOneNoteNotebook = value;
            }
        }

        public string Hash
        {
            get
            {
                return _hash;
            }

            set
            {
                _hash = value;
            }
        }

        public List<DocumentComment> Comments
        {
            get
            {
                return _comments;
            }

            set
            {
                _comments = value;
            }
        }

        /// <summary>
        /// This is the Hash of the item that this document item
        /// is a shortcut to. This document item must be up to date 
        /// or this shortcut is recreated.
        /// </summary>
        public string SourceContentHash
        {
            get
            {
                return _sourceContentHash;
            }

            set
            {
                _sourceContentHash = value;
            }
        }


        public string DestinationContentHash
        {
            get
            {
                return _destinationContentHash;
            }

            set
            {
                _destinationContentHash = value;
            }
        }

		public string CloudStorageObjectReference
        {
            get
            {
                return _cloudStorageObjectReference;
            }

            set
            {
                _cloudStorageObjectReference = value;
            }
        }

        /// <summary>
        /// GetOriginalLocation returns this instead of OriginalLocation, but only for cloud storage
        /// imports when it is not blank.
        /// </summary>
        public string CloudStorageOriginalLocation
        {
            get
            {
                return _cloudStorageOriginalLocation;
            }

            set
            {
                _cloudStorageOriginalLocation = value;
            }
        }

        /// <summary>
        /// The target-side id, MIME type and hash start as empty strings, and IsTargetFileExternal
        /// starts as false.
        /// </summary>
        public string TargetFileId
        {
            get
            {
                return _targetFileId;
            }

            set
            {
                _targetFileId = value;
            }
        }

        public string TargetFileMimeType
        {
            get
            {
                return _targetFileMimeType;
            }

            set
            {
                _targetFileMimeType = value;
            }
        }

        public string TargetFileHash
        {
            get
            {
                return _targetFileHash;
            }

            set
            {
                _targetFileHash = value;
            }
        }

        public bool IsTargetFileExternal
        {
            get
            {
                return _isTargetFileExternal;
            }

            set
            {
                _isTargetFileExternal = value;
            }
        }

        public string AppointmentAttachmentFolderId
        {
            get
            {
                return this.appointmentAttachmentFolderId;
            }
            set
            {
                this.appointmentAttachmentFolderId = value;
            }
        }

        /// <summary>
        /// Values are typed as object, so what ToString writes for each entry depends on its
        /// runtime type.
        /// </summary>
        public Dictionary<string, object> Metadata
        {
            get
            {
                return this.metadata;
            }

            set
            {
                this.metadata = value;
            }
        }

        public string InitializationVector
        {
            get
            {
                return this.initializationVector;
            }

            set
            {
                this.initializationVector = value;
            }
        }

        public string ParentFileId
        {
            get
            {
                return this.parentFileId;
            }

            set
            {
                this.parentFileId = value;
            }
        }

        public string CheckInComment
        {
            get
            {
                return this.checkInComment;
            }

            set
            {
                this.checkInComment = value;
            }
        }

        public bool IsBackupChatAttachment
        {
            get
            {
                return this.isBackupChatAttachment;
            }

            set
            {
                this.isBackupChatAttachment = value;
            }
        }

        public bool IsArchiveChatAttachment
        {
            get
            {
                return this.isArchiveChatAttachment;
            }

            set
            {
                this.isArchiveChatAttachment = value;
            }
        }

        public FileVersion Version
        {
            get
            {
                return this.version;
            }

            set
            {
                this.version = value;
            }
        }

        /// <summary>
        /// The attribute marks this as the primary key for persistence; since the backing field
        /// starts null, a document must get an id before it can be keyed.
        /// </summary>
        [PrimaryKey(true)]
        public override string Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Newtonsoft serializes the public properties, including those inherited, and skips
        /// FileBytes because of its JsonIgnore, so the output size does not grow with content.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Computed on each read from MimeType, so it changes as soon as MimeType changes; the
        /// attribute keeps it out of persistence.
        /// </summary>
        [NotPersistable]
        public bool IsShortcut
        {
            get
            {
                return MimeType == MimeTypes.MimeTypeShortcut;
            }
        }

        /// <summary>
        /// Prefixes every folder path with the resolved top-level folder when
        /// SharePointTopLevelFolder is set and the user is not a Microsoft Team. Otherwise it
        /// returns the input list itself, even when that is null. The user's type is read only
        /// after the other two checks pass.
        /// </summary>
        public static List<string> SetFolderNames(Configuration configuration, List<string> folderNames, UserConfiguration user)
        {
            if (!string.IsNullOrEmpty(configuration.SharePointTopLevelFolder) &&
                folderNames != null && user.ObjectType != UserType.MicrosoftTeam)
            {
                var targetTopLevelFolder = MessageLabelHelper.GetReplacedTopLevelFolder(
                        configuration, user);

                // An empty list becomes a single entry naming just the top-level folder, placing
                // the item directly under it.
                if (folderNames.Any() == false)
                {
                    return new List<string>() { targetTopLevelFolder };
                }

                // A new list is built, so the caller's list is left unchanged on this path.
                var folderNamesCopy = new List<string>();
                foreach (var folderName in folderNames)
                {
                    var folderNameCopy = folderName;
                    if (!String.IsNullOrEmpty(folderNameCopy))
                    {
                        // Only trailing slashes are trimmed; with target "Top", the input "A/B/"
                        // becomes "Top/A/B".
                        folderNameCopy = targetTopLevelFolder + "/" + folderNameCopy.TrimEnd('/');

                        folderNamesCopy.Add(folderNameCopy);
                    }
                    else
                    {
                        // Null or empty entries map to the top-level folder itself; for example,
                        // ["A/", "", "C"] gives ["Top/A", "Top", "Top/C"].
                        folderNamesCopy.Add(targetTopLevelFolder);
                    }
                }
                return folderNamesCopy;
            }
            return folderNames;
        }

        /// <summary>
        /// Edits the caller's list in place and returns that same instance. A list with no
        /// placeholder and no empty id, such as ["x"], comes back unchanged. An empty list comes
        /// back holding just the generated id.
        /// </summary>
        public static List<string> SetParentFolderIdsIfTopLevelFolder(
            Configuration configuration, List<string> parentIds, UserConfiguration user)
        {
            if (IsTopLevelFolderAndToReplace(configuration, parentIds))
            {
                string[] replaceableTopLevelFolders = new string[]
                { 
                    Defaults.TOP_LEVEL_PARENT_FOLDER_ID_STRING,
                    string.Empty,
                };

                // The top-level placeholder id and any empty-string id are removed before the new
                // id is added.
                parentIds.RemoveAll(c => replaceableTopLevelFolders.Contains(c));

                // The id is generated after the removal, so it is appended last and is not itself
                // removed; for example, ["x", placeholder] becomes ["x", newId].
                string parentFolderId = FolderUtils.GenerateTopLevelFolderId(configuration, user);

                parentIds.Add(parentFolderId);
            }
            return parentIds;
        }

        /// <summary>
        /// True only when SharePointTopLevelFolder is set and the list is empty or holds the
        /// top-level placeholder or an empty string.
        /// </summary>
        private static bool IsTopLevelFolderAndToReplace(Configuration configuration, List<string> parentIds)
        {
            return !string.IsNullOrEmpty(configuration.SharePointTopLevelFolder) && (parentIds.Count == 0 || parentIds.Contains(Defaults.TOP_LEVEL_PARENT_FOLDER_ID_STRING) ||
                parentIds.Contains(string.Empty));
        }

        /// <summary>
        /// Both arguments are checked first and a null throws through ThrowIf. The cloud storage
        /// location wins only for cloud storage imports when it is not blank; otherwise
        /// OriginalLocation is returned, even if that is empty.
        /// </summary>
        public static string GetOriginalLocation(Configuration configuration, InternalDocument document)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(document, nameof(document));

            string fileOriginalLocation = document.OriginalLocation;
            if (configuration.IsCloudStorageImport() &&
                !String.IsNullOrWhiteSpace(document.CloudStorageOriginalLocation))
            {
                fileOriginalLocation = document.CloudStorageOriginalLocation;
            }

            return fileOriginalLocation;
        }

        public bool IncrementItemStats
        {
            get
            {
                return this.incrementItemStats;
            }
            set
            {
                this.incrementItemStats = value;
            }
        }

        /// <summary>
        /// Defaults to false through its field initializer.
        /// </summary>
        public bool AclChangedItemSpecific
        {
            get
            {
                return _aclChangedItemSpecific;
            }

            set
            {
                _aclChangedItemSpecific = value;
            }
        }

        /// <summary>
        /// Used for migration operations for OneDrive SharePoint migrations.
        /// </summary>
        public bool IsDestinationFolderPath
        {
            get
            {
                return this._isDestinationFolderPath;
            }

            set
            {
                this._isDestinationFolderPath = value;
            }
        }

        /// <summary>
        /// Determines Google Shared With Me top-level folders, to know if we need to remigrate them,
        /// and reshare with any previous permissions found.
        /// </summary>
        public bool IsTopLevelFolder
        {
            get
            {
                return this.isTopLevelFolder;
            }

            set
            {
                this.isTopLevelFolder = value;
            }
        }

		/// <summary>
        /// This is currently used for Cloud Storage where we search for the files in directory structure.
        /// </summary>
        public bool IsOrphaned
        {
            get { return isOrphaned; }
            set { this.isOrphaned = value; }
        }

        /// <summary>
        /// Null until a retry record is attached; nothing here creates one.
        /// </summary>
        public FailedItemRetry FailedItemRetry
        {
            get { return this.failedItemRetry; }
            set { this.failedItemRetry = value; }
        }

        /// <summary>
        /// Gets value indicating remediation of inherited permissions is being skipped.
        /// </summary>
        public bool? InheritedPermissionsDisabled
        {
            get
            {
                return inheritedPermissionsDisabled;
            }

            set
            {
                inheritedPermissionsDisabled = value;
            }
        }
    }
}
