using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps ConnectionDetailsAzureStorageModel to AzureStorageConnectionSettingsDto.
///     Used for deserializing Azure Storage connection configuration JSON to API DTO format.
/// </summary>
public class AzureStorageConnectionDetailsToDtoMapper 
    : IMappingService<ConnectionDetailsAzureStorageModel, AzureStorageConnectionSettingsDto>
{
    /// <summary>
    ///     Maps ConnectionDetailsAzureStorageModel to AzureStorageConnectionSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source ConnectionDetailsAzureStorageModel</param>
    /// <returns>Mapped AzureStorageConnectionSettingsDto</returns>
    public AzureStorageConnectionSettingsDto Map(ConnectionDetailsAzureStorageModel source)
    {
        // Field names differ between the stored model and the DTO: AccountName becomes
        // StorageAccountName and AccountKey becomes StorageAccountKey. The rest keep their names.
        // The account key is copied as it is into the DTO sent back to the client.
        return new AzureStorageConnectionSettingsDto
        {
            DomainName = source.DomainName,
            StorageAccountName = source.AccountName,
            StorageAccountKey = source.AccountKey,
            AzureEnvironment = source.AzureEnvironment,
            ContainerName = source.ContainerName
        };
    }
}
