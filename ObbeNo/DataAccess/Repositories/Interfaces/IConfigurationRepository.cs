using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IConfigurationRepository
{
    ConfigurationEntry? GetById(Guid id);

    ConfigShortInfoEntry? GetShortInfo(Guid id);

    ProjectConnectionBatchWizardEntry? GetProjectConnectionBatchWizardEntry(Guid id);

    /// <summary>
    /// The batches of the customer's projects, leaving out the domain scan batches.
    /// </summary>
    IEnumerable<ConfigurationEntry> GetConfigurationsByCustomer(Guid customerId);

    /// <summary>
    /// A project's batches by name; the domain scan batches only when asked for.
    /// </summary>
    IEnumerable<ConfigurationEntry> GetConfigurationsByProjectId(Guid projectId, bool includeDomainScanConfigurations = true);

    /// <summary>
    /// A project's top-level batches with their archive counts, schedules and child batches.
    /// </summary>
    IEnumerable<ExtendedConfigurationEntry> GetHierarchyConfigurations(Guid projectId);

    /// <summary>
    /// Whether a batch of the project already has the name, ignoring case.
    /// </summary>
    bool CheckIfConfigurationNameExistsForProject(Guid projectId, string name);

    string? GetConfigurationTags(Guid id);

    void Insert(ConfigurationEntry entry, Guid userId);

    void Update(ConfigurationEntry entry, Guid userId);

    void UpdateConfigurationData(Guid id, string configuration, Guid userId);

    void UpdateConfigurationTags(Guid id, string tags);

    /// <summary>
    /// Deletes the batch, the batches copied under it, and their items, files and schedules.
    /// </summary>
    void Delete(Guid id);

    /// <summary>
    /// Copies a batch under a new name and tags, with or without its migration items, and returns
    /// the copy's id. The serialized configuration is copied as it is.
    /// </summary>
    Guid CopyBatchConfiguration(Guid id, string name, bool copyItems, string? tags, Guid userId);

    /// <summary>
    /// Copies a batch under a new name, batch type and tags, with the given migration items only,
    /// and returns the copy's id.
    /// </summary>
    Guid CopyMigrationItemsToNewBatchConfiguration(Guid id, List<int> migrationItemIds, string name, int migrationItemsBatchType, Guid userId, string? tags);

    /// <summary>
    /// The project's domain scan batch for the source connection; null when there is none.
    /// </summary>
    Guid? GetDomainScanConfigurationId(Guid projectId, int sourceConnectionId);

    /// <summary>
    /// The id of the project's domain scan batch for the entry's source connection: the one that
    /// exists, else the entry, stored as that batch.
    /// </summary>
    Guid? GetOrCreateDomainScanConfig(ConfigurationEntry entry, Guid userId);
}
