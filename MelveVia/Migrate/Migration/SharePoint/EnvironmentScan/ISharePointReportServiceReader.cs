/*
 * Extends the OneDrive reader contract with two operations: processing a library's files and
 * folders report through a ProcessReportItemDelegate with a scan user context, and fetching site
 * details for a site URL.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;

namespace MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

public interface ISharePointReportServiceReader : Microsoft.Interfaces.IOneDriveServiceReader
{
    void ProcessFilesFoldersReport(InternalSharePointList library, ProcessReportItemDelegate processItem,  SharePointScanProcessUserContext sharePointScanProcessUserContext);

    SharePointSiteDetail GetSiteDetails(string siteUrl);
}
