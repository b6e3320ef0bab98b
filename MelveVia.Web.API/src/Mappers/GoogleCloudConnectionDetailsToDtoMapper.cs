/*
 * Copies a stored Google Cloud Storage connection model into the connection settings DTO, field by
 * field, with no changes.
 */
using ObbeNo.Domain.ConfigurationModels.Connections;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Mappers;

public class GoogleCloudConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsGoogleCloudStorageModel, GoogleCloudConnectionSettingsDto>
{
    public GoogleCloudConnectionSettingsDto Map(ConnectionDetailsGoogleCloudStorageModel source)
    {
        // ServiceAccountEmailAddress and BucketName are included alongside the shared Google
        // credential fields. A null source throws NullReferenceException at the first read.
        return new GoogleCloudConnectionSettingsDto()
        {
            DomainName = source.DomainName,
            PrivateKeyPath = source.PrivateKeyPath,
            JsonKeyPath = source.JsonKeyPath,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = source.ServiceAccountEmailAddress,
            BucketName = source.BucketName,
        };
    }
}
