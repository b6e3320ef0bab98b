/*
 * Produces the Microsoft 365 connection settings DTO from the Office connection details model. The
 * base mapper fills in the shared account, endpoint and Graph credential fields first. This
 * override then adds the SharePoint URLs, the hybrid flag and the group email, none of which the
 * base sets.
 */
using ObbeNo.Domain.ConfigurationModels.Connections;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Mappers;

public class Microsoft365ConnectionDetailsToDtoMapper : Microsoft365ConnectionDetailsToDtoMapperBase<ConnectionDetailsOfficeModel, Microsoft365ConnectionSettingsDto>
{
    public override Microsoft365ConnectionSettingsDto Map(ConnectionDetailsOfficeModel source)
    {
        var result = base.Map(source);
    
        result.SharePointAdminUrl = source.SharePointAdminUrl;
        result.HybridEnvironment = source.SharePointHybrid;
        result.TeamSitesUrl = source.SharePointTeamSiteUrl;
        result.MySitesUrl = source.SharePointMySitesUrl;
        result.TestMicrosoft365GroupEmail = source.Office365GroupEmail;

        return result;
    }
}
