/*
 * Reads and writes configuration (batch) rows and their relations to projects, connections,
 * schedules, archives and migration items. Writes that must be all-or-nothing open a transaction
 * on one connection and pass it to every statement: copying a batch with its items, and creating
 * the single domain-scan batch. The private static helpers take a connection and an optional
 * transaction, so the public methods reuse them inside or outside a transaction. Domain-scan
 * configurations are marked by DomainScanEnvironment and are left out of several listings.
 */
using Dapper;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using System.Data;

namespace ObbeNo.DataAccess.PostgreRepositories;

public class ConfigurationRepositoryPostgre : RepositoryPostgreBase, IConfigurationRepository
{
    /// <summary>
    /// The column order here must match the VALUES list in the private Insert, because that
    /// statement joins the two.
    /// </summary>
    private const string Columns =
        "Id, ProjectId, ParentId, Name, Description, Configuration, SourceConnectionId, DestinationConnectionId, Status, MigrationPhase, " +
        "MigrationItemsBatchType, ConfigurationType, Tags, DomainScanEnvironment, CreatedOn, CreatedBy, ModifiedOn, ModifiedBy";

    public ConfigurationRepositoryPostgre(IConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    public ConfigurationEntry? GetById(Guid id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ConfigurationEntry>("SELECT * FROM Configurations WHERE Id = @id", new { id });
    }

    /// <summary>
    /// The join to Projects adds the customer and the project's archived flag. A configuration
    /// whose project row is missing returns null.
    /// </summary>
    public ConfigShortInfoEntry? GetShortInfo(Guid id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ConfigShortInfoEntry>(@"
SELECT c.Id AS ConfigurationId, c.Name, c.ProjectId, p.CustomerId, p.IsArchived AS IsProjectArchived, c.DomainScanEnvironment, c.SourceConnectionId
FROM Configurations c JOIN Projects p ON p.Id = c.ProjectId
WHERE c.Id = @id", new { id });
    }

    /// <summary>
    /// The inner joins need the project and both connections to exist. If any of them is missing,
    /// the result is null.
    /// </summary>
    public ProjectConnectionBatchWizardEntry? GetProjectConnectionBatchWizardEntry(Guid id)
    {
        using var connection = OpenConnection();
        return connection.QuerySingleOrDefault<ProjectConnectionBatchWizardEntry>(@"
SELECT p.Id AS ProjectId, p.Domain AS ProjectName, c.Name AS BatchName, c.MigrationItemsBatchType,
       s.Id AS SourceConnectionId, s.Name AS SourceConnectionName, s.Domain AS SourceDomain, s.Platform AS SourcePlatform, s.TestStatus AS SourceTestStatus,
       d.Id AS DestinationConnectionId, d.Name AS DestinationConnectionName, d.Domain AS DestinationDomain, d.Platform AS DestinationPlatform, d.TestStatus AS DestinationTestStatus
FROM Configurations c
JOIN Projects p ON p.Id = c.ProjectId
JOIN PlatformConnections s ON s.Id = c.SourceConnectionId
JOIN PlatformConnections d ON d.Id = c.DestinationConnectionId
WHERE c.Id = @id", new { id });
    }

    /// <summary>
    /// Configurations are found through their project's customer, and domain-scan configurations
    /// are excluded.
    /// </summary>
    public IEnumerable<ConfigurationEntry> GetConfigurationsByCustomer(Guid customerId)
    {
        using var connection = OpenConnection();
        return connection.Query<ConfigurationEntry>(@"
SELECT c.* FROM Configurations c JOIN Projects p ON p.Id = c.ProjectId
WHERE p.CustomerId = @customerId AND NOT c.DomainScanEnvironment
ORDER BY c.Name", new { customerId }).ToList();
    }

    public IEnumerable<ConfigurationEntry> GetConfigurationsByProjectId(Guid projectId, bool includeDomainScanConfigurations = true)
    {
        using var connection = OpenConnection();
        // When includeDomainScanConfigurations is true the OR is always true and all rows come
        // back; when false, domain-scan rows are filtered out.
        return connection.Query<ConfigurationEntry>(@"
SELECT * FROM Configurations
WHERE ProjectId = @projectId AND (@includeDomainScanConfigurations OR NOT DomainScanEnvironment)
ORDER BY Name", new { projectId, includeDomainScanConfigurations }).ToList();
    }

    /// <summary>
    /// Builds a two-level tree with three queries on one connection. The first reads top-level,
    /// non-domain-scan configurations. The second reads the project's schedules keyed by
    /// configuration. The third reads child configurations grouped by parent. Each row carries an
    /// archive count from the shared subquery text.
    /// </summary>
    public IEnumerable<ExtendedConfigurationEntry> GetHierarchyConfigurations(Guid projectId)
    {
        const string archiveCount = "(SELECT COUNT(*) FROM Archives a WHERE a.ConfigurationId = c.Id)";

        using var connection = OpenConnection();
        var parents = connection.Query<ExtendedConfigurationEntry>($@"
SELECT c.Id, c.Name, c.ConfigurationType, {archiveCount} AS Archive
FROM Configurations c
WHERE c.ProjectId = @projectId AND c.ParentId IS NULL AND NOT c.DomainScanEnvironment
ORDER BY c.Name", new { projectId }).ToList();

        var schedules = connection.Query<MigrationSchedulingEntry>(@"
SELECT s.ConfigurationId, s.ScheduleType, s.Data FROM MigrationSchedulings s JOIN Configurations c ON c.Id = s.ConfigurationId
WHERE c.ProjectId = @projectId", new { projectId }).ToDictionary(s => s.ConfigurationId);

        var children = connection.Query<ChildConfigurationEntry>($@"
SELECT c.Id, c.ParentId, {archiveCount} AS Archive, EXISTS (SELECT 1 FROM MigrationSchedulings s WHERE s.ConfigurationId = c.Id) AS IsScheduled
FROM Configurations c
WHERE c.ProjectId = @projectId AND c.ParentId IS NOT NULL
ORDER BY c.Name", new { projectId }).ToLookup(c => c.ParentId);

        foreach (var parent in parents)
        {
            parent.ScheduleEntry = schedules.GetValueOrDefault(parent.Id);
            // A parent with no children gets null, not an empty list. Example: parent A with
            // children C and B yields [B, C], in name order.
            parent.ChildConfigurations = children.Contains(parent.Id) ? children[parent.Id].ToList() : null;
        }

        return parents;
    }

    public bool CheckIfConfigurationNameExistsForProject(Guid projectId, string name)
    {
        using var connection = OpenConnection();
        // Both sides are lower-cased, so "Batch1" and "batch1" count as the same name.
        return connection.ExecuteScalar<bool>(
            "SELECT EXISTS (SELECT 1 FROM Configurations WHERE ProjectId = @projectId AND lower(Name) = lower(@name))", new { projectId, name });
    }

    public string? GetConfigurationTags(Guid id)
    {
        using var connection = OpenConnection();
        // Gives null both when the row is missing and when its Tags are null.
        return connection.ExecuteScalar<string?>("SELECT Tags FROM Configurations WHERE Id = @id", new { id });
    }

    /// <summary>
    /// Id is not generated here: the entry's own Id is written, so the caller must set it.
    /// </summary>
    public void Insert(ConfigurationEntry entry, Guid userId)
    {
        ArgumentNullException.ThrowIfNull(entry);

        entry.CreatedBy = userId;
        entry.CreatedOn = DateTime.UtcNow;
        using var connection = OpenConnection();
        Insert(connection, entry);
    }

    /// <summary>
    /// Overwrites every editable column from the entry. CreatedOn and CreatedBy are left as stored.
    /// </summary>
    public void Update(ConfigurationEntry entry, Guid userId)
    {
        ArgumentNullException.ThrowIfNull(entry);

        entry.ModifiedBy = userId;
        entry.ModifiedOn = DateTime.UtcNow;
        using var connection = OpenConnection();
        connection.Execute(@"
UPDATE Configurations SET ProjectId = @ProjectId, ParentId = @ParentId, Name = @Name, Description = @Description, Configuration = @Configuration,
    SourceConnectionId = @SourceConnectionId, DestinationConnectionId = @DestinationConnectionId, Status = @Status, MigrationPhase = @MigrationPhase,
    MigrationItemsBatchType = @MigrationItemsBatchType, ConfigurationType = @ConfigurationType, Tags = @Tags,
    DomainScanEnvironment = @DomainScanEnvironment, ModifiedOn = @ModifiedOn, ModifiedBy = @ModifiedBy
WHERE Id = @Id", entry);
    }

    /// <summary>
    /// Replaces only the configuration payload and the modified stamp, leaving the other columns
    /// untouched.
    /// </summary>
    public void UpdateConfigurationData(Guid id, string configuration, Guid userId)
    {
        using var connection = OpenConnection();
        connection.Execute(
            "UPDATE Configurations SET Configuration = @configuration, ModifiedOn = @modifiedOn, ModifiedBy = @userId WHERE Id = @id",
            new { id, configuration, modifiedOn = DateTime.UtcNow, userId });
    }

    public void UpdateConfigurationTags(Guid id, string tags)
    {
        using var connection = OpenConnection();
        connection.Execute("UPDATE Configurations SET Tags = @tags WHERE Id = @id", new { id, tags });
    }

    public void Delete(Guid id)
    {
        using var connection = OpenConnection();
        // Removes the configuration and its direct children, one level deep only.
        connection.Execute("DELETE FROM Configurations WHERE Id = @id OR ParentId = @id", new { id });
    }

    public Guid CopyBatchConfiguration(Guid id, string name, bool copyItems, string? tags, Guid userId)
    {
        // copyItems false passes an empty list, so only the row is copied. True passes null, which
        // copies every item.
        return Copy(id, name, tags, userId, null, copyItems ? null : new List<int>());
    }

    public Guid CopyMigrationItemsToNewBatchConfiguration(Guid id, List<int> migrationItemIds, string name, int migrationItemsBatchType, Guid userId, string? tags)
    {
        ArgumentNullException.ThrowIfNull(migrationItemIds);
        // An empty list copies the batch row with no items, and a given batch type replaces the
        // source's.
        return Copy(id, name, tags, userId, migrationItemsBatchType, migrationItemIds);
    }

    public Guid? GetDomainScanConfigurationId(Guid projectId, int sourceConnectionId)
    {
        using var connection = OpenConnection();
        return GetDomainScanConfigurationId(connection, projectId, sourceConnectionId);
    }

    /// <summary>
    /// Returns the oldest existing domain-scan configuration for the project and source connection,
    /// or inserts the entry as one. A missing SourceConnectionId is looked up as 0.
    /// </summary>
    public Guid? GetOrCreateDomainScanConfig(ConfigurationEntry entry, Guid userId)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();
        // One domain scan batch per project and source connection: the lock keeps two requests
        // from both creating it.
        connection.Execute("SELECT pg_advisory_xact_lock(hashtext(@key))", new { key = entry.ProjectId.ToString() + entry.SourceConnectionId }, transaction);

        var existing = GetDomainScanConfigurationId(connection, entry.ProjectId, entry.SourceConnectionId.GetValueOrDefault(), transaction);
        if (existing == null)
        {
            entry.DomainScanEnvironment = true;
            entry.CreatedBy = userId;
            entry.CreatedOn = DateTime.UtcNow;
            Insert(connection, entry, transaction);
            existing = entry.Id;
        }

        transaction.Commit();
        return existing;
    }

    private static Guid? GetDomainScanConfigurationId(IDbConnection connection, Guid projectId, int sourceConnectionId, IDbTransaction? transaction = null)
    {
        // ORDER BY CreatedOn makes QueryFirstOrDefault pick the oldest match when there are
        // several.
        return connection.QueryFirstOrDefault<Guid?>(@"
SELECT Id FROM Configurations WHERE ProjectId = @projectId AND SourceConnectionId = @sourceConnectionId AND DomainScanEnvironment
ORDER BY CreatedOn", new { projectId, sourceConnectionId }, transaction);
    }

    private static void Insert(IDbConnection connection, ConfigurationEntry entry, IDbTransaction? transaction = null)
    {
        connection.Execute($@"
INSERT INTO Configurations ({Columns})
VALUES (@Id, @ProjectId, @ParentId, @Name, @Description, @Configuration, @SourceConnectionId, @DestinationConnectionId, @Status, @MigrationPhase,
    @MigrationItemsBatchType, @ConfigurationType, @Tags, @DomainScanEnvironment, @CreatedOn, @CreatedBy, @ModifiedOn, @ModifiedBy)", entry, transaction);
    }

    /// <summary>
    /// Copies the batch row under a new id with the given name and tags (and batch type, when
    /// given), then its migration items: all of them when <paramref name="itemIds"/> is null,
    /// else only those listed.
    /// </summary>
    private Guid Copy(Guid id, string name, string? tags, Guid userId, int? migrationItemsBatchType, List<int>? itemIds)
    {
        // Rejects a null or empty name before any connection is opened.
        ArgumentException.ThrowIfNullOrEmpty(name);

        var newId = Guid.NewGuid();
        using var connection = OpenConnection();
        using var transaction = connection.BeginTransaction();

        // INSERT ... SELECT copies the row inside the database. ParentId is kept, so the copy sits
        // under the same parent. ModifiedOn and ModifiedBy are not set. COALESCE keeps the source
        // batch type when none is given.
        var copied = connection.Execute(@"
INSERT INTO Configurations (Id, ProjectId, ParentId, Name, Description, Configuration, SourceConnectionId, DestinationConnectionId, Status, MigrationPhase,
    MigrationItemsBatchType, ConfigurationType, Tags, DomainScanEnvironment, CreatedOn, CreatedBy)
SELECT @newId, ProjectId, ParentId, @name, Description, Configuration, SourceConnectionId, DestinationConnectionId, Status, MigrationPhase,
    COALESCE(@migrationItemsBatchType, MigrationItemsBatchType), ConfigurationType, @tags, DomainScanEnvironment, @now, @userId
FROM Configurations WHERE Id = @id",
            new { id, newId, name, tags, migrationItemsBatchType, now = DateTime.UtcNow, userId }, transaction);
        // No inserted row means the source id was not found. The throw leaves the transaction
        // uncommitted, so it is rolled back when disposed.
        if (copied == 0)
        {
            throw new InvalidOperationException($"Configuration {id} does not exist.");
        }

        // Null means copy all items and a non-empty list means copy those items; an empty list
        // skips this step.
        if (itemIds == null || itemIds.Count > 0)
        {
            // The array is sent even when all is true, so the parameter always has a value. Rows
            // are inserted in the source's Id order.
            connection.Execute($@"
INSERT INTO MigrationItems (ConfigurationId, {MigrationItemRepositoryPostgre.CopiedColumns})
SELECT @newId, {MigrationItemRepositoryPostgre.CopiedColumns}
FROM MigrationItems WHERE ConfigurationId = @id AND (@all OR Id = ANY(@itemIds))
ORDER BY Id", new { id, newId, all = itemIds == null, itemIds = (itemIds ?? new List<int>()).ToArray() }, transaction);
        }

        transaction.Commit();
        return newId;
    }
}
