/*
 * Converts the domain ImapExportAdvanced object back into its settings DTO, the reverse of the
 * DTO-to-domain mapper, copying each setting field by field. SpecialFolderNames is the only field
 * that is transformed.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class ImapExportAdvancedToSettingsDtoMapper : IMappingService<ImapExportAdvanced, ImapExportAdvancedSettingsDto>
{
    public ImapExportAdvancedSettingsDto Map(ImapExportAdvanced source)
    {
        return new ImapExportAdvancedSettingsDto
        {
            StartTls = source.StartTls,
            AuthenticationType = source.AuthenticationType,
            TestName = source.TestName,
            TestPassword = source.TestPassword,
            SpecialFolderNames = source.SpecialFolderNames != null
                ? MappingUtils.SpecialFolderNamesToNameValuePairValue(source.SpecialFolderNames,
                    MappingUtils.ImapSpecialFolders)
                : null,
            AutoMessageIDs = source.AutoMessageIDs,
            IgnoreSearchDateRange = source.IgnoreSearchDateRange,
            RemoveLabelPrefix = source.RemoveLabelPrefix,
            ReplaceFolderStrings = source.ReplaceFolderStrings,
            ServerConnectTimeout = source.ServerConnectTimeout,
            ServerReadTimeout = source.ServerReadTimeout,
        };
    }
}
