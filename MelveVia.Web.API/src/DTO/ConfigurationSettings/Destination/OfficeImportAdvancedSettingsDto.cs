/*
 * Carries optional advanced import settings for an Office destination, layered on the shared
 * Exchange import settings it inherits. Class and properties are tagged with the domain
 * OfficeImportAdvanced type and, through nameof, the domain member names each property corresponds
 * to, so renaming a domain member changes the tag along with it. Every property is nullable and
 * stays null when the JSON omits it.
 */
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Destination;

/// <summary>
/// Ties the whole DTO to the domain type by typeof, while property-level tags name individual
/// members.
/// </summary>
[DomainSettingsMap(typeof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced))]
public class OfficeImportAdvancedSettingsDto : BaseExchangeImportAdvancedSettingsDto
{
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.SelectedExchangeVersion))]
    public ExchangeVersion? SelectedExchangeVersion { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.AutoDiscoveryUrl))]
    public string? AutoDiscoveryUrl { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.CreateOffice365Group))]
    public bool? CreateOffice365Group { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.RehydrateTeamsPrivateChats))]
    public bool? RehydrateTeamsPrivateChats { get; set; }

    /// <summary>
    /// Unlike the other properties, this enum is read and written as the member's name string
    /// rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.PreviousDocumentVersions))]
    public DocumentVersions? PreviousDocumentVersions { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.PreviousDocumentVersionsEnabled))]
    public bool? PreviousDocumentVersionsEnabled { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.FinalizeTeamsDirectMigration))]
    public bool? FinalizeTeamsDirectMigration { get; set; }

    [DomainSettingsMap(nameof(ObbeNo.Domain.ConfigurationModels.Domain.OfficeImportAdvanced.ExportTeamChannelTabs))]
    public bool? ExportTeamChannelTabs { get; set; }
}
