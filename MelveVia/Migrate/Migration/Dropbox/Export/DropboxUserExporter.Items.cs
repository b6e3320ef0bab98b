using System;
using MelveVia.Migrate.Migration.Core;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;

namespace MelveVia.Migrate.Migration.Dropbox.Export;

/// <summary>
/// The account and item half of the exporter: the export of the user's documents, and what
/// happens to each folder and file the walk finds.
/// </summary>
public partial class DropboxUserExporter
{
    protected override void ProcessAccount(IUserStatistics statistics)
    {
        ProcessAccountCreate(statistics);
        ProcessDocuments();
    }

    /// <summary>
    /// Exports one folder or file as a document under the id the monitor is told of (item id,
    /// "_", import name), with the members the team knows by email, and records its result. A
    /// shared folder that exported is remembered, so the items below it inherit its access. True
    /// when the item was saved, so the walk goes into a folder only then.
    /// </summary>
    private bool ProcessDropboxItem(ListFolderEntry metadata)
    {
        var isFolder = DropboxHelper.FOLDER_METADATA.Equals(metadata.Tag);
        var messageType = isFolder ? MessageType.ExportDocumentFolder : MessageType.ExportDocument;
        var tagName = metadata.Id + "_" + _user.ImportName;
        var exportResult = ItemExporterBase.GetItemResultExport(_configuration, tagName, _user.ImportName, messageType);
        exportResult.Details = (isFolder ? "Folder: " : "File: ") + metadata.PathDisplay;
        exportResult.FailedItem = GetFailedItemManager().CreateFailedItemRetry(_configuration, _user.ImportName, tagName, messageType,
            DropboxFailedItemHelper.CreateDocumentId(metadata.Id), _user.ExportName);
        try
        {
            if (metadata.SharingInfo != null)
            {
                metadata.IsInherit = IsPermissionInheritedFromParent(metadata);
            }

            GetSendAsUsersSendOnBehalfOf(metadata);
            var exported = ProcessFoldersFiles(metadata, isFolder, tagName, false, metadata.ComputeEntryHash(), false, exportResult);
            if (exported && isFolder && !string.IsNullOrEmpty(metadata.SharingInfo?.SharedFolderId))
            {
                permissionCaches.Add(metadata.SharingInfo.SharedFolderId);
            }

            return exported;
        }
        catch (Exception ex)
        {
            if (isFolder)
            {
                statistics.DocumentFolderExportFailure++;
            }
            else
            {
                statistics.DocumentExportFailure++;
            }

            ItemExporterBase.SaveItemError(exportResult, tagName, messageType, ex);
            return false;
        }
    }
}
