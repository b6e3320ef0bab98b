/*
 * Builds the PST archive settings parameter object from the settings DTO received by the API,
 * copying each of its nine values under the same name. It is the inbound counterpart of the
 * details-to-DTO mapping. A field added to the DTO reaches the parameters only when it is also
 * assigned here, and a null source throws NullReferenceException.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers
{
    public class PstArchiveConnectionSettingsToParamsMapper : IMappingService<PstArchiveConnectionSettingsDto, PstArchiveSettingsParams>
    {
        public PstArchiveSettingsParams Map(PstArchiveConnectionSettingsDto source)
        {
            var entity = new PstArchiveSettingsParams
            {
                ArchiveLabel = source.ArchiveLabel,
                PstSpecialFolderNames = source.PstSpecialFolderNames,
                ArchiveLabelMethod = source.ArchiveLabelMethod,
                ExcludedItemClasses = source.ExcludedItemClasses,
                PstEncoding = source.PstEncoding,
                AutoGenerateMissingMessageIds = source.AutoGenerateMissingMessageIds,
                AllowDuplicateMessages = source.AllowDuplicateMessages,
                IncludeFoldersWithMissingContainerIds = source.IncludeFoldersWithMissingContainerIds,
                MigrateDrafts = source.MigrateDrafts
            };

            return entity;
        }

    }
}
