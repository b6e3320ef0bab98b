using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;
using IOneDriveServiceReader = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveServiceReader;

/// <summary>
/// Represents a service reader for SharePoint OneDrive Exchange operations, specialized for SharePoint environment scanning and report generation.
/// </summary>
internal sealed class SharePointReportReader : OneDriveServiceReader, ISharePointReportServiceReader, IOneDriveServiceReader
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointReportReader"/> class.
    /// </summary>
    /// <param name="configuration">The configuration settings for the SharePoint environment scan.</param>
    /// <param name="libStoragePath">The library storage path.</param>
    /// <param name="metadataPath">The metadata storage path.</param>
    /// <param name="sharePointAdminService">The SharePoint administration service.</param>
    public SharePointReportReader(Configuration configuration, string libStoragePath, string metadataPath, ISharePointAdminService sharePointAdminService) : base(
        configuration,
        sharePointAdminService,
        configuration.ExchangeWsAdminNameExport,
        configuration.ExchangeWsDomainNameExport,
        configuration.SharePointAdminUrlExport,
        false, libStoragePath, metadataPath
    )
    {
    }

    /// <summary>
    /// Processes files and folders for a specified SharePoint list, generating a report and invoking the provided delegate.
    /// </summary>
    /// <param name="sharepointsitelist">The SharePoint list to process.</param>
    /// <param name="fx">The delegate to process report items.</param>
    /// <param name="analyzedList">The list of analyzed SharePoint scan entities.</param>
    public void ProcessFilesFoldersReport(InternalSharePointList sharepointsitelist, ProcessReportItemDelegate fx, SharePointScanProcessUserContext analyzedList)
    {
        // Goes straight to the base report routine, which hands each item to fx and records the
        // results in analyzedList.
        GetFilesFoldersReport(sharepointsitelist, fx, analyzedList);
    }

    /// <summary>
    /// Gets the site details for the specified site detail URL.
    /// </summary>
    /// <param name="siteDetailUrl">The site detail URL.</param>
    /// <returns>A <see cref="SharePointSiteDetail"/> containing site details.</returns>
    public SharePointSiteDetail GetSiteDetails(string siteDetailUrl)
    {
        // Starts the site admin and title lookup with a retry count of 0.
        return GetSiteAdminsSiteTitle(siteDetailUrl, 0);
    }
}
