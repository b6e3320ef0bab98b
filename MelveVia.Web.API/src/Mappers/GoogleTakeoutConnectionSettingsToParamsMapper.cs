/*
 * Builds Google Takeout connection parameters from the settings DTO. The base mapper fills the
 * shared credential fields, then BucketName and TakeoutPrefix are added.
 */
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class GoogleTakeoutConnectionSettingsToParamsMapper : GoogleConnectionsSettingsToParamsMapperBase<GoogleTakeoutConnectionSettingsDto, GoogleTakeoutSettingsParams>
{
    public override GoogleTakeoutSettingsParams Map(GoogleTakeoutConnectionSettingsDto source)
    {
        // base.Map must run first, because it creates the object that these two fields are set on.
        var googleSettings = base.Map(source);
        googleSettings.BucketName = source.BucketName;
        googleSettings.TakeoutPrefix = source.TakeoutPrefix;

        return googleSettings;
    }
}
