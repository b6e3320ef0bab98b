/*
 * Builds the domain model for advanced Oracle Communications export settings from its DTO. Every
 * property is copied directly except the special folder names. Those come as name/value pairs and
 * are converted by MappingUtils. This mapper is the reverse of
 * OracleCommunicationsExportAdvancedToSettingsDtoMapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.ConfigurationSettings.Source;
using MelveVia.Web.API.Mappers.Utils;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.Mappers;

public class
    OracleCommunicationsExportAdvancedSettingsDtoToOracleCommunicationsExportAdvancedMapper : IMappingService<
    OracleCommunicationsExportAdvancedSettingsDto, OracleCommunicationsExportAdvanced>
{
    public OracleCommunicationsExportAdvancedSettingsDtoToOracleCommunicationsExportAdvancedMapper()
    {
    }

    public OracleCommunicationsExportAdvanced Map(
        OracleCommunicationsExportAdvancedSettingsDto source)
    {
        // MappingUtils is called for the folder names only when they are present; when they are
        // null, the domain field stays null. Connection values such as the timeouts, the contacts
        // batch size and the calendar exclusions, and the test, contacts and calendar credentials,
        // are copied as they are, with no range or format checks.
        return new OracleCommunicationsExportAdvanced
        {
            StartTls = source.StartTls,
            AuthenticationType = source.AuthenticationType,
            TestName = source.TestName,
            TestPassword = source.TestPassword,
            SpecialFolderNames = source.SpecialFolderNames != null
                ? MappingUtils.NameValuePairValueToSpecialFolderNames(source.SpecialFolderNames)
                : null,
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
