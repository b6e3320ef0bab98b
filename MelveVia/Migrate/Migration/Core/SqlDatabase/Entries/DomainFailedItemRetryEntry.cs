using MelveVia.Migrate.Migration.Core.SqlDatabase.Models.Types;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;

/// <summary>
/// Retry record for one failed item, copied into FailedItemRetryPostge for storage in Postgres.
/// </summary>
public class DomainFailedItemRetryEntry
{
    /// <summary>
    ///     Identity copied from the database
    /// </summary>
    private long _identityId;

    /// <summary>
    /// Assigned from the database after insert; zero until the record has been stored.
    /// </summary>
    public long IdentityId
    {
        get => _identityId;
        set => _identityId = value;
    }

    /// <summary>
    ///     This will became the id of the entry, it is meant to be the source id generated
    ///     by the provider, necessary to identify the failed item, not just the type.
    ///     The reason we sometimes use provider id instead of source id is because if the
    ///     source id is too long, a google drive id for example, search by equality breaks.
    /// </summary>
    private string _id = null!;

    public string Id
    {
        get => _id;
        set => _id = value;
    }

    private Guid _configurationId;

    public Guid ConfigurationId
    {
        get => _configurationId;
        set => _configurationId = value;
    }

    private string? _userId;

    public string? UserId
    {
        get => _userId;
        set => _userId = value;
    }

    private string? _userExportName;

    public string? UserExportName
    {
        get => _userExportName;
        set => _userExportName = value;
    }

    private string? _sourceIds;

    public string? SourceIds
    {
        get => _sourceIds;
        set => _sourceIds = value;
    }

    private MessageType _migrationItemType;

    public MessageType MigrationItemType
    {
        get => _migrationItemType;
        set => _migrationItemType = value;
    }

    private MigrationPlatformExport _migrationPlatformExport;

    public MigrationPlatformExport MigrationPlatformExport
    {
        get => _migrationPlatformExport;
        set => _migrationPlatformExport = value;
    }
}
