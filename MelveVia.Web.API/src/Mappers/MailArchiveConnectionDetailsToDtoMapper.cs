/*
 * Builds the mail-archive connection settings DTO from the stored connection details model by
 * copying five values. Three of them are renamed on the way: DestinationFolderType becomes
 * ArchiveLabelMethod, FormatType becomes MailArchiveFormatType, and AutoMessageIds becomes
 * AutoGenerateMissingMessageIds.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

public class MailArchiveConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsMailArchiveModel, MailArchiveConnectionSettingsDto>
{
    public MailArchiveConnectionSettingsDto Map(ConnectionDetailsMailArchiveModel source)
    {
        return new MailArchiveConnectionSettingsDto
        {
            ArchiveLabelMethod = source.DestinationFolderType,
            ArchiveLabel = source.ArchiveLabel,
            MailArchiveFormatType = source.FormatType,
            SpecialFolderNames = source.SpecialFolderNames,
            AutoGenerateMissingMessageIds = source.AutoMessageIds,
        };
    }
}
