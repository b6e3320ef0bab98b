/*
 * Holds the settings an export reads: item limits per batch and per multi-url job, the list and
 * site location, the scan mode, the Google shared drive flag and the SharePoint user context.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IMigrationExportConfiguration
{
    int MaxItemsPerBatch { get; set; }
    int MaxItemsMultiUrl { get; set; }
    string ListUrl { get; set; }
    string SiteUrl { get; }
    Guid ListId { get; }
    bool IsEnvironmentScan { get; set; }
    /// <summary>
    /// This is a settable delegate, so each caller supplies its own per-item report handling.
    /// </summary>
    ProcessReportItemDelegate ProcessItem { get; set; }
    SharePointScanProcessUserContext SharePointUserContext { get; set; }
    bool IsGoogleSharedDrive { get; set; }
    string AbsolutePath { get; }
}
