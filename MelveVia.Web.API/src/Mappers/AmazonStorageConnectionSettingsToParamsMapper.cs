/*
 * Copies the five Amazon storage settings from the API DTO into the parameter model used for
 * connections. Each value, the secret key included, is passed through unchanged, with no
 * validation or defaults.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class AmazonStorageConnectionSettingsToParamsMapper : IMappingService<AmazonStorageConnectionSettingsDto, AmazonStorageSettingsParams>
{
    public AmazonStorageSettingsParams Map(AmazonStorageConnectionSettingsDto source)
    {
        return new AmazonStorageSettingsParams
        {
            DomainName = source.DomainName,
            AccessKey = source.AccessKey,
            SecretKey = source.SecretKey,
            BucketName = source.BucketName,
            BucketRegion = source.BucketRegion
        };
    }
}
