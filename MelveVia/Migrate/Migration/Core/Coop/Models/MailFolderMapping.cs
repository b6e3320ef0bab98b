using System;
using MessagePack;

namespace MelveVia.Migrate.Migration.Core.Coop.Models;

/// <summary>
/// Maps source Google Mail folder to destination Gmail label ID during CMS migration.
/// Tracks folder hierarchy, virtual status, and priority for label allocation (dedicated and virtualized folders created).
/// </summary>
public class MailFolderMapping
{
    /// <summary>
    /// Fields start null, so string properties read as null until assigned. WellKnownFolderType
    /// defaults to 0.
    /// </summary>
    private string _id;
    private string _userId;
    private string _sourceFolderId;
    private string _destinationLabelId;
    private string _parentFolderId;
    private string _displayName;
    private string _folderPath;
    private DateTime _lastUpdated;
    private bool _isInDeletedItems;
    private bool _isVirtual;
    private string _virtualParentFolderId;
    private int _priorityScore;
    private string _importName;
    private int _wellKnownFolderType;

    /// <summary>
    /// Parameterless constructor for object initializers and deserializers.
    /// </summary>
    public MailFolderMapping()
    {

    }

    /// <summary>
    /// Unique identifier: "{userId}_{sourceFolderId}"
    /// </summary>
    public string Id { get => _id; set => _id = value; }

    /// <summary>
    /// Source user ID (Google Mail account)
    /// </summary>
    public string UserId { get => _userId; set => _userId = value; }

    /// <summary>
    /// Source Google Mail folder ID
    /// </summary>
    public string SourceFolderId { get => _sourceFolderId; set => _sourceFolderId = value; }

    /// <summary>
    /// Destination Gmail label/folder ID (Google Mail label ID)
    /// </summary>
    public string DestinationLabelId { get => _destinationLabelId; set => _destinationLabelId = value; }

    /// <summary>
    /// Direct parent folder ID for hierarchy preservation
    /// </summary>
    public string ParentFolderId { get => _parentFolderId; set => _parentFolderId = value; }

    /// <summary>
    /// Folder display name for logging and conflict resolution
    /// </summary>
    public string DisplayName { get => _displayName; set => _displayName = value; }

    /// <summary>
    /// Full folder path for scope-based eligibility
    /// </summary>
    public string FolderPath { get => _folderPath; set => _folderPath = value; }

    /// <summary>
    /// Last time this mapping was updated
    /// </summary>
    public DateTime LastUpdated { get => _lastUpdated; set => _lastUpdated = value; }

    /// <summary>
    /// Whether the folder is inside Deleted Items
    /// </summary>
    public bool IsInDeletedItems { get => _isInDeletedItems; set => _isInDeletedItems = value; }

    /// <summary>
    /// Whether this is a virtual folder (beyond the label quota)
    /// </summary>
    public bool IsVirtual { get => _isVirtual; set => _isVirtual = value; }

    /// <summary>
    /// Virtual parent folder ID if this is a virtual folder
    /// </summary>
    public string VirtualParentFolderId { get => _virtualParentFolderId; set => _virtualParentFolderId = value; }

    /// <summary>
    /// Priority score for label assignment (higher = create label first if quota allows)
    /// </summary>
    public int PriorityScore { get => _priorityScore; set => _priorityScore = value; }

    /// <summary>
    /// Import batch name for ownership tracking (which migration project owns this mapping)
    /// </summary>
    public string ImportName { get => _importName; set => _importName = value; }

    /// <summary>
    /// MAPI well-known folder type for identification
    /// </summary>
    public int WellKnownFolderType { get => _wellKnownFolderType; set => _wellKnownFolderType = value; }

    /// <summary>
    /// Generate composite ID from user and source folder identifiers
    /// </summary>
    public static string GenerateId(string userId, string sourceFolderId)
    {
        return $"{userId}_{sourceFolderId}";
    }

    /// <summary>
    /// Builds a mapping with its composite id and the current time as LastUpdated.
    /// </summary>
    public static MailFolderMapping Create(
        string userId,
        string sourceFolderId,
        string destLabelId = null,
        string parentFolderId = null,
        string displayName = null,
        string destinationPath = null,
        bool isInDeletedItems = false,
        bool isVirtual = false,
        string virtualParentFolderId = null,
        int priorityScore = 0,
        int wellKnownFolderType = 0)
    {
        return new MailFolderMapping
        {
            Id = GenerateId(userId, sourceFolderId),
            UserId = userId,
            SourceFolderId = sourceFolderId,
            DestinationLabelId = destLabelId,
            ParentFolderId = parentFolderId,
            DisplayName = displayName,
            FolderPath = destinationPath,
            IsInDeletedItems = isInDeletedItems,
            IsVirtual = isVirtual,
            VirtualParentFolderId = virtualParentFolderId,
            PriorityScore = priorityScore,
            WellKnownFolderType = wellKnownFolderType,
            LastUpdated = DateTime.UtcNow
        };
    }
}
