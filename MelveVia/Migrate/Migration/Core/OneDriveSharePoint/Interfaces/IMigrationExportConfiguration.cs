/*
 * Carries the settings of one export pass: batch and multi-URL limits, list and site addresses, an
 * environment-scan flag, the per-item report callback with its user context, and a Google shared
 * drive flag.
 */
using System;

using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IMigrationExportConfiguration
    {
        int MaxItemsPerBatch { get; set; }
        int MaxItemsMultiUrl { get; set; }
        string ListUrl { get; set; }
        string SiteUrl { get; }
        Guid ListId { get; }
        bool IsEnvironmentScan { get; set; }
        Delegates.ProcessReportItemDelegate ProcessItem { get; set; }
        SharePointScanProcessUserContext SharePointUserContext { get; set; }
        bool IsGoogleSharedDrive { get; set; }
        string AbsolutePath { get; }
    }
}
