using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps ConnectionDetailsDropboxModel to DropboxConnectionSettingsDto.
///     Used for deserializing Dropbox connection configuration JSON to API DTO format.
/// </summary>
public class DropboxConnectionDetailsToDtoMapper 
    : IMappingService<ConnectionDetailsDropboxModel, DropboxConnectionSettingsDto>
{
    /// <summary>
    ///     Maps ConnectionDetailsDropboxModel to DropboxConnectionSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source ConnectionDetailsDropboxModel</param>
    /// <returns>Mapped DropboxConnectionSettingsDto</returns>
    public DropboxConnectionSettingsDto Map(ConnectionDetailsDropboxModel source)
    {
        // The model's AdminEmail is exposed as TeamAdminEmailAddress in the DTO. The
        // AuthorisationCode is copied as it is into the DTO sent back to the client.
        return new DropboxConnectionSettingsDto
        {
            TeamAdminEmailAddress = source.AdminEmail,
            TestUserName = source.TestUserName,
            AuthorisationCode = source.AuthorisationCode
        };
    }
}
