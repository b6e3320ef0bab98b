/*
 * Adds single files and folders to the current import package. A file is validated and given an
 * id, which is its path's id or a new GUID. It is then uploaded into the data container chosen by
 * the manifest builder, optionally with its versions, and finally recorded, queued in
 * manifestBuilder.Containers with its manifest arguments, and cached. Failures are logged and
 * recorded rather than thrown. A folder is added together with each path document not seen before,
 * and ProcessedFoldersIds ensures that a parent shared by many paths is added once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

/// <summary>
/// The item half: a file goes into the data container of the current package with its versions,
/// and a folder (with the parents it needs) into its metadata; each is then queued for the
/// package's manifest. Results come back through the job's progress.
/// </summary>
public partial class MigrationApiImportService
{
    private void ImportFileInternal(InternalDocument document, List<UploadedDocument> uploadedDocuments,
        DisposableStreamGetter streamGetter, bool isManagedBatch, bool useFileBytes, int fileHashRetry)
    {
        try
        {
            // An invalid file is reported through ProcessResult with 500 and its validation
            // message, and it never reaches storage.
            if (!SharePointOnlineValidation.IsValidFile(document, ConfigurationResolver.Configuration, out var validateErrorMessage))
            {
                ProcessResult(document.Id, validateErrorMessage, document.FileSize, 500, null, document.FailedItemRetry);
                return;
            }

            var filePath = _sharePointPathManager.GetFilePath(document, UserConfiguration);
            _sharePointPathManager.TryGetFolderFileByOriginalLocation(document, out var existingItem);
            // The blob is named by the path's id when it has one, otherwise by a new GUID.
            var id = string.IsNullOrEmpty(filePath.Id) ? Guid.NewGuid().ToString() : filePath.Id;

            // The false argument marks a file request; ImportFolders passes true with a size of 0.
            var container = manifestBuilder.GetCreateManifestContainer(false, document.FileSize, document.OriginalLocation, isManagedBatch);
            var blob = container.DataContainer.GetBlockBlobReference(id);
            // Bytes held on the document are used when asked for or when no stream getter exists;
            // null bytes upload an empty blob.
            if (useFileBytes || streamGetter == null)
            {
                using var content = new MemoryStream(document.FileBytes ?? Array.Empty<byte>());
                var iv = azureContainerManager.UploadObject(blob, content, container.EncryptionKey, document.Id);
                document.InitializationVector = string.IsNullOrEmpty(iv) ? document.InitializationVector : iv;
            }
            else
            {
                azureContainerManager.UploadFile(blob, streamGetter, container.EncryptionKey, document);
            }

            var manifestArguments = BuildDocumentManifestArguments(document, existingItem, filePath, id);
            // Versions are read through the stream getter, so without one only the current content
            // is uploaded.
            if (streamGetter != null)
            {
                ImportDocumentVersions(document, streamGetter, container, manifestArguments, filePath);
            }

            // Recording and queuing happen only after every upload above has returned; an
            // exception before this point goes to the catch, which records 500 instead.
            manifestBuilder.RecordItem(document.OriginalLocation, 200);
            manifestBuilder.Containers.Add(new PackageWrapper { ManifestArguments = manifestArguments, Container = container });
            InternalSharePointItemImportHelper.AddUpdateCache(GetDocumentInternalSharePointItemImport(document, manifestArguments));

            uploadedDocuments?.Add(new UploadedDocument
            {
                FileName = filePath.FileName,
                DocumentUri = $"{_migrationApiConfiguration.SiteUrl.TrimEnd('/')}/{_migrationApiConfiguration.ListServerRelativePathLastSegment}/{manifestArguments.Path}"
            });
        }
        catch (Exception exception)
        {
            Logger.Warn(exception, "Could not add {0} to the package: {1}", document.Id, exception.Message);
            manifestBuilder.RecordItem(document.OriginalLocation, 500);
            LogDocumentFailures(document, exception);
        }
    }

    /// <summary>
    /// Adds each folder that is not yet processed, and the parents on its path, to the package.
    /// </summary>
    private void ImportFolders(IEnumerable<InternalDocument> folders)
    {
        foreach (var folder in folders)
        {
            // Checked before GetFolderPath, so a folder that was already handled costs no path
            // lookup.
            if (ProcessedFoldersIds.Contains(folder.Id))
            {
                continue;
            }

            var folderOutput = _sharePointPathManager.GetFolderPath(folder);
            if (folderOutput == null)
            {
                // A folder whose path cannot be resolved is skipped without a record or a log
                // entry.
                continue;
            }

            foreach (var pathDocument in folderOutput.PathDocuments)
            {
                // HashSet Add returns false for an id already present, so a parent shared by
                // several folders is queued only once.
                if (!ProcessedFoldersIds.Add(pathDocument.Value.Id))
                {
                    continue;
                }

                // The earlier record is looked up by the path key within this import and list, and
                // it is passed to both argument building and the cache update.
                var existingItem = InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration,
                    UserConfiguration.ImportName, _documentListUniqueId, pathDocument.Key);
                var folderArgs = BuildFolderManifestArguments(pathDocument.Key, pathDocument, existingItem);
                // Folders ask for a container with true, a size of 0 and no managed batch.
                var container = manifestBuilder.GetCreateManifestContainer(true, 0, pathDocument.Value.OriginalLocation, false);

                manifestBuilder.RecordItem(pathDocument.Value.OriginalLocation, 200);
                manifestBuilder.Containers.Add(new PackageWrapper { ManifestArguments = folderArgs, Container = container });
                InternalSharePointItemImportHelper.AddUpdateCache(GetFolderInternalSharePointItemImport(folderArgs, pathDocument, existingItem, folder));
            }
        }
    }
}

/// <summary>
/// The scope taken for the author or editor of a page item named without a domain.
/// </summary>
internal static class StringConstant
{
    public const string c_pagePermissionsLoginNamePrefix = "i:0#.f|membership|";
}

internal static class StringConstantExtensions
{
    /// <summary>
    /// SharePoint's largest note field: longer descriptions are cut, and null becomes empty.
    /// </summary>
    private const int MaxDescriptionLength = 63999;

    /// <summary>
    /// Invalid XML characters are removed before the length cut. For example, 64,010 characters
    /// with 20 invalid ones become 63,990 and are kept whole.
    /// </summary>
    public static string ValidDescription(this string description)
    {
        if (string.IsNullOrEmpty(description))
        {
            return string.Empty;
        }

        var valid = StringUtil.RemoveInvalidXmlChars(description);
        return valid.Length > MaxDescriptionLength ? valid.Substring(0, MaxDescriptionLength) : valid;
    }
}

/// <summary>
/// A failure to upload one version of a document; DocumentId names the version's record.
/// </summary>
public class SharePointVersionException : Exception
{
    public SharePointVersionException(string documentId, string message, Exception innerException)
        : base(message, innerException)
    {
        // DocumentId is kept apart from the message, so a handler can tell which version record
        // failed.
        DocumentId = documentId;
    }

    public string DocumentId { get; }
}
