using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps ConnectionDetailsBoxModel to BoxConnectionSettingsDto.
///     Used for deserializing Box connection configuration JSON to API DTO format.
/// </summary>
public class BoxConnectionDetailsToDtoMapper 
    : IMappingService<ConnectionDetailsBoxModel, BoxConnectionSettingsDto>
{
    /// <summary>
    ///     Maps ConnectionDetailsBoxModel to BoxConnectionSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source ConnectionDetailsBoxModel</param>
    /// <returns>Mapped BoxConnectionSettingsDto</returns>
    public BoxConnectionSettingsDto Map(ConnectionDetailsBoxModel source)
    {
        // The model's TestUserName and JWTConfigurationFile are renamed here to the DTO's
        // TestUsername and JwtConfigurationFile. A rename on either side only fails at compile
        // time if the property is removed.
        return new BoxConnectionSettingsDto
        {
            AdminEmail = source.AdminEmail,
            TestUsername = source.TestUserName,
            JwtConfigurationFile = source.JWTConfigurationFile
        };
    }
}
