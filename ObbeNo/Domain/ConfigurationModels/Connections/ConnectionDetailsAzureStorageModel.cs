/*
 * Holds the five Azure storage connection settings that ReadSettings deserializes for either batch
 * side. Each property maps to a name ending in Export for a source and Import for a destination.
 * Strings start empty rather than null.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace ObbeNo.Domain.ConfigurationModels.Connections;

/// <summary>
/// The stored settings of a connection to an Azure storage container; each setting names the Configuration property
/// it fills on the batch side it can take.
/// </summary>
public class ConnectionDetailsAzureStorageModel : ConnectionsDetailsBase
{
    /// <summary>
    /// A destination connection writes this into AzureStorageDomainNameImport.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AzureStorageDomainNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AzureStorageDomainNameImport")]
    public string DomainName { get; set; } = string.Empty;

    [ConnectionConfigMap(PlatformConnectionType.Source, "AzureStorageAccountNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AzureStorageAccountNameImport")]
    public string AccountName { get; set; } = string.Empty;

    /// <summary>
    /// WriteOnlySecret takes an argument here, StorageAccountKey, unlike its other uses in these
    /// models.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AzureStorageAccountKeyExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AzureStorageAccountKeyImport")]
    [WriteOnlySecret("StorageAccountKey")]
    public string AccountKey { get; set; } = string.Empty;

    /// <summary>
    /// An enum with no initializer, so a value missing from the stored JSON leaves it at the enum's
    /// zero value.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AzureStorageEnvironmentExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AzureStorageEnvironmentImport")]
    public AzureEnvironment AzureEnvironment { get; set; }

    /// <summary>
    /// The container name is mapped per side, like the account name.
    /// </summary>
    [ConnectionConfigMap(PlatformConnectionType.Source, "AzureStorageContainerNameExport")]
    [ConnectionConfigMap(PlatformConnectionType.Destination, "AzureStorageContainerNameImport")]
    public string ContainerName { get; set; } = string.Empty;
}
