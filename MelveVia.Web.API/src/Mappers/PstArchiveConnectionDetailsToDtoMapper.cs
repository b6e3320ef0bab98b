/*
 * Turns a stored PST archive connection model into the connection settings DTO returned by the
 * API, copying nine values one to one. Several pairs differ in name: PstArchiveNaming becomes
 * ArchiveLabelMethod, PstExcludedItemTypes becomes ExcludedItemClasses and PstAllowDrafts becomes
 * MigrateDrafts. Renaming either side therefore means updating this mapping.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers
{
    public class PstArchiveConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsPstArchiveModel, PstArchiveConnectionSettingsDto>
    {
        public PstArchiveConnectionSettingsDto Map(ConnectionDetailsPstArchiveModel source)
        {
            var dto = new PstArchiveConnectionSettingsDto
            {
                ArchiveLabel = source.PstArchiveLabel,
                PstSpecialFolderNames = source.PstSpecialFolderNames,
                ArchiveLabelMethod = source.PstArchiveNaming,
                ExcludedItemClasses = source.PstExcludedItemTypes,
                PstEncoding = source.PstEncoding,
                AutoGenerateMissingMessageIds = source.PstAutoGenMissingMessageIds,
                AllowDuplicateMessages = source.PstAllowDuplicateMessages,
                IncludeFoldersWithMissingContainerIds = source.PstIncludeFolderWithMissingContainerClass,
                MigrateDrafts = source.PstAllowDrafts
            };
            return dto;
        }
    }
}
