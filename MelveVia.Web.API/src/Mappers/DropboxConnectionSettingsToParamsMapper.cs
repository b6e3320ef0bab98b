using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps DropboxConnectionSettingsDto to DropboxSettingsParams.
///     Used for passing Dropbox connection configuration to jobs.
/// </summary>
public class DropboxConnectionSettingsToParamsMapper
    : IMappingService<DropboxConnectionSettingsDto, DropboxSettingsParams>
{
    /// <summary>
    ///     Maps DropboxConnectionSettingsDto to DropboxSettingsParams.
    ///     Used for passing Dropbox connection configuration to jobs.
    /// </summary>
    /// <param name="source">Source DropboxConnectionSettingsDto</param>
    /// <returns>Mapped DropboxSettingsParams</returns>
    public DropboxSettingsParams Map(DropboxConnectionSettingsDto source)
    {
        // This copies the Dropbox fields straight through under the same names. A missing
        // authorisation code or admin address reaches the job unchecked.
        return new DropboxSettingsParams
        {
            TeamAdminEmailAddress = source.TeamAdminEmailAddress,
            TestUserName = source.TestUserName,
            AuthorisationCode = source.AuthorisationCode
        };
    }
}
