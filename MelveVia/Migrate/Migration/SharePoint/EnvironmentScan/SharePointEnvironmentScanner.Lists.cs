using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Export;

namespace MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

/// <summary>
/// The per-site half of the scanner: the libraries of one site, each item of each library
/// through the report row, and the handling of a failure that ends the site's scan.
/// </summary>
public partial class SharePointEnvironmentScanner
{
    /// <summary>
    /// Sets the reader up for the site, records each library and scans its items, and writes the
    /// site's report row.
    /// </summary>
    private void ProcessList(SharePointItemContext itemContext, ISharePointReportServiceReader reader)
    {
        var isMailboxMigration = Enum.TryParse<UserType>(itemContext.Item.ImportType, out var importType) && importType == UserType.UserMailbox;
        var isSite = IsOneDriveExportType(itemContext.Item.ExportType);
        var context = new SharePointScanProcessUserContext(itemContext, Options?.ReportOnFilePermissions ?? false) { IsTeamSite = isSite };

        reader.SetUp(isSite, BuildOneDriveConfig(itemContext, isMailboxMigration), true);
        var siteDetails = reader.GetSiteDetails(itemContext.SiteUrl);
        context.SiteTitle = siteDetails?.Title;
        context.TotalSiteCollectionAdministrators = siteDetails?.CollectionAdministrators?.Count ?? 0;
        AddTeamSiteToUserid(context);

        if (context.ReportOnFilePermissions)
        {
            _sharePointPermissionCache ??= new SharePointPermissionCache(_configuration, context.ExportName);
        }

        reader.GetSiteLists();
        foreach (var library in reader.LibraryLists ?? new List<InternalSharePointList>())
        {
            InitDbUserRow(library, context, context.TotalSiteCollectionAdministrators);
            reader.ProcessFilesFoldersReport(library, CreateReportRow, context);
        }

        CheckMigrationLimits(context);
        // A failure above ends in HandleGlobalException, which writes the site's failed row.
        context.ScanStatus = context.IsZeroItems
            ? ScanProcessUserContextBase.ScanProcessStatus.ZeroItems
            : ScanProcessUserContextBase.ScanProcessStatus.Success;
        _htmlReportWriter.WriteSingleUserFileReportRow(context);
    }

    /// <summary>
    /// Records a failure that ended the scan of a site as a user-level error; the failed user row
    /// is written only when asked, so a site gets one row.
    /// </summary>
    private void HandleGlobalException(Exception exception, ItemToScan item, bool writeReportRow)
    {
        _logger.Error(exception, "SharePoint scan of {ExportUserName} failed", item.ExportUserName);
        AddError(item.ExportUserName, $"{UiStrings.GlobalExceptionOccurred} {item.ExportUserName}. {exception.GetFlattenedMessage()}", true);
        if (writeReportRow)
        {
            WriteFailedUserRow(item);
        }
    }
}
