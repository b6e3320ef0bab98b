/*
 * Produces Microsoft365SettingsParams from the Microsoft 365 settings DTO. The base mapper copies
 * the shared account, endpoint and credential fields. This override then copies the SharePoint
 * URLs, the hybrid flag and the group email, which only this DTO/params pair handles.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class Microsoft365ConnectionSettingsToParamsMapper : Microsoft365ConnectionSettingsToParamsMapperBase<Microsoft365ConnectionSettingsDto, Microsoft365SettingsParams>
{
    public override Microsoft365SettingsParams Map(Microsoft365ConnectionSettingsDto source)
    {
        var result = base.Map(source);

        result.SharePointAdminUrl = source.SharePointAdminUrl;
        result.HybridEnvironment = source.HybridEnvironment;
        result.TeamSitesUrl = source.TeamSitesUrl;
        result.MySitesUrl = source.MySitesUrl;
        result.TestMicrosoft365GroupEmail = source.TestMicrosoft365GroupEmail;

        return result;
    }
}
