/*
 * Exports archived chat attachments from cloud storage into destination folders. Each configured
 * mapping pairs a chat space name with a destination folder id. For each mapping the space's
 * storage folder is found from a SHA1 hash of its name, the user and the domain, and its objects
 * are listed in batches. The objects of each batch are handled in parallel. Each object becomes an
 * InternalDocument that CloudStorageItemExporter saves, and ids already seen in the run are
 * skipped through the shared _exportedIds set. The set is rebuilt at the start and cleared at the
 * end of every run.
 */
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage.Export
{
    public class CloudStorageChatAttachmentExporter : CloudStorageExporter
    {
        private static readonly Logger Logger = LogManager.GetLogger(StringCipher.Decipher("izMgqre98uVG6vYRwNq+EfLQdLc0je9TQRTx8oVASOc="));
        private readonly IImportMonitor _importMonitor;

        public CloudStorageChatAttachmentExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, ICloudStorageService storageService, IImportMonitor importMonitor, IDestinationFolderProcessor destinationFolderProcessor)
                                                                 : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.GoogleChatAttachments)
        {
            // The import monitor is required, and the check here makes that a construction-time
            // failure rather than a later one.
            ThrowIf.Argument.IsNull(importMonitor, StringCipher.Decipher("PM1Eva96aNp+r4fxrGEdggVufVybfYojk0LIDPMAJBsqfdFN0RrECFKO/FceTWkdkZNM3ptTVhk="));

            _importMonitor = importMonitor; 
        }

        public void ProcessChatAttachments()
        {
            try
            {
                // A new set per run means ids from an earlier call never suppress objects in this
                // one.
                _exportedIds = new HybridSet<string>(false);

                foreach (NameValueStringPair chatSpace in _configuration.Deprovisioning.ChatSpacesToFoldersMapping)
                {
                    // The folder name joins the space name, the email name part of the export user
                    // and the export domain with underscores. Its SHA1 hash then stands in for the
                    // space id.
                    string spaceFolderName = $"{chatSpace.Name}_{StringUtil.GetEmailNamePart(_exportUserId)}_{_exportDomainName}";
                    string spaceIdHash = StringUtil.SHA1(spaceFolderName);

                    // The cast ties this method to CloudStorageService. Any other
                    // ICloudStorageService would throw InvalidCastException, which is logged and
                    // rethrown below.
                    string folderName = ((CloudStorageService)_storageService).BuildMetadataObjectName(_exportUserId, _exportDomainName, StorageObjectType.GoogleSpaces, null, spaceIdHash, StorageFileObjectType.None);

                    // Remove the metadata suffix
                    string suffix = $"{StorageObjectType.GoogleSpaces.GetDescription().ToLowerInvariant()}{StringCipher.Decipher("/yzTsmwk08rVI4dlrzK19w==")}";
                    // The suffix match ignores case. A name without the suffix is kept unchanged,
                    // and a null name concatenates below as if it were empty.
                    if (folderName != null && folderName.EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        folderName = folderName.Substring(0, folderName.Length - suffix.Length);
                    }

                    // List the contents of the space folder
                    string objectName = folderName + StringCipher.Decipher("oa2Pr998oQVaH7RDoUticg==");

                    // The status is refreshed once per mapped space, just before its objects are
                    // listed.
                    _userStatistics.UpdateStatus(StringCipher.Decipher("ttGn4xebyVIlliQpmEAgcjA+hK9JYOAWMBkUul8Qt9c="), MigrationState.InProgress);
                    // Each batch delivered by ListObjects goes straight to
                    // ProcessChatAttachmentObjects along with this mapping's space name and
                    // destination folder id.
                    _storageService.ListObjects(objectName, objectsBatch => ProcessChatAttachmentObjects(objectsBatch, chatSpace.Name, chatSpace.Value), true);

                    if (_importMonitor != null)
                    {
                        // Runs after each space's listing finishes, so stored ids are processed
                        // per space and not once at the end.
                        _importMonitor.ProcessStoredIds(_userStatistics, MessageType.GoogleChatAttachment);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception raised because of a stop request is rethrown without an error log.
                // Any other exception is logged first.
                if (!Controller.Stop)
                {
                    Logger.Error(ex, StringCipher.Decipher("hdw6kCg1UEX3+vN1lcTRf4dhvTpralr/yV6OqBTS6e1QpSenqqWGX2A73GHWj7c/"));
                }
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, so the set never holds ids beyond the run.
                _exportedIds.Clear();
            }
        }

        private void ProcessChatAttachmentObjects(
            List<InternalCloudStorageObject> objects, 
            string chatSpaceName, 
            string destinationFolderId)
        {
            // Set up Parallel Options
            ParallelOptions actionOptions = new ParallelOptions { MaxDegreeOfParallelism = _configuration.BackupExportThreadCount };
            
            // MaxDegreeOfParallelism must be -1 for no limit or a positive number; 0 makes
            // Parallel.ForEach throw. An exception in any object, including a stop, comes out as
            // an AggregateException after the running iterations end.
            Parallel.ForEach(objects, actionOptions, cObject => { ProcessChatAttachmentObject(cObject, chatSpaceName, destinationFolderId); });
        }

        private void ProcessChatAttachmentObject(
            InternalCloudStorageObject cObject,
            string chatSpaceName, 
            string destinationFolderId)
        {
            // The stop flag is checked per object, so a stop takes effect inside a batch and not
            // only between spaces.
            if (Controller.Stop)
            {
                throw new CoreExportException(StringCipher.Decipher("oSS/vmLHnv0AX6hmiBRXZg4C6zBbWeMzAXgWsOBDa3yO00HCiagNVZg3Ns0dQlUB"));
            }

            Logger.Debug(StringCipher.Decipher("o8XgTBSDSlD7NdbPruUx4rYwC7H0tZO3NL5MzH9/akrh1DPIQjI9aZXRlyAzNJls"), cObject.Id);

            // Generate ID and check if already processed
            string spaceIdHash = StringUtil.SHA1(destinationFolderId + cObject.Id);
            // The hash covers the destination folder id and the object id. The same object mapped
            // to two folders therefore gets two ids and is exported to both.
            string spaceId = BuildIdWithUserId(spaceIdHash);
            
            // The lock guards the set shared by parallel workers. Add returns false for an id
            // already present, so only the first worker exports that object.
            lock (_exportedIdsLock)
            {
                if (!_exportedIds.Add(spaceId))
                {
                    Logger.Debug(StringCipher.Decipher("eUZaHVQOOyEFwrp31JGjLiZUPfenJKcy2rpvKrKpqkTqBmeFjTj4DZ+EHf6yQ1DbhAdvhj0QbmAbfs/K/KlP3MGDSxMuofrsn+DMlr1vEjQ="), cObject.Id, spaceId);
                    return;
                }
            }

            // Create Document
            InternalDocument chatAttachment;
            try
            {
                // When this metadata value is missing or empty, FileName and Title fall back to
                // the part of the object id after the last match of the delimiter. If the
                // delimiter is absent, LastIndexOf gives -1 and the whole id is used.
                string fileName = cObject.GetMetadata(StringCipher.Decipher("5TCm35C1Una0htg1z0vnkg=="));

                // Use the last part of the object id as a fallback name
                string threadId = cObject.Id.Substring(cObject.Id.LastIndexOf(StringCipher.Decipher("0GT5eiYyryJNrphp9NDhAQ=="), StringComparison.OrdinalIgnoreCase) + 1);

                // No content is copied here: FileBytes is empty and the document refers to the
                // stored object through CloudStorageObjectReference and OriginalUriLocation. Id,
                // OriginalLocation and CloudStorageOriginalLocation all carry the derived spaceId.
                chatAttachment = new InternalDocument
                {
                    Id = spaceId,
                    UserId = _userStatistics.UserId,

                    AclChangedItemSpecific = false,
                    AclList = new List<AclItem>(),
                    Description = String.Empty,
                    Extension = String.Empty,
                    FileName = String.IsNullOrEmpty(fileName) ? threadId : fileName,
                    FileSize = cObject.Length,
                    SourceContentHash = String.Empty,
                    IsFolder = false,
                    IsGoogleDocument = true,
                    IsOwnDomain = true,
                    IsPresentation = false,
                    IsRestricted = false,
                    MimeType = cObject.ContentType,
                    OwnerEmail = _importUserId,
                    IsOwnDocument = true,
                    IsStarred = false,
                    OriginalLocation = spaceId,
                    ParentFolders = new List<string>() { destinationFolderId },
                    Title = String.IsNullOrEmpty(fileName) ? threadId : fileName,
                    CloudStorageObjectReference = cObject.Id,
                    CloudStorageOriginalLocation = spaceId,
                    StreamType = DocumentLocationType.GoogleStorage,
                    FileBytes = new byte[] { },
                    OriginalUriLocation = _storageService.GetCloudStorageContentUrl(cObject.Id),
                    FolderNames = new List<string>(),
                    IsArchiveChatAttachment = true,
                };

                chatAttachment.SetConfiguration(_configuration);
            }
            catch (Exception ex)
            {
                // Result saving is serialized across workers. The id stays in _exportedIds, so a
                // failed object is not retried later in the same run.
                lock (_statisticsLock)
                {
                    ItemResult.SaveChatAttachmentExportResult(_configuration, _userStatistics, spaceId,
                        _importUserId, StringCipher.Decipher("qpbKPtzc2JqC9/EbaPHTIsng/nkCUfcLYWXyQuZRK/5mtgYVFcqb2H0qv3X0V1S0"), ex);
                }
                return;
            }

            // One exporter is created per object and disposed after the save. Exceptions from
            // SaveChatAttachment are not caught here and reach Parallel.ForEach.
            using (var itemExporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, spaceId, MessageType.GoogleChatAttachment))
            {
                itemExporter.SaveChatAttachment(chatAttachment, _importMonitor);
            }
        }
    }
}
