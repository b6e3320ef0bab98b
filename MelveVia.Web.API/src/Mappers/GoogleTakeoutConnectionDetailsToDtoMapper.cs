/*
 * Copies a stored Google Takeout connection model into its settings DTO field by field. The bucket
 * name and TakeoutPrefix come across alongside the shared Google credential fields.
 */
using ObbeNo.Domain.ConfigurationModels.Connections;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Mappers;

public class GoogleTakeoutConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsGoogleTakeoutModel, GoogleTakeoutConnectionSettingsDto>
{
    public GoogleTakeoutConnectionSettingsDto Map(ConnectionDetailsGoogleTakeoutModel source)
    {
        // No value is altered or checked, so a null TakeoutPrefix stays null. A null source throws
        // NullReferenceException on the first read.
        return new GoogleTakeoutConnectionSettingsDto()
        {
            DomainName = source.DomainName,
            PrivateKeyPath = source.PrivateKeyPath,
            JsonKeyPath = source.JsonKeyPath,
            GoogleAuthenticationMethod = source.GoogleAuthenticationMethod,
            ServiceAccountEmailAddress = source.ServiceAccountEmailAddress,
            BucketName = source.BucketName,
            TakeoutPrefix = source.TakeoutPrefix
        };
    }
}
