/*
 * Builds the SharePoint export advanced settings DTO from the domain object, mirroring the
 * DTO-to-domain mapping field for field over the same five on-premise properties. The two mappers
 * are kept in step by hand. Each property must appear in both for a value saved through the API to
 * come back when the settings are read.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    public class SharePointExportAdvancedToSettingsDtoMapper : IMappingService<SharePointExportAdvanced, SharePointExportAdvancedSettingsDto>
    {
        public SharePointExportAdvancedSettingsDto Map(SharePointExportAdvanced source)
        {
            var dto = new SharePointExportAdvancedSettingsDto
            {
                SharePointOnPremiseDocumentSharingType = source.SharePointOnPremiseDocumentSharingType,
                SharePointOnPremiseBatchSize = source.SharePointOnPremiseBatchSize,
                SharePointOnPremiseRetryCount = source.SharePointOnPremiseRetryCount,
                SharePointOnPremiseTimeout = source.SharePointOnPremiseTimeout,
                SharePointOnPremiseDocumentLibraryBaseTemplate = source.SharePointOnPremiseDocumentLibraryBaseTemplate
            };

            return dto;
        }
    }
}
