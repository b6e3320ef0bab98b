/*
 * Copies the stored Amazon storage connection details field by field into the API settings DTO.
 * The secret key is included unchanged, and a null source throws NullReferenceException.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

public class AmazonStorageConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsAmazonStorageModel, AmazonStorageConnectionSettingsDto>
{
    public AmazonStorageConnectionSettingsDto Map(ConnectionDetailsAmazonStorageModel source)
    {
        return new AmazonStorageConnectionSettingsDto
        {
            DomainName = source.DomainName,
            AccessKey = source.AccessKey,
            SecretKey = source.SecretKey,
            BucketName = source.BucketName,
            BucketRegion = source.BucketRegion
        };
    }
}
