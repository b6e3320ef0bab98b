using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Box.Interface;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;

namespace MelveVia.Migrate.Migration.Box;

/// <summary>
/// The per-user half of the scanner: the scan of one export from its start folder, and the
/// handling of a failure that ends it.
/// </summary>
public partial class BoxEnvironmentScanner
{
    /// <summary>
    /// Scans the export's folder (the whole account when none is given) and writes the user's
    /// report row, with the status the scan ended in.
    /// </summary>
    private void ProcessSingleUserScan(IBoxServiceReader boxReader, ItemToScan export)
    {
        var startFolderId = string.IsNullOrEmpty(export.Folder) ? BoxFolder.RootFolderId : export.Folder;
        var startFolder = boxReader.GetFolderInformationFull(startFolderId);
        if (startFolder == null)
        {
            throw new BoxException($"Unable to locate folder with ID: {startFolderId}");
        }

        _rootFolderCache[export.ExportUserName] = startFolderId == BoxFolder.RootFolderId ? string.Empty : startFolder.Name;
        var userContext = new ScanProcessUserContextBase(export.ExportUserName, export.ImportUserName, _rootFolderCache[export.ExportUserName], export.ImportType)
        {
            FolderToScanPathDeep = ExtractPathDeep(startFolder.BuiltPath)
        };

        try
        {
            ScanUserFolder(boxReader, startFolder, userContext);
            _statistics.Entity.TotalPermissionCount += userContext.TotalPermissionCount;
            CheckMigrationLimits(userContext);
        }
        finally
        {
            if (userContext.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Failed)
            {
                userContext.ScanStatus = userContext.IsZeroItems
                    ? ScanProcessUserContextBase.ScanProcessStatus.ZeroItems
                    : ScanProcessUserContextBase.ScanProcessStatus.Success;
            }

            _htmlReportWriter.WriteSingleUserFileReportRow(userContext);
        }
    }

    /// <summary>
    /// Records a failure that ended the scan of an export as a user-level error; the failed user
    /// row is written only when asked, so an export gets one row.
    /// </summary>
    private void HandleGlobalException(Exception exception, ItemToScan export, bool writeReportRow)
    {
        _logger.Error(exception, "Scan of {ExportUserName} failed", export.ExportUserName);
        AddError(export.ExportUserName, exception.Message, true);
        if (writeReportRow)
        {
            WriteFailedUserRow(export);
        }
    }
}
