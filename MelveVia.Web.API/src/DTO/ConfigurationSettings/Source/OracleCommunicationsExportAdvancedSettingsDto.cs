/*
 * Carries the advanced export options for an Oracle Communications source as a request body, with
 * each property tied by DomainSettingsMap to the same-named member of
 * OracleCommunicationsExportAdvanced. The class-level attribute names that domain type, and nameof
 * keeps every property link checked at compile time, so renaming a domain member breaks the build
 * here instead of quietly dropping a setting. Every property is nullable, so a client may send any
 * subset and System.Text.Json leaves the absent ones null.
 */
using System.Text.Json.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(OracleCommunicationsExportAdvanced))]
public class OracleCommunicationsExportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.StartTls))]
    public bool? StartTls { get; set; } 

    /// <summary>
    /// JsonStringEnumConverter makes the enum travel as its member name in JSON rather than as a
    /// number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.AuthenticationType))]
    public ImapAuthentication? AuthenticationType { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.TestName))]
    public string? TestName { get; set; }

    /// <summary>
    /// Each of the three password properties carries WriteOnlySecret in addition to its mapping,
    /// and any new credential field added here should do the same.
    /// </summary>
    [WriteOnlySecret]
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.TestPassword))]
    public string? TestPassword { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.SpecialFolderNames))]
    public List<NameValueStringPair>? SpecialFolderNames { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.AutoMessageIDs))]
    public bool? AutoMessageIDs { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.RemoveLabelPrefix))]
    public string? RemoveLabelPrefix { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ReplaceFolderStrings))]
    public List<NameValueStringPair>? ReplaceFolderStrings { get; set; }

    /// <summary>
    /// Both timeouts are plain integers, and this class checks neither a bound nor a unit for them.
    /// </summary>
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ServerConnectTimeout))]
    public int? ServerConnectTimeout { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ServerReadTimeout))]
    public int? ServerReadTimeout { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.IgnoreSearchDateRange))]
    public bool? IgnoreSearchDateRange { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ContactsRestEndpoint))]
    public string? ContactsRestEndpoint { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ContactsUsername))]
    public string? ContactsUsername { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ContactsPassword))]
    public string? ContactsPassword { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.ContactsBatchSize))]
    public int? ContactsBatchSize { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.CalendarEndpoint))]
    public string? CalendarEndpoint { get; set; }

    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.CalendarUsername))]
    public string? CalendarUsername { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.CalendarPassword))]
    public string? CalendarPassword { get; set; }

    /// <summary>
    /// Unlike the pair lists above, the exclusions are bare strings with no name part.
    /// </summary>
    [DomainSettingsMap(nameof(OracleCommunicationsExportAdvanced.CalendarExclusions))]
    public List<string>? CalendarExclusions { get; set; }
}
