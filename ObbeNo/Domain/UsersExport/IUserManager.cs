using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.Domain.UsersExport;

/// <summary>
/// A batch's migration items: kept in the database, imported from and exported to the users file
/// (the engine's tab-separated format, <see cref="CsvUtils"/>).
/// </summary>
public interface IUserManager
{
    void Add(UserConfiguration item, Guid configurationId);

    void Update(UserConfiguration item, Guid configurationId);

    void Delete(Guid configurationId, List<int> ids);

    void ImportFromFile(Guid configurationId, string location, UserType? exportType = null);

    List<MigrationItem> GetFromFile(string location);

    List<MigrationItem> GetConfigurationMigrationItems(Guid configurationId);

    MigrationItemsSummary GetSummaryInfo(Guid configurationId);

    void MigrateItemPropertyChange(Guid configurationId, List<int> ids, bool selected, string property);

    void MigrationTypeChange(Guid configurationId, List<int> ids, UserType importType, MigrationItemFlags flags);

    /// <summary>
    /// The items of the batch that the request names (the current user's configuration), as a users file.
    /// </summary>
    Stream ExportToFile();

    /// <summary>
    /// The items of a batch as a workbook.
    /// </summary>
    Stream ExportToFile(Configuration configuration, Guid configurationId);

    /// <summary>
    /// A users file with one example row.
    /// </summary>
    Stream ExportSample();
}
