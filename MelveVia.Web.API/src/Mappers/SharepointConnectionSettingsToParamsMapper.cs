/*
 * Converts the SharePoint connection settings DTO sent to the API into the parameter object,
 * copying all nine values under the same names. These cover admin credentials, domain, version,
 * site and My Sites addresses, the test site and user, and the central administration address. It
 * performs no validation, so empty or null values pass straight through.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers
{
    public class SharepointConnectionSettingsToParamsMapper : IMappingService<SharepointConnectionSettingsDto, SharepointSettingsParams>
    {
        public SharepointSettingsParams Map(SharepointConnectionSettingsDto source)
        {
            var entity = new SharepointSettingsParams
            {
                AdminDetails = source.AdminDetails,
                AdminPassword = source.AdminPassword,
                DomainName = source.DomainName,
                SharePointVersion = source.SharePointVersion,
                SharepointUrl = source.SharepointUrl,
                TestSharepointSitePathAndLibraryTitle = source.TestSharepointSitePathAndLibraryTitle,
                MySitesUrl = source.MySitesUrl,
                TestUsername = source.TestUsername,
                CentralAdministrationUrl = source.CentralAdministrationUrl,
            };
            return entity;
        }
    }
}
