using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.ConfigurationManagment;

namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Reads and writes the configurations of batches kept in the database.
/// </summary>
public interface IConfigurationProvider
{
    /// <summary>
    /// The batch's configuration; null when the batch has none.
    /// </summary>
    Configuration? GetConfiguration(Guid configurationId, bool slaveSide = false);

    /// <summary>
    /// The batch's configuration and name; null when there is no such batch.
    /// </summary>
    ConfigurationData? GetConfigurationData(Guid configurationId, bool slaveSide = false);

    /// <summary>
    /// The settings of <typeparamref name="TSettings"/> as the configuration holds them.
    /// </summary>
    TSettings GetConfiguration<TSettings>(Configuration configuration) where TSettings : class;

    /// <summary>
    /// Sets one property of the batch's configuration and stores it.
    /// </summary>
    void SaveProperty(object? value, string propertyName, Guid configurationId);

    /// <summary>
    /// Sets properties of the batch's configuration, by name, and stores it.
    /// </summary>
    void SaveProperties(IReadOnlyDictionary<string, object?> properties, Guid configurationId);
}
