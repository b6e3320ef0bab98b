/*
 * Builds Google Cloud Storage connection parameters from the settings DTO. It reuses the base
 * mapper for the shared Google fields and then adds the bucket name.
 */
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class GoogleCloudConnectionSettingsToParamsMapper : GoogleConnectionsSettingsToParamsMapperBase<GoogleCloudConnectionSettingsDto, GoogleCloudSettingsParams>
{
    public override GoogleCloudSettingsParams Map(GoogleCloudConnectionSettingsDto source)
    {
        var googleSettings = base.Map(source);
        // Set after base.Map, because the base copies only the four credential fields.
        googleSettings.BucketName = source.BucketName;

        return googleSettings;
    }
}
