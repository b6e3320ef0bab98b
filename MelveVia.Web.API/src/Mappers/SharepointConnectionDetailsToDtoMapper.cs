/*
 * Maps the stored SharePoint connection model into the connection settings DTO returned by the
 * API. Most names change on the way: the SharePointOnPremise prefix is dropped, AdminName becomes
 * AdminDetails, TeamSiteUrl becomes SharepointUrl, TestTeamSite becomes
 * TestSharepointSitePathAndLibraryTitle and SelectedSharePointVersion becomes SharePointVersion.
 * These pairs are the place to check when a field appears empty on one side.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers
{
    public class SharepointConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsSharePointModel, SharepointConnectionSettingsDto>
    {
        public SharepointConnectionSettingsDto Map(ConnectionDetailsSharePointModel source)
        {
            var dto = new SharepointConnectionSettingsDto
            {
                AdminDetails = source.SharePointOnPremiseAdminName,
                AdminPassword = source.SharePointOnPremiseAdminPassword,
                DomainName = source.SharePointOnPremiseDomainName,
                SharePointVersion = source.SelectedSharePointVersion,
                SharepointUrl = source.SharePointOnPremiseTeamSiteUrl,
                TestSharepointSitePathAndLibraryTitle = source.SharePointOnPremiseTestTeamSite,
                MySitesUrl = source.SharePointOnPremiseMySiteUrl,
                TestUsername = source.SharePointOnPremiseTestUserName,
                CentralAdministrationUrl = source.SharePointOnPremiseCentralAdministrationUrl

            };
            return dto;
        }
    }
}
