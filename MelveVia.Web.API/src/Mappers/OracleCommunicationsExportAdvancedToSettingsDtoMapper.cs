/*
 * Builds the advanced Oracle Communications export settings DTO from the domain model, the
 * opposite of the DTO-to-domain mapper. Every property is copied directly except the special
 * folder names. MappingUtils turns those into name/value pairs using its IMAP special-folder list.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class OracleCommunicationsExportAdvancedToSettingsDtoMapper : IMappingService<
    ObbeNo.Domain.ConfigurationModels.Domain.OracleCommunicationsExportAdvanced, OracleCommunicationsExportAdvancedSettingsDto>
{
    public OracleCommunicationsExportAdvancedToSettingsDtoMapper()
    {
    }

    public OracleCommunicationsExportAdvancedSettingsDto Map(
        OracleCommunicationsExportAdvanced source)
    {
        // Unlike the reverse mapper, this one hands the folder names to MappingUtils even when
        // they are null, so what a null produces depends on that helper. The extra
        // ImapSpecialFolders argument gives the set of folders to convert against, which the
        // reverse call does not take.
        return new OracleCommunicationsExportAdvancedSettingsDto
        {
            StartTls = source.StartTls,
            AuthenticationType = source.AuthenticationType,
            TestName = source.TestName,
            TestPassword = source.TestPassword,
            SpecialFolderNames = MappingUtils.SpecialFolderNamesToNameValuePairValue(source.SpecialFolderNames,
                MappingUtils.ImapSpecialFolders),
            AutoMessageIDs = source.AutoMessageIDs,
            RemoveLabelPrefix = source.RemoveLabelPrefix,
            ReplaceFolderStrings = source.ReplaceFolderStrings,
            ServerConnectTimeout = source.ServerConnectTimeout,
            ServerReadTimeout = source.ServerReadTimeout,
            IgnoreSearchDateRange = source.IgnoreSearchDateRange,
            ContactsRestEndpoint = source.ContactsRestEndpoint,
            ContactsUsername = source.ContactsUsername,
            ContactsPassword = source.ContactsPassword,
            ContactsBatchSize = source.ContactsBatchSize,
            CalendarEndpoint = source.CalendarEndpoint,
            CalendarUsername = source.CalendarUsername,
            CalendarPassword = source.CalendarPassword,
            CalendarExclusions = source.CalendarExclusions
        };
    }
}
