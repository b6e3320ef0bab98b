/*
 * Carries the advanced export settings for a Google Vault source across the web API, with one
 * property per setting. The class-level DomainSettingsMap attribute names the domain type
 * GoogleVaultSettingsExportAdvanced, and each property's attribute names its counterpart there
 * through nameof, so renaming a domain property without updating this class fails to compile. The
 * flag and number properties are nullable value types, so a payload can omit a setting and the DTO
 * keeps it as null rather than false or zero.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.Common;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced))]
public class GoogleVaultExportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.MigrateChats))]
    public bool? MigrateChats { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.ChatsLabel))]
    public string ChatsLabel { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultPollingInterval))]
    public int? GoogleVaultPollingInterval { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultMailSearchTerm))]
    public string GoogleVaultMailSearchTerm { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultChatSearchTerm))]
    public string GoogleVaultChatSearchTerm { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultDriveSearchTerm))]
    public string GoogleVaultDriveSearchTerm { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultConcurrentExportLimit))]
    public int? GoogleVaultConcurrentExportLimit { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultConcurrentDownloadLimit))]
    public int? GoogleVaultConcurrentDownloadLimit { get; set; }

    /// <summary>
    /// The time zone stays a plain string; DropdownOptions with GoogleTimeZone tags it with an
    /// option list type, but nothing in this class checks the value against that list.
    /// </summary>
    [DropdownOptions(DropdownOptionsType.GoogleTimeZone)]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultExportTimeZone))]
    public string GoogleVaultExportTimeZone { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultPreserveMattersOnCompletion))]
    public bool? GoogleVaultPreserveMattersOnCompletion { get; set; }

    /// <summary>
    /// Nothing here initializes this list, so it is null when the payload leaves it out rather than
    /// an empty list.
    /// </summary>
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultSpecialFolderNames))]
    public List<NameValueStringPair> GoogleVaultSpecialFolderNames { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultAutoMessageIds))]
    public bool? GoogleVaultAutoMessageIds { get; set; }

    /// <summary>
    /// JsonStringEnumConverter makes System.Text.Json write this enum as its member name rather
    /// than a number; with its default settings a numeric value is still accepted on read.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultDestinationFolderType))]
    public GoogleVaultArchiveDestinationFolderType? GoogleVaultDestinationFolderType { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultArchiveLabel))]
    public string GoogleVaultArchiveLabel { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.GoogleVaultSettingsExportAdvanced.GoogleVaultMigrateSpam))]
    public bool? GoogleVaultMigrateSpam { get; set; }
}
