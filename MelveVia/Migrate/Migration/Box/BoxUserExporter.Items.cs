namespace MelveVia.Migrate.Migration.Box;

using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;

/// <summary>
/// The item half of the exporter: what happens to each folder and file the walk finds.
/// </summary>
public partial class BoxUserExporter
{
    /// <summary>
    /// Exports one folder or file as a document under the id the monitor is told of (item id, the
    /// Dispatch constant, import name) and records its result; web links are not exported. True
    /// when the item was saved, so the walk goes into a folder only then. A synthetic access
    /// folder made for a file is kept for the orphan pass.
    /// </summary>
    private bool ProcessBoxItem(BoxItem item, BoxCollection<BoxCollaboration> collaborations)
    {
        var isFolder = item.Type == BoxItem.BoxTypeFolder;
        if (!isFolder && item.Type != BoxItem.BoxTypeFile)
        {
            _logger.Debug("Skipping {0} {1}, not a file or folder", item.Type, item.Name);
            return false;
        }

        var messageType = isFolder ? MessageType.DocumentFolder : MessageType.Document;
        var messageId = item.Id + Constants.Dispatch + _user.ImportName;
        var result = ItemExporterBase.GetItemResultExport(_configuration, messageId, _user.ImportName, messageType);
        result.Details = item.BuiltPath;
        try
        {
            MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, messageId);
            using var exporter = new BoxItemExporter(_configuration, _user, messageId, messageType, _destinationFolderProcessor, _permissionCache);
            if (!exporter.ProcessDocument(item, collaborations, _statistics, isFolder, item.ComputeHash(collaborations), false))
            {
                return false;
            }

            result.Save(true);
            if (isFolder)
            {
                _statistics.DocumentFolderExportSuccess++;
            }
            else
            {
                _statistics.DocumentExportSuccess++;
            }

            if (!string.IsNullOrEmpty(exporter.SyntheticFolderDocumentId))
            {
                _storedIds.Add(exporter.SyntheticFolderDocumentId);
            }

            return true;
        }
        catch (Exception e)
        {
            if (isFolder)
            {
                _statistics.DocumentFolderExportFailure++;
            }
            else
            {
                _statistics.DocumentExportFailure++;
            }

            ItemExporterBase.SaveItemError(result, messageId, messageType, e);
            if (e is ThreadJoinTimeoutIsOverException || e.InnerException is FailMigrationException)
            {
                throw;
            }

            return false;
        }
    }
}
