using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps BoxConnectionSettingsDto to BoxSettingsParams.
///     Used for passing Box connection configuration to jobs.
/// </summary>
public class BoxConnectionSettingsToParamsMapper
    : IMappingService<BoxConnectionSettingsDto, BoxSettingsParams>
{
    /// <summary>
    ///     Maps BoxConnectionSettingsDto to BoxSettingsParams.
    ///     Used for passing Box connection configuration to jobs.
    /// </summary>
    /// <param name="source">Source BoxConnectionSettingsDto</param>
    /// <returns>Mapped BoxSettingsParams</returns>
    public BoxSettingsParams Map(BoxConnectionSettingsDto source)
    {
        // This copies the Box settings straight to the job parameters with the same names. Nothing
        // checks that AdminEmail or the JWT configuration is present.
        return new BoxSettingsParams
        {
            AdminEmail = source.AdminEmail,
            TestUsername = source.TestUsername,
            JwtConfigurationFile = source.JwtConfigurationFile
        };
    }
}
