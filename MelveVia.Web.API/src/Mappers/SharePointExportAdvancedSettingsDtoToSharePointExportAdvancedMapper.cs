/*
 * Converts the SharePoint export advanced settings DTO into the domain object by assigning five
 * on-premise values under identical names. These are sharing type, batch size, retry count,
 * timeout and document library base template. No range checks or defaults are applied here, so a
 * zero or negative batch size or timeout is passed on unchanged.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers
{
    public class SharePointExportAdvancedSettingsDtoToSharePointExportAdvancedMapper : IMappingService<SharePointExportAdvancedSettingsDto, SharePointExportAdvanced>
    {
        public SharePointExportAdvanced Map(SharePointExportAdvancedSettingsDto source)
        {
            var entity = new SharePointExportAdvanced
            {
                SharePointOnPremiseDocumentSharingType = source.SharePointOnPremiseDocumentSharingType,
                SharePointOnPremiseBatchSize = source.SharePointOnPremiseBatchSize,
                SharePointOnPremiseRetryCount = source.SharePointOnPremiseRetryCount,
                SharePointOnPremiseTimeout = source.SharePointOnPremiseTimeout,
                SharePointOnPremiseDocumentLibraryBaseTemplate = source.SharePointOnPremiseDocumentLibraryBaseTemplate
            };


            return entity;
        }
    }
}
