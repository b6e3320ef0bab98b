/*
 * Holds the shared state and helpers that exporters use to read objects back from cloud storage:
 * user and domain ids, the storage service and the object type. GetFileStream downloads a
 * document's content and checks it against a hash saved by an earlier run. GetObjectFromMetadata
 * parses JSON metadata and moves ids from the export user to the import user through the
 * ReplaceExportIdWithImportId overloads and BuildIdWithUserId. GetRepeatingItemContent reads one
 * stored iCal object for both the item's fields and its attachments.
 */
using System;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public abstract class CloudStorageExporter
    {
        protected const string StopMessage = "Migration stopped.";

        protected const string CalendarMigrationStatus = "Migrating calendars";

        protected const string AppointmentMigrationStatus = "Migrating appointments";

        protected const string AddressBookMigrationStatus = "Migrating address books";

        protected readonly Configuration _configuration;

        protected readonly UserConfiguration _userConfiguration;

        protected readonly IUserStatistics _userStatistics;

        protected readonly ICloudStorageService _storageService;

        protected readonly StorageObjectType _objectType;

        protected readonly string _importUserId;

        protected readonly string _exportUserId;

        protected readonly string _exportDomainName;

        /// <summary>
        /// Example: separator "_" and export name "e" give "_e", the suffix that
        /// ReplaceExportIdWithImportId removes from stored ids.
        /// </summary>
        protected readonly string _exportUserIdSuffix;

        protected readonly object _exportedIdsLock = new();

        protected HybridSet<string> _exportedIds;

        /// <summary>
        /// Set to true only after the storage service's Init returns, so a throwing Init is
        /// attempted again on the next call.
        /// </summary>
        protected bool _init;

        /// <summary>
        /// Each reference argument is checked before any field is assigned, so a null argument
        /// throws before the object is set up.
        /// </summary>
        protected CloudStorageExporter(Configuration configuration, UserConfiguration userConfiguration,
            IUserStatistics userStatistics, ICloudStorageService storageService, StorageObjectType objectType)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));

            _configuration = configuration;
            _userConfiguration = userConfiguration;
            _importUserId = userConfiguration.ImportName;
            _exportUserId = userConfiguration.ExportName;
            _exportDomainName = configuration.ExportDomain;
            _exportUserIdSuffix = configuration.IdSeparator + _exportUserId;
            _userStatistics = userStatistics;
            _storageService = storageService;
            _objectType = objectType;
        }

        private static readonly Logger Logger = LogManager.GetLogger("CloudStorageExporter");

        protected internal static readonly object _statisticsLock = new();

        public virtual void Init()
        {
            // The flag makes repeat calls do nothing, so the storage service is initialised at
            // most once per instance.
            if (!_init)
            {
                _storageService.Init();
                _init = true;
            }
        }

        /// <summary>
        /// Returns the content stream for one document and, for files, stores the new hash and the
        /// downloaded length on the document. Zero-size documents return an empty stream with no
        /// download. Folders and shortcuts also get an empty stream.
        /// </summary>
        public Stream GetFileStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0)
        {
            // Returns before the download and the hash check, so DestinationContentHash and
            // FileSize stay unchanged for empty files.
            if (document.FileSize == 0)
            {
                return new MemoryStream();
            }

            // Example: a FileSize of 5,000,000 switches to MemoryStream below. Exactly 10485760
            // fails the strict less-than and stays on disk, and so does a negative size.
            StreamType streamType = StreamType.DiskStream;

            // Files under 10 MB (10485760 bytes) are buffered in memory, except in deprovisioning
            // mode. Larger files go to disk through tempFile.
            if (!_configuration.IsDeprovisioningMode && document.FileSize > 0 && document.FileSize < 10485760)
            {
                streamType = StreamType.MemoryStream;
            }

            IHashedStream handledStream = null;

            try
            {
                Logger.Debug("Downloading file for document {0}", document.Id);

                if (!document.IsFolder && !document.IsShortcut)
                {
                    handledStream = _storageService.DownloadObject(document.CloudStorageObjectReference, streamType, tempFile);

                    // A stored hash from an earlier run must match the downloaded source hash; a
                    // mismatch throws InvalidSignatureException.
                    if (!string.IsNullOrEmpty(document.DestinationContentHash))
                    {
                        if (!handledStream.SourceHash.Equals(document.DestinationContentHash))
                        {
                            throw new InvalidSignatureException("Object integrity has been broken, either destination or source file may become stale");
                        }
                        else
                        {
                            Logger.Trace("Download File Hash equals original DestinationContentHash: {0}", document.DestinationContentHash);
                        }
                    }

                    // Saves the new hash and the actual length for the next integrity check.
                    document.DestinationContentHash = handledStream.DestinationHash;
                    document.FileSize = handledStream.Stream.Length;
                }
            }
            catch (Exception re)
            {
                // Logged and rethrown unchanged, so callers still receive
                // InvalidSignatureException and the service's own errors by their types.
                Logger.Error(re);
                throw;
            }

            // For folders and shortcuts handledStream is still null at this point.
            return handledStream?.Stream ?? new MemoryStream();
        }

        /// <summary>
        /// Downloads and parses metadata, then rewrites export ids to import ids for InternalBase
        /// and CloudStorageMailMetadata results. Other types are returned unchanged.
        /// </summary>
        protected T GetObjectFromMetadata<T>(string objectName)
        {
            // An empty name throws before anything is downloaded.
            ThrowIf.Argument.IsEmpty(objectName, nameof(objectName));

            T result = default;

            try
            {
                Logger.Debug("Download stream for object (Name='{0}', Type='{1}')", objectName, typeof(T).Name);

                // The downloaded stream is disposed when this block ends, after parsing has read
                // it.
                using (Stream stream = _storageService.DownloadObject(objectName, StreamType.MemoryStream).Stream)
                {
                    result = _storageService.CreateInternalObjectFromJsonMetaDataStream<T>(stream, _importUserId);

                    // A null result, default(T), is returned as it is, with no id rewrite.
                    if (result != null)
                    {
                        if (result is InternalBase)
                        {
                            ReplaceExportIdWithImportId(result as InternalBase);
                        }
                        else if (result is CloudStorageMailMetadata)
                        {
                            ReplaceExportIdWithImportId(result as CloudStorageMailMetadata);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Object id: {0} Exception occurred", objectName);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Reads the item's referenced iCal object from storage and fills the item in two passes
        /// over the same in-memory stream: the text parse first, then the attachments.
        /// </summary>
        protected void GetRepeatingItemContent<T>(InternalCloudStorageObject cloudStorageObject, T item) where T : InternalRepeatingItem, IRepeatingItem, IHasAttachments
        {
            var refObjectName = cloudStorageObject.GetRefObjectName();

            using (Stream stream = _storageService.DownloadObject(refObjectName, StreamType.MemoryStream).Stream)
            {
                String calendarString;

                stream.Seek(0, SeekOrigin.Begin);

                // The final true leaves the stream open when the reader is disposed. Without it,
                // the second Seek below would fail on a closed stream.
                using (StreamReader reader = new(stream, System.Text.Encoding.UTF8, true, 1024, true))
                {
                    calendarString = reader.ReadToEnd();

                    Logger.Debug("Got repeating item content for: {0}", item.Id);

                    ICalParser iCalParser = new(_configuration, _userConfiguration, item, item.Id);

                    if (item is InternalAppointment)
                    {
                        iCalParser.ParseICalEvent(calendarString);
                    }
                    else
                    {
                        iCalParser.ParseICalTodo(calendarString);
                    }
                }

                // Attachments
                stream.Seek(0, SeekOrigin.Begin);
                ICalProcessor iCalProcessor = new();
                iCalProcessor.SetAttachmentsFromStream(stream, item);
            }
        }

        /// <summary>
        /// Example: id "a", separator "_", import user "u" gives "a_u".
        /// </summary>
        protected string BuildIdWithUserId(string id) => id + _configuration.IdSeparator + _importUserId;

        /// <summary>
        /// Leaves an existing CloudStorageOriginalLocation as it is. The storage service fills the
        /// location properties only when it is null or empty.
        /// </summary>
        protected void SetDocumentLocationProperties(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            if (string.IsNullOrEmpty(document.CloudStorageOriginalLocation))
            {
                _storageService.SetDocumentLocationProperties(document);
            }
        }

        private void ReplaceExportIdWithImportId(InternalBase item)
        {
            // Strips the export user suffix before the import suffix is added, so an id is not
            // suffixed twice.
            var originalId = StringUtil.TrimFromEnd(item.Id, _exportUserIdSuffix);

            item.Id = BuildIdWithUserId(originalId);
            item.UserId = _importUserId;
            item.SetConfiguration(_configuration);

            // A task's parent id gets the same rewrite, so the link points at the import user's
            // copy. Example: parent "p_e", export suffix "_e", separator "_" and import user "u"
            // give "p_u". An empty parent id is left as it is.
            if (item is InternalTask task && !string.IsNullOrEmpty(task.ParentId))
            {
                var originalParentId = StringUtil.TrimFromEnd(task.ParentId, _exportUserIdSuffix);
                task.ParentId = BuildIdWithUserId(originalParentId);
            }
        }

        /// <summary>
        /// Mail metadata gets only the id and user rewrite. Unlike InternalBase items, no
        /// configuration is attached to it.
        /// </summary>
        private void ReplaceExportIdWithImportId(CloudStorageMailMetadata item)
        {
            var originalId = StringUtil.TrimFromEnd(item.Id, _exportUserIdSuffix);

            item.Id = BuildIdWithUserId(originalId);
            item.UserId = _importUserId;
        }
    }
}
