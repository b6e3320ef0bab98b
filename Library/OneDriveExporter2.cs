/*
 * Exports a OneDrive library by giving the reader a GetAllLibraryItemsArgs with a folder pass and
 * a per-item callback. The reader walks the library and calls back into this exporter for folders
 * and then for items. Document metadata is not exported; only a trace warning is written.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.SharePoint;
using NLog;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using IOneDriveServiceReader = global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveServiceReader;

internal sealed class OneDriveExporter2 : OneDriveExporterBase, IOneDriveExporter
{
    public OneDriveExporter2(Configuration configuration, IOneDriveServiceReader oneDriveServiceReader, UserConfiguration userConfiguration, IImportMonitor monitor, IExportBatchManager exportBatchManager, IUserStatistics statistics, IFailedItemManager failedItemManager)
        : base(oneDriveServiceReader, statistics, monitor, configuration, userConfiguration, exportBatchManager, failedItemManager, null, null)
    {
    }

    private static readonly Logger TraceLog = LogManager.GetLogger("TraceLog");

    public override void ProcessLibrary()
    {
        // ProcessAllFolders runs as the PreProcess step and ProcessOneDriveItem runs for each
        // item, both through the reader.
        var arguments = new GetAllLibraryItemsArgs(_configuration, _listDetail.Id, _oneDriveServiceReader.Config.AuthenticateUrl)
        {
            Statistics = _statistics,
            UserId = _userId,
            ProcessItem = ProcessOneDriveItem,
            ListServerRelativeUrl = _listServerRelativeUrl,
            GoogleFolder = GoogleFolder,
            PreProcess = ProcessAllFolders,
            SharePointDocumentLibrary = _listDetail
        };
        _oneDriveServiceReader.ProcessFilesFolders(arguments);
    }

    public override void ProcessDocumentMetadata(string filename)
    {
        TraceLog.Warn("METADATA NOT (YET) EXPORTED FOR ONEDRIVE");
    }

    public override void ResolveExporterSpecific(InternalSharePointItem item)
    {
        ThrowIf.Argument.IsNull(item, nameof(item));

        item.LibraryIdTitle = _listDetail;

        // The parent is looked up by the item's full path; a Folder of "Docs\2020" and a Name of
        // "a.txt" give "Docs\2020\a.txt".
        var parent = GetParentItem(item.Folder + "\\" + item.Name);
        // When no parent is found, ParentId is set to the literal string "null", not to a null
        // reference.
        item.ParentId = parent == null ? "null" : parent.UniqueId;
    }
}
