/*
 * Holds the advanced export settings for an IMAP source, and each property is tied by nameof to
 * the matching member of the ImapExportAdvanced domain type. Flags and numbers are nullable, so an
 * omitted field stays null instead of becoming false or zero. The authentication choice is
 * exchanged in JSON as an enum member name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(ImapExportAdvanced))]
public class ImapExportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(ImapExportAdvanced.StartTls))]
    public bool? StartTls { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ImapExportAdvanced.AuthenticationType))]
    public ImapAuthentication? AuthenticationType { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.TestName))]
    public string TestName { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(ImapExportAdvanced.TestPassword))]
    public string? TestPassword { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.SpecialFolderNames))]
    public List<NameValueStringPair> SpecialFolderNames { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.AutoMessageIDs))]
    public bool? AutoMessageIDs { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.RemoveLabelPrefix))]
    public string RemoveLabelPrefix { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.ReplaceFolderStrings))]
    public List<NameValueStringPair> ReplaceFolderStrings { get; set; }

    /// <summary>
    /// The two timeouts are plain integers with no unit or range enforced in this class, so any
    /// int, including zero or a negative value, is accepted as is.
    /// </summary>
    [DomainSettingsMap(nameof(ImapExportAdvanced.ServerConnectTimeout))]
    public int? ServerConnectTimeout { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.ServerReadTimeout))]
    public int? ServerReadTimeout { get; set; }

    [DomainSettingsMap(nameof(ImapExportAdvanced.IgnoreSearchDateRange))]
    public bool? IgnoreSearchDateRange { get; set; }
}
