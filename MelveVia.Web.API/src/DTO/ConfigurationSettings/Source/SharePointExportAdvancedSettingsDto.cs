/*
 * Holds advanced export settings for on-premises SharePoint: the document sharing type, exchanged
 * in JSON as an enum member name, plus batch size, retry count, timeout and a list of document
 * library base template names. Each property maps by nameof to SharePointExportAdvanced, and the
 * nullable ints keep an omitted number as null.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using ObbeNo.Domain.ConfigurationModels.Domain;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.ConfigurationSettings.Source;

[DomainSettingsMap(typeof(SharePointExportAdvanced))]
public class SharePointExportAdvancedSettingsDto
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    [DomainSettingsMap(nameof(SharePointExportAdvanced.SharePointOnPremiseDocumentSharingType))]
    public DocumentEmailSharingType? SharePointOnPremiseDocumentSharingType { get; set; }

    [DomainSettingsMap(nameof(SharePointExportAdvanced.SharePointOnPremiseBatchSize))]
    public int? SharePointOnPremiseBatchSize { get; set; }

    [DomainSettingsMap(nameof(SharePointExportAdvanced.SharePointOnPremiseRetryCount))]
    public int? SharePointOnPremiseRetryCount { get; set; }

    [DomainSettingsMap(nameof(SharePointExportAdvanced.SharePointOnPremiseTimeout))]
    public int? SharePointOnPremiseTimeout { get; set; }

    [DomainSettingsMap(nameof(SharePointExportAdvanced.SharePointOnPremiseDocumentLibraryBaseTemplate))]
    public List<string> SharePointOnPremiseDocumentLibraryBaseTemplate { get; set; }
}
