using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps AzureStorageConnectionSettingsDto to AzureStorageSettingsParams.
///     Used for passing Azure Storage connection configuration to jobs.
/// </summary>
public class AzureStorageConnectionSettingsToParamsMapper
    : IMappingService<AzureStorageConnectionSettingsDto, AzureStorageSettingsParams>
{
    /// <summary>
    ///     Maps AzureStorageConnectionSettingsDto to AzureStorageSettingsParams.
    ///     Used for passing Azure Storage connection configuration to jobs.
    /// </summary>
    /// <param name="source">Source AzureStorageConnectionSettingsDto</param>
    /// <returns>Mapped AzureStorageSettingsParams</returns>
    public AzureStorageSettingsParams Map(AzureStorageConnectionSettingsDto source)
    {
        // The DTO and the job parameters use the same field names, so this is a straight copy with
        // no check. An empty or null account name, key or container reaches the job as it was
        // sent.
        return new AzureStorageSettingsParams
        {
            DomainName = source.DomainName,
            StorageAccountName = source.StorageAccountName,
            StorageAccountKey = source.StorageAccountKey,
            AzureEnvironment = source.AzureEnvironment,
            ContainerName = source.ContainerName
        };
    }
}
