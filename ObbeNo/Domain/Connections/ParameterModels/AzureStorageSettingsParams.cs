using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Connections.ParameterModels;

/// <summary>
/// The settings of a connection to an Azure storage container, as a request gives them.
/// </summary>
public class AzureStorageSettingsParams : IPlatformConnectionSettingsParams
{
    public string DomainName { get; set; } = string.Empty;

    public string StorageAccountName { get; set; } = string.Empty;

    public string StorageAccountKey { get; set; } = string.Empty;

    public AzureEnvironment AzureEnvironment { get; set; }

    public string ContainerName { get; set; } = string.Empty;
}
