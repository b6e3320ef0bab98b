/*
 * Extends the shared Exchange export settings DTO with Office-specific options. These cover the
 * Exchange version and autodiscovery, Teams channel, planner and direct-migration switches, and
 * Graph paging. They also cover the storage account and SharePoint migration API tuning. Each
 * property names its OfficeExportAdvanced counterpart through nameof, so the link is checked at
 * compile time, and nullable value types let a request omit a setting without it turning into
 * false or zero.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings.Base;
using MelveVia.Web.API.DTO.Response;
using ObbeNo.Domain.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(OfficeExportAdvanced))]
public class OfficeExportAdvancedSettingsDto : BaseExchangeExportAdvancedSettingsDto
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(OfficeExportAdvanced.SelectedExchangeVersion))]
    public ExchangeVersion? SelectedExchangeVersion { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.AutoDiscoveryUrl))]
    public string AutoDiscoveryUrl { get; set; }

    /// <summary>
    /// Unlike the other enum properties in this class, this one carries no JsonStringEnumConverter
    /// attribute, so its JSON form follows whatever serializer options apply instead of a
    /// per-property name conversion.
    /// </summary>
    [DomainSettingsMap(nameof(OfficeExportAdvanced.ExportChannelMessageType))]
    public ExportChatMessage? ExportChannelMessageType { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.ExportTeamsPlanner))]
    public bool? ExportTeamsPlanner { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(OfficeExportAdvanced.TeamsApiLicensingModel))]
    public TeamsApiLicensingModelType? TeamsApiLicensingModel { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.MicrosoftGraphPageSize))]
    public int? MicrosoftGraphPageSize { get; set; }

    // Storage Account

    [DomainSettingsMap(nameof(OfficeExportAdvanced.AccountName))]
    public string AccountName { get; set; }

    [WriteOnlySecret]
    [DomainSettingsMap(nameof(OfficeExportAdvanced.AccountKey))]
    public string? AccountKey { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.SharePointOnlineMigrationApi))]
    public bool? SharePointOnlineMigrationApi { get; set; }

    /// <summary>
    /// Retry count and backoff seconds are independent nullable ints; nothing in this class bounds
    /// them, so zero or negative values are accepted as is.
    /// </summary>
    [DomainSettingsMap(nameof(OfficeExportAdvanced.MigrationApiStorageRetryBackoffSeconds))]
    public int? MigrationApiStorageRetryBackoffSeconds { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.MigrationApiStorageRetryCount))]
    public int? MigrationApiStorageRetryCount { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.SharePointDefaultDocumentLibraryName))]
    public string SharePointDefaultDocumentLibraryName { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.TeamsDirectMigration))]
    public bool? TeamsDirectMigration { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.ExportTeamChannelTabs))]
    public bool? ExportTeamChannelTabs { get; set; }

    [DomainSettingsMap(nameof(OfficeExportAdvanced.FinalizeTeamsDirectMigration))]
    public bool? FinalizeTeamsDirectMigration { get; set; }
}
