/*
 * PostgreSQL-facing copy of a DomainFailedItemRetryEntry, with PgName attributes naming each
 * mapped column and enums stored as their integer values. The parameterless constructor leaves
 * every field at its default. The entry constructor copies each field except IdentityId.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;
using NpgsqlTypes;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Models.Types;

/// <summary>
///     Transfer / failed item retry class for use by postgre
/// </summary>
public class FailedItemRetryPostge
{
    /// <summary>
    /// Id starts null here, so it must be set before the object is written.
    /// </summary>
    public FailedItemRetryPostge()
    {
    }

    public FailedItemRetryPostge(DomainFailedItemRetryEntry entry)
    {
        // The entry is checked with ThrowIf before any field is copied.
        ThrowIf.Argument.IsNull(entry, nameof(entry));
        Id = entry.Id;
        ConfigurationId = entry.ConfigurationId;
        UserId = entry.UserId;
        UserExportName = entry.UserExportName;
        SourceIds = entry.SourceIds;
        // The casts keep the enums' underlying numeric values, so reading back needs a cast to
        // MessageType or MigrationPlatformExport.
        MigrationItemType = (int) entry.MigrationItemType;
        MigrationPlatformExport = (int) entry.MigrationPlatformExport;
    }

    /// <summary>
    ///     Required.
    /// </summary>
    private string _id = null!;

    [PgName("Id")]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    private Guid _configurationId;

    [PgName("ConfigurationId")]
    public Guid ConfigurationId
    {
        get => _configurationId;
        set => _configurationId = value;
    }

    private string? _userId;

    [PgName("UserId")]
    public string? UserId
    {
        get => _userId;
        set => _userId = value;
    }

    private string? _userExportName;

    [PgName("UserExportName")]
    public string? UserExportName
    {
        get => _userExportName;
        set => _userExportName = value;
    }

    private string? _sourceIds;

    [PgName("SourceIds")]
    public string? SourceIds
    {
        get => _sourceIds;
        set => _sourceIds = value;
    }

    private int _migrationItemType;

    [PgName("MigrationItemType")]
    public int MigrationItemType
    {
        get => _migrationItemType;
        set => _migrationItemType = value;
    }

    private int _migrationPlatformExport;

    [PgName("MigrationPlatformExport")]
    public int MigrationPlatformExport
    {
        get => _migrationPlatformExport;
        set => _migrationPlatformExport = value;
    }
}
