/*
 * Holds the state of one SharePoint file, folder, library or notebook gathered for migration. This
 * covers identity and location, size and hash, creation and modification data, version history,
 * custom field values, and access control and sharing data. Every member is a property over its
 * own field, so values change only through assignment, and the class adds no checks or derived
 * values. ToString serializes the whole object to JSON with Newtonsoft.Json.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class InternalSharePointItem : InternalBase
{
    #region Constructors

    public InternalSharePointItem()
    {
    }

    public InternalSharePointItem(Configuration configuration, string userId) : base(configuration, userId)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// The UserId override stores its value in this class's own field. Unlike most string fields
    /// here, that field starts as null rather than an empty string.
    /// </summary>
    private string _userId;

    [CreateIndex]
    public override string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    /// <summary>
    /// UniqueId is the only property here marked CreateIndex(true); UserId carries CreateIndex with
    /// no argument.
    /// </summary>
    private string _uniqueId = string.Empty;

    [CreateIndex(true)]
    public string UniqueId
    {
        get => _uniqueId;
        set => _uniqueId = value;
    }

    private string _name = string.Empty;

    [AllowNull]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    private string _title = string.Empty;

    [AllowNull]
    public string Title
    {
        get => _title;
        set => _title = value;
    }

    /// <summary>
    /// The list and dictionary fields start as new empty collections, so a fresh item can be
    /// appended to without a null check until a setter replaces them.
    /// </summary>
    private List<AclItem> _AclItems = new List<AclItem>();

    public List<AclItem> AclItems
    {
        get => _AclItems;
        set => _AclItems = value;
    }

    private string _serverRelativeUrl = string.Empty;

    [AllowNull]
    public string ServerRelativeUrl
    {
        get => _serverRelativeUrl;
        set => _serverRelativeUrl = value;
    }

    private bool _isFolder;

    public bool IsFolder
    {
        get => _isFolder;
        set => _isFolder = value;
    }

    private bool _isOneNoteNotbook;

    public bool IsOneNoteNotebook
    {
        get => _isOneNoteNotbook;
        set => _isOneNoteNotbook = value;
    }

    private string _parentId = String.Empty;

    [AllowNull]
    public string ParentId
    {
        get => _parentId;
        set => _parentId = value;
    }

    private string _scopeId = String.Empty;

    [AllowNull]
    public string ScopeId
    {
        get => _scopeId;
        set => _scopeId = value;
    }

    private long _fileSize;

    public long FileSize
    {
        get => _fileSize;
        set => _fileSize = value;
    }

    /// <summary>
    /// LastModified and Created start at default(DateTime), which is DateTime.MinValue.
    /// TimeLastModified is a separate field with the same default and is not linked to
    /// LastModified.
    /// </summary>
    private DateTime _lastModified;

    public DateTime LastModified
    {
        get => _lastModified;
        set => _lastModified = value;
    }

    private string _lastModifiedBy = string.Empty;

    [AllowNull]
    public string LastModifiedBy
    {
        get => _lastModifiedBy;
        set => _lastModifiedBy = value;
    }

    private DateTime _created;

    public DateTime Created
    {
        get => _created;
        set => _created = value;
    }

    private string _createdBy = string.Empty;

    [AllowNull]
    public string CreatedBy
    {
        get => _createdBy;
        set => _createdBy = value;
    }

    private DocumentLocationType _streamType;

    public DocumentLocationType StreamType
    {
        get => _streamType;
        set => _streamType = value;
    }

    private string _hash = String.Empty;

    [AllowNull]
    public string Hash
    {
        get => _hash;
        set => _hash = value;
    }

    private string _folder = string.Empty;

    [AllowNull]
    public string Folder
    {
        get => _folder;
        set => _folder = value;
    }

    private string _streamLocation = string.Empty;

    [AllowNull]
    public string StreamLocation
    {
        get => _streamLocation;
        set => _streamLocation = value;
    }

    /// <summary>
    /// LibraryIdTitle starts as a new SharePointDocumentLibrary instance rather than null.
    /// </summary>
    private SharePointDocumentLibrary _libraryIdTitle = new SharePointDocumentLibrary();

    public SharePointDocumentLibrary LibraryIdTitle
    {
        get => _libraryIdTitle;
        set => _libraryIdTitle = value;
    }

    private string _originalUriLocation = string.Empty;

    [AllowNull]
    public string OriginalUriLocation
    {
        get => _originalUriLocation;
        set => _originalUriLocation = value;
    }

    private int _itemId;

    public int ItemId
    {
        get => _itemId;
        set => _itemId = value;
    }

    private bool _hasUniqueRoleAssignments;

    public bool HasUniqueRoleAssignments
    {
        get => _hasUniqueRoleAssignments;
        set => _hasUniqueRoleAssignments = value;
    }

    private List<SharePointRoleAssignment> _sharePointRoleAssignments = new List<SharePointRoleAssignment>();

    public List<SharePointRoleAssignment> SharePointRoleAssignment
    {
        get => _sharePointRoleAssignments;
        set => _sharePointRoleAssignments = value;
    }

    private int _checkOutType;

    public int CheckOutType
    {
        get => _checkOutType;
        set => _checkOutType = value;
    }

    /// <summary>
    /// ObjectSharingSettings is the only member here declared nullable. It has no initializer, so
    /// it stays null until assigned.
    /// </summary>
    private ObjectSharingSettings? _objectSharingSettings;

    [AllowNull]
    public ObjectSharingSettings? ObjectSharingSettings
    {
        get => _objectSharingSettings;
        set => _objectSharingSettings = value;
    }

    private int _folderDepth;

    public int FolderDepth
    {
        get => _folderDepth;
        set => _folderDepth = value;
    }

    private bool _isTopLevelFolder;

    public bool IsTopLevelFolder
    {
        get => _isTopLevelFolder;
        set => _isTopLevelFolder = value;
    }

    private bool _isSharePointLibrary;

    public bool IsSharePointLibrary
    {
        get => _isSharePointLibrary;
        set => _isSharePointLibrary = value;
    }

    private bool _permissionsProcessed;

    public bool PermissionsProcessed
    {
        get => _permissionsProcessed;
        set => _permissionsProcessed = value;
    }

    private string _description = string.Empty;

    public string Description
    {
        get => _description;
        set => _description = value;
    }

    /// <summary>
    /// CustomFields maps string keys to untyped values. Whatever object types are placed in it end
    /// up in the JSON output of ToString.
    /// </summary>
    private Dictionary<string, object> _customFields = new Dictionary<string, object>();

    public Dictionary<string, object> CustomFields
    {
        get => _customFields;
        set => _customFields = value;
    }

    private List<FileVersionExport> _version = new List<FileVersionExport>();

    public List<FileVersionExport> Versions
    {
        get => _version;
        set => _version = value;
    }

    private string _checkInComment = string.Empty;

    public string CheckInComment
    {
        get => _checkInComment;
        set => _checkInComment = value;
    }

    /// <summary>
    /// Version is a KeyValuePair struct, so despite AllowNull it can never be null itself; unset,
    /// both its key and value are null. It is separate from the Versions list.
    /// </summary>
    private KeyValuePair<string, string> _dateTimeBasedVersion;

    [AllowNull]
    public KeyValuePair<string, string> Version
    {
        get => _dateTimeBasedVersion;
        set => _dateTimeBasedVersion = value;
    }

    private DateTime _dateTimeLastModified;

    public DateTime TimeLastModified
    {
        get => _dateTimeLastModified;
        set => _dateTimeLastModified = value;
    }

    private bool _isGenerated;

    public bool IsGenerated
    {
        get => _isGenerated;
        set => _isGenerated = value;
    }

    private bool _hasConflictingAclRoles;

    public bool HasConflictingAclRoles
    {
        get => _hasConflictingAclRoles;
        set => _hasConflictingAclRoles = value;
    }

    private bool _needsCrossLibraryLimitedAccess;

    public bool NeedsCrossLibraryLimitedAccess
    {
        get => _needsCrossLibraryLimitedAccess;
        set => _needsCrossLibraryLimitedAccess = value;
    }

    #endregion

    public override string ToString()
    {
        // Serializes every public property, including inherited ones, the collections and nested
        // objects, using default Newtonsoft settings. The output grows with Versions, CustomFields
        // and the ACL and role lists.
        return JsonConvert.SerializeObject(this);
    }
}
