using System;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Migrate.Migration.Microsoft.Models.Email;

/// <summary>
/// Hierarchy flags are nullable so that an unset value stays distinct from a known false.
/// </summary>
public class MsGraphMailFolder
{
    /// <summary>
    /// Extended property ID for container class (PidTagContainerClass).
    /// </summary>
    public const string CONTAINER_CLASS_PROPERTY_ID = "String 0x3613";

    /// <summary>
    /// Container class value that identifies RSS feeds.
    /// </summary>
    public const string CONTAINER_CLASS_RSS_FEEDS = "IPF.Note.OutlookHomepage";

    private string _id;
    private string _name;
    private string _parentFolderId;
    private int _childFolderCount;
    private MsGraphEnumUtil.WellKnownFolderType _wellKnownType;
    private bool _isHidden;
    private int _level;
    private string _fullPath;
    private bool? _isInDeletedItemsHierarchy;
    private bool? _isInSentItemsHierarchy;
    private bool? _isInDraftsHierarchy;
    private bool? _isInInboxHierarchy;
    private bool? _isInJunkEmailHierarchy;
    private bool? _isInArchiveHierarchy;
    private bool? _isInScheduledHierarchy;
    private bool? _isInClutterHierarchy;
    private string _containerClass;
    private bool? _isInRssFeedsHierarchy;
    private int _priorityScore;
    private bool _isSearchFolder;

    public MsGraphMailFolder()
    {
    }

    /// <summary>
    /// Field names requested when listing folders; these are camelCase Graph names, not the C#
    /// property names.
    /// </summary>
    public static readonly string[] MailFoldersSelect = new string[]
    {
        "id",
        "displayName",
        "parentFolderId",
        "childFolderCount",
        "wellKnownName"
    };

    public string Id { get => _id; set => _id = value; }
    public string Name { get => _name; set => _name = value; }
    public string ParentFolderId { get => _parentFolderId; set => _parentFolderId = value; }
    public int ChildFolderCount { get => _childFolderCount; set => _childFolderCount = value; }
    public MsGraphEnumUtil.WellKnownFolderType WellKnownType { get => _wellKnownType; set => _wellKnownType = value; }
    public bool IsHidden { get => _isHidden; set => _isHidden = value; }

    /// <summary>
    /// Hierarchical level of the folder (0 = root folders, 1 = child of root, etc.)
    /// </summary>
    public int Level { get => _level; set => _level = value; }

    /// <summary>
    /// Full path of the folder (e.g., "Inbox/Marketing/Campaigns")
    /// </summary>
    public string FullPath { get => _fullPath; set => _fullPath = value; }

    /// <summary>
    /// Indicates if this folder is within the Deleted Items hierarchy.
    /// </summary>
    public bool? IsInDeletedItemsHierarchy { get => _isInDeletedItemsHierarchy; set => _isInDeletedItemsHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Sent Items hierarchy.
    /// </summary>
    public bool? IsInSentItemsHierarchy { get => _isInSentItemsHierarchy; set => _isInSentItemsHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Drafts hierarchy.
    /// </summary>
    public bool? IsInDraftsHierarchy { get => _isInDraftsHierarchy; set => _isInDraftsHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Inbox hierarchy.
    /// </summary>
    public bool? IsInInboxHierarchy { get => _isInInboxHierarchy; set => _isInInboxHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Junk Email hierarchy.
    /// </summary>
    public bool? IsInJunkEmailHierarchy { get => _isInJunkEmailHierarchy; set => _isInJunkEmailHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Archive hierarchy.
    /// </summary>
    public bool? IsInArchiveHierarchy { get => _isInArchiveHierarchy; set => _isInArchiveHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Scheduled hierarchy.
    /// </summary>
    public bool? IsInScheduledHierarchy { get => _isInScheduledHierarchy; set => _isInScheduledHierarchy = value; }

    /// <summary>
    /// Indicates if this folder is within the Clutter hierarchy.
    /// </summary>
    public bool? IsInClutterHierarchy { get => _isInClutterHierarchy; set => _isInClutterHierarchy = value; }

    /// <summary>
    /// Container class of the folder (e.g., IPF.Note, IPF.Contact, etc.)
    /// </summary>
    public string ContainerClass { get => _containerClass; set => _containerClass = value; }

    /// <summary>
    /// Indicates if this folder is within the RSS Feeds hierarchy.
    /// </summary>
    public bool? IsInRssFeedsHierarchy { get => _isInRssFeedsHierarchy; set => _isInRssFeedsHierarchy = value; }

    /// <summary>
    /// Indicates if this folder should be skipped based on container class.
    /// </summary>
    public bool ShouldSkipByContainerClass => !string.IsNullOrEmpty(_containerClass) &&
           _containerClass.Equals(CONTAINER_CLASS_RSS_FEEDS, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Priority score for export ordering.
    /// </summary>
    public int PriorityScore { get => _priorityScore; set => _priorityScore = value; }

    /// <summary>
    /// Indicates if this folder is a search folder
    /// </summary>
    public bool IsSearchFolder { get => _isSearchFolder; set => _isSearchFolder = value; }

    /// <summary>
    /// Indents two spaces per level, so a level 2 folder starts with four spaces.
    /// </summary>
    public override string ToString()
    {
        return $"{new string(' ', Level * 2)}{Name} (ID: {Id}, Parent: {ParentFolderId}, Children: {ChildFolderCount})";
    }
}
