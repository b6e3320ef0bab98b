/*
 * Records one item queued for import into SharePoint: path, depth, size and hash, original
 * location, list and list item identifiers, ACL entries, versions and retry state through
 * IFailedItemRetry. Items at the same depth are equal when their paths match ignoring case. Items
 * at different depths are equal only when path, original location, hash, list item id and size all
 * match exactly. GetHashCode hashes the path case-insensitively, which fits both rules. ToString
 * serializes the object to JSON.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core;

public class InternalSharePointItemImport : InternalBase, IFailedItemRetry
{
    #region Constructors

    public InternalSharePointItemImport()
    {
    }

    public InternalSharePointItemImport(Configuration configuration, string userId) : base(configuration, userId)
    {
    }

    #endregion

    #region Properties

    private string _userId;

    [CreateIndex]
    public override string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    private string _hash = string.Empty;

    [AllowNull]
    public string Hash
    {
        get => _hash;
        set => _hash = value;
    }

    /// <summary>
    /// ListItemId is an int, so it is 0 rather than null when unset, despite AllowNull.
    /// </summary>
    private int _listItemId;

    [AllowNull]
    public int ListItemId
    {
        get => _listItemId;
        set => _listItemId = value;
    }

    private string _path = string.Empty;

    [AllowNull, LongText(true)]
    public string Path
    {
        get => _path;
        set => _path = value;
    }

    private long _size;

    public long Size
    {
        get => _size;
        set => _size = value;
    }

    private bool _isNewItem;

    public bool IsNewItem
    {
        get => _isNewItem;
        set => _isNewItem = value;
    }

    private string _documentOriginalLocation = string.Empty;

    [CreateIndex(true)]
    public string DocumentOriginalLocation
    {
        get => _documentOriginalLocation;
        set => _documentOriginalLocation = value;
    }

    private string _parentId = string.Empty;

    [AllowNull]
    public string ParentId
    {
        get => _parentId;
        set => _parentId = value;
    }

    private int _depth;

    public int Depth
    {
        get => _depth;
        set => _depth = value;
    }

    private bool _isOriginalLocation;

    public bool IsOriginalLocation
    {
        get => _isOriginalLocation;
        set => _isOriginalLocation = value;
    }

    private Guid _ListUniqueId = Guid.Empty;

    public Guid ListUniqueId
    {
        get => _ListUniqueId;
        set => _ListUniqueId = value;
    }

    private List<AclItem> _aclList = new List<AclItem>();

    public List<AclItem> AclList
    {
        get => _aclList;
        set => _aclList = value;
    }

    private string _listItemUniqueId = string.Empty;

    public string ListItemUniqueId
    {
        get => _listItemUniqueId;
        set => _listItemUniqueId = value;
    }

    private string _documentOriginalHttpLocation = string.Empty;

    public string DocumentOriginalUriLocation
    {
        get => _documentOriginalHttpLocation;
        set => _documentOriginalHttpLocation = value;
    }

    private string _name = string.Empty;

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    /// <summary>
    /// IncrementItemStats is the only flag here that starts true; it stays true unless set to
    /// false.
    /// </summary>
    private bool _incrementItemStats = true;

    public bool IncrementItemStats
    {
        get => _incrementItemStats;
        set => _incrementItemStats = value;
    }

    private string _description = string.Empty;

    public string Description
    {
        get => _description;
        set => _description = value;
    }

    private string _title = string.Empty;

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    private List<FileVersionImport> _versions = new List<FileVersionImport>();

    public List<FileVersionImport> Versions
    {
        get => _versions;
        set => _versions = value;
    }

    #endregion

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }

    // Determines whether the specified object is equal to the current object.
    // This has been set up to focus on equality around the path for deduplication purposes.
    public override bool Equals(object obj)
    {
        // An object of any other type, including null, is never equal.
        if (obj is not InternalSharePointItemImport i)
        {
            return false;
        }

        // The full comparison is also used when this Path is null, because the case-insensitive
        // call below needs a non-null Path.
        if (Depth != i.Depth || Path == null)
        {
            // Every comparison here is exact and case-sensitive. Example: two items with Path
            // "/a/b" at depths 1 and 2, with the same location, hash, id and size, are equal;
            // change Size on one and they are not.
            return Path == i.Path && DocumentOriginalLocation == i.DocumentOriginalLocation && Hash == i.Hash && ListItemId == i.ListItemId && Size == i.Size;
        }

        // GetHashCode uses the case-insensitive path, so hash-based collections group equal items.
        return Path.Equals(i.Path, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
        // Null Path hashes to 0. Items equal under the exact rule share the same Path string, so
        // they also share a hash.
        return Path == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Path);
    }

    /// <summary>
    /// Starts null, and takes no part in Equals or GetHashCode.
    /// </summary>
    private FailedItemRetry? _failedItemRetry;

    public FailedItemRetry? FailedItemRetry
    {
        get => _failedItemRetry;
        set => _failedItemRetry = value;
    }
}
