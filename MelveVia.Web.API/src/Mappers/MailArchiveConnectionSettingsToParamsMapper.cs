/*
 * Turns the mail-archive connection settings DTO into the MailArchiveSettingsParams parameter
 * model. Each of the five properties has the same name on both sides and is copied directly,
 * without any conversion, validation or default values.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class MailArchiveConnectionSettingsToParamsMapper : IMappingService<MailArchiveConnectionSettingsDto, MailArchiveSettingsParams>
{
    public MailArchiveSettingsParams Map(MailArchiveConnectionSettingsDto source)
    {
        return new MailArchiveSettingsParams
        {
            ArchiveLabelMethod = source.ArchiveLabelMethod,
            ArchiveLabel = source.ArchiveLabel,
            MailArchiveFormatType = source.MailArchiveFormatType,
            SpecialFolderNames = source.SpecialFolderNames,
            AutoGenerateMissingMessageIds = source.AutoGenerateMissingMessageIds,
        };
    }
}
