/*
 * Data record for one failed item that can be retried: its id, owning user from the base, item
 * type, export platform, user export name and the map of its source ids. Id replaces the base id
 * with its own field and carries the PrimaryKey attribute, so storage keys rows by it. The
 * parameterless constructor serves object initialisers.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class FailedItemRetry : InternalBase, IFailedItem
{
    private MessageType _MigrationItemType;
    private MigrationPlatformExport _MigrationPlatformExport;
    private string _UserExportName;
    private new string _Id;

    /// <summary>
    /// SourceIds starts as an empty dictionary, but the setter accepts null, so readers cannot
    /// assume a non-null map.
    /// </summary>
    private Dictionary<string, string> _SourceIds = new();

    public FailedItemRetry(Configuration configuration, string userId)
        : base(configuration, userId, null)
    {
    }

    public FailedItemRetry()
    {
    }

    public MessageType MigrationItemType
    {
        get => _MigrationItemType;
        set => _MigrationItemType = value;
    }

    public MigrationPlatformExport MigrationPlatformExport
    {
        get => _MigrationPlatformExport;
        set => _MigrationPlatformExport = value;
    }

    public string UserExportName
    {
        get => _UserExportName;
        set => _UserExportName = value;
    }

    public Dictionary<string, string> SourceIds
    {
        get => _SourceIds;
        set => _SourceIds = value;
    }

    [PrimaryKey(true, false, false)]
    public override string Id
    {
        get => _Id;
        set => _Id = value;
    }
}
