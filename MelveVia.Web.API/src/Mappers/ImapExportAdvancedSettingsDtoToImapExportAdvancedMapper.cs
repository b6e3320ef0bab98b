/*
 * Converts an IMAP export advanced-settings DTO into the domain ImapExportAdvanced object, copying
 * the connection, test-account, folder and timeout settings field by field. SpecialFolderNames is
 * the only field that is transformed, using a MappingUtils helper; all other values, including the
 * test password, are assigned unchanged.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class ImapExportAdvancedSettingsDtoToImapExportAdvancedMapper : IMappingService<ImapExportAdvancedSettingsDto, ImapExportAdvanced>
{
    public ImapExportAdvanced Map(ImapExportAdvancedSettingsDto source)
    {
        return new ImapExportAdvanced
        {
            StartTls = source.StartTls,
            AuthenticationType = source.AuthenticationType,
            TestName = source.TestName,
            TestPassword = source.TestPassword,
            SpecialFolderNames = source.SpecialFolderNames != null
                ? MappingUtils.NameValuePairValueToSpecialFolderNames(source.SpecialFolderNames) : null,
            AutoMessageIDs = source.AutoMessageIDs,
            IgnoreSearchDateRange = source.IgnoreSearchDateRange,
            RemoveLabelPrefix = source.RemoveLabelPrefix,
            ReplaceFolderStrings = source.ReplaceFolderStrings,
            ServerConnectTimeout = source.ServerConnectTimeout,
            ServerReadTimeout = source.ServerReadTimeout,
        };
    }
}
