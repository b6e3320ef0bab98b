/*
 * Base for storage importers: it holds the per-user configuration, statistics, storage service and
 * a database accessor whose setup depends on the object type, and it builds the names and metadata
 * of objects to upload. Init initialises the storage service under a lock, showing an
 * "Initialising" status while it runs. The BuildContentReferences overloads derive a metadata
 * object name from a SHA1 hash of the id and, when there is content, a content object name,
 * linking the two through each one's ContentLocation metadata. PublishItemMetadata forwards items
 * to a resolved publisher only when a process-wide cached MaaS flag and a per-run configuration
 * flag are both set. For initial backups a per-instance run id or a source id is mixed into the
 * names.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.DI.MaaS;
using MelveVia.Migrate.Migration.Core.MaaS.Interfaces;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json;
using ThrowIf = MelveVia.Migrate.Common.ThrowIf;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public abstract class CloudStorageImporter
    {
        protected const string CalendarMigrationStatus = "Migrating calendars";

        protected readonly string _userId;
        protected readonly string _userSourceId;
        protected readonly UserType _sourceItemType;
        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;
        protected readonly IUserStatistics _userStatistics;
        protected readonly CloudStorageService _storageService;
        protected readonly IDbAccess _dbAccess;
        /// <summary>
        /// Guards Init so that storage initialisation succeeds at most once per instance, even under
        /// concurrent calls; a failed one runs again on the next call.
        /// </summary>
        private readonly object _initLock = new object();
        /// <summary>
        /// A new GUID is made per instance and is used only for content names in initial backups,
        /// so each importer instance writes under distinct content names.
        /// </summary>
        private readonly string _backupRunId;
        /// <summary>
        /// Set only after storageService.Init returns, so an exception leaves it false.
        /// </summary>
        private bool _isInitialised;

        // Resolved once and cached.
        private static bool? _isMaasDeprovisioningArchiveSignal;

        protected CloudStorageImporter(Configuration configuration, UserConfiguration userConfiguration,
            IUserStatistics userStatistics, CloudStorageService storageService, StorageObjectType objectType, Type internalObjectType)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(storageService, nameof(storageService));
            _configuration = configuration;
            _userConfiguration = userConfiguration;
            // Objects are named and owned under the import name, while the export name is kept for
            // team drive attribution when publishing.
            _userId = userConfiguration.ImportName;
            _userSourceId = userConfiguration.ExportName;
            _sourceItemType = userConfiguration.ExportObjectType;
            _userStatistics = userStatistics;
            _storageService = storageService;
            // Mail gets an accessor created with humanReadableId, checkUseAuditDb and useAuditDb
            // all false; every other type uses the factory's default overload.
            _dbAccess = objectType == StorageObjectType.Mail ?
                DbAccessFactory.Create(_configuration, internalObjectType, _userId, humanReadableId: false, checkUseAuditDb: false, useAuditDb: false) :
                DbAccessFactory.Create(_configuration, internalObjectType, _userId);
            _backupRunId = Guid.NewGuid().ToString();
        }

        private static readonly Logger _logger = LogManager.GetLogger(nameof(CloudStorageImporter));

        public virtual void Init()
        {
            lock (_initLock)
            {
                if (!_isInitialised)
                {
                    // The prior status is saved here and restored in the finally block, so it
                    // comes back even when storage initialisation throws and the exception
                    // propagates.
                    var userStatus = _userStatistics.Status;
                    try
                    {
                        _userStatistics.Status = "Initialising";
                        _storageService.Init();
                        _isInitialised = true;
                    }
                    finally
                    {
                        _userStatistics.Status = userStatus;
                    }
                }
            }
        }

        protected bool DoesItemAlreadyExist(DateTime? date, string id, StorageObjectType objectType, StorageFileObjectType fileObjectType = StorageFileObjectType.None)
        {
            var metadataName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain, objectType, date, id, fileObjectType);
            // An item counts as existing only when the storage service's cache returns an object
            // for the metadata name built from the import user, import domain, date and id.
            return _storageService.GetCloudStorageObjectFromCache(metadataName, id) != null;
        }

        protected CloudStorageContentReferences BuildContentReferences(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            var idHash = StringUtil.SHA1(document.Id);
            var fileObjectType = StorageFileObjectType.Doc;

            // A folder is classed as Folder even if its MIME type is a shortcut; folders are dated
            // by Created and other documents by LastModified.
            if (document.IsFolder)
            {
                fileObjectType = StorageFileObjectType.Folder;
            }
            else if (document.MimeType == "application/vnd.google-apps.shortcut")
            {
                fileObjectType = StorageFileObjectType.Shortcut;
            }

            var jsonName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain,
                StorageObjectType.Documents, document.IsFolder ? document.Created : document.LastModified, idHash, fileObjectType);

            var jsonMetaData = new Dictionary<string, string>
            {
                ["UserDomain"] = _configuration.ExportDomain,
                ["OwnerEmail"] = _userId,
                ["Id"] = document.Id,
                ["Hash"] = document.Hash,
                ["TargetFileHash"] = document.TargetFileHash,
                ["ContentLocation"] = string.Empty,
                ["IsDeleted"] = false.ToString(),
                ["ParentId"] = string.Empty
            };
            var fileObjectName = BuildContentObjectNameForMigrate(document.Id);
            var fileMetaData = new Dictionary<string, string>
            {
                ["UserDomain"] = _configuration.ExportDomain,
                ["OwnerEmail"] = _userId,
                ["Id"] = document.Id,
                ["Hash"] = document.Hash,
                ["ContentLocation"] = jsonName,
                ["IsDeleted"] = false.ToString(),
                ["ParentId"] = string.Empty
            };

            // This cross-links the pair: the JSON points at the content object, while the file
            // metadata's ContentLocation already points back at jsonName.
            jsonMetaData["ContentLocation"] = fileObjectName;
            jsonMetaData.Add("FileName", document.FileName);
            jsonMetaData.Add("FileSize", document.FileSize.ToString());
            jsonMetaData.Add("IsFolder", document.IsFolder.ToString());
            jsonMetaData.Add("Extension", document.Extension);
            // Shortcut MIME types are replaced with the default content type here and for the file
            // reference; any other MIME type is kept as given.
            jsonMetaData.Add("MimeType", GetContentType(document.MimeType));
            jsonMetaData.Add("UserEmail", document.OwnerEmail);
            jsonMetaData.Add("CreationTime", document.Created.ToString("o"));
            jsonMetaData.Add("LastUpdateTime", document.LastModified.ToString("o"));

            return new CloudStorageContentReferences
            {
                HashedId = idHash,
                Json = new CloudStorageContentReference
                {
                    ObjectName = jsonName,
                    Uri = _storageService.GetCloudStorageContentUrl(jsonName),
                    ContentType = CloudStorageConstants.DefaultJsonMetadataContentType,
                    MetaData = jsonMetaData
                },
                File = new CloudStorageContentReference
                {
                    ObjectName = fileObjectName,
                    Uri = _storageService.GetCloudStorageContentUrl(fileObjectName),
                    ContentType = GetContentType(document.MimeType),
                    MetaData = fileMetaData
                }
            };
        }

        protected CloudStorageContentReferences BuildContentReferences(bool hasContent, string id, StorageObjectType objectType,
            string contentType = null, DateTime? date = null, string hash = "", StorageFileObjectType fileObjectType = StorageFileObjectType.None,
            Dictionary<string, string> extraJsonMetadata = null, string sourceId = "")
        {
            // An empty id throws before any name is built.
            ThrowIf.Argument.IsEmpty(id, nameof(id));

            string contentObjectName = null;
            string jsonName;
            Dictionary<string, string> jsonMetaData;
            Dictionary<string, string> metaData = null;

            var idHash = StringUtil.SHA1(id);

            // With an initial backup and a source id "S" for id "X", the metadata name uses SHA1
            // of "S", the separator and "X"; otherwise it uses SHA1 of "X". HashedId stays SHA1 of
            // the id alone in both cases.
            var hashForFileLookup = _configuration.IsInitialBackup && !string.IsNullOrEmpty(sourceId)
                ? StringUtil.SHA1($"{sourceId}{MelveVia.Migrate.Common.Constants.ORGANIZATION_ARCHIVE_SEPARATOR}{id}")
                : idHash;
            jsonName = _storageService.BuildMetadataObjectName(_userId, _configuration.ImportDomain,
                objectType, date, hashForFileLookup, fileObjectType);

            jsonMetaData = new Dictionary<string, string>
            {
                ["UserDomain"] = _configuration.ExportDomain,
                ["OwnerEmail"] = _userId,
                ["Id"] = id,
                ["Hash"] = hash,
                ["ContentLocation"] = string.Empty,
                ["IsDeleted"] = false.ToString(),
                ["ParentId"] = string.Empty
            };

            if (extraJsonMetadata != null)
            {
                foreach (var key in extraJsonMetadata.Keys)
                {
                    // Dictionary.Add throws on a key already present, so extra metadata must not
                    // reuse the base keys such as Id, Hash or ContentLocation.
                    jsonMetaData.Add(key, extraJsonMetadata[key]);
                }
            }

            // Without content, ContentLocation stays empty and no content name or file metadata is
            // built.
            if (hasContent)
            {
                // For an initial backup with a source id, the source id is included in the content file name
                var baseIdForContentFileName = _configuration.IsInitialBackup && !string.IsNullOrEmpty(sourceId)
                    ? $"{sourceId}{MelveVia.Migrate.Common.Constants.ORGANIZATION_ARCHIVE_SEPARATOR}{id}"
                    : id;
                contentObjectName = _storageService.BuildContentObjectName(baseIdForContentFileName);
                metaData = new Dictionary<string, string>
                {
                    ["UserDomain"] = _configuration.ExportDomain,
                    ["OwnerEmail"] = _userId,
                    ["Id"] = id,
                    ["Hash"] = hash,
                    ["ContentLocation"] = jsonName,
                    ["IsDeleted"] = false.ToString(),
                    ["ParentId"] = string.Empty
                };
                // The JSON's ContentLocation is swapped from empty to the content name, and the
                // file metadata's ContentLocation holds jsonName, so each object refers to the
                // other.
                jsonMetaData["ContentLocation"] = contentObjectName;
            }

            var references = new CloudStorageContentReferences
            {
                HashedId = idHash,
                Json = new CloudStorageContentReference
                {
                    ObjectName = jsonName,
                    Uri = _storageService.GetCloudStorageContentUrl(jsonName),
                    ContentType = CloudStorageConstants.DefaultJsonMetadataContentType,
                    MetaData = jsonMetaData
                }
            };

            if (hasContent)
            {
                // File is only assigned when there is content; callers passing hasContent false
                // get a null File.
                references.File = new CloudStorageContentReference
                {
                    ObjectName = contentObjectName,
                    Uri = _storageService.GetCloudStorageContentUrl(contentObjectName),
                    ContentType = contentType,
                    MetaData = metaData
                };
            }

            return references;
        }

        private string GetContentType(string inContentType)
        {
            if (inContentType == "application/vnd.google-apps.shortcut")
                return CloudStorageConstants.DefaultContentType;
            return inContentType;
        }

        protected void PublishItemMetadata(object item, string importedId, MessageType messageType)
        {
            try
            {
                if (IsMaasDeprovisioningArchiveSignalEnabled(_configuration))
                {
                    // Team drive items are attributed to the export name; all other items use the
                    // import name.
                    var itemUserId = _sourceItemType == UserType.TeamDrive ? _userSourceId : _userId;
                    // The null-conditional call skips publishing when Resolve yields null.
                    DIProvider.Resolve<IMigrationCompletedEventPublisher>()?.MigrationItemCompleted(_configuration, itemUserId, item, importedId, messageType, _sourceItemType);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Exception while sending metadata to Migration Completed Event Publisher - {0}", ex.Message);
                // The warning is logged and the exception is rethrown, so a publishing failure
                // fails the caller's item.
                throw;
            }
        }

        protected void SetDocumentLocationProperties(InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));

            _storageService.SetDocumentLocationProperties(document);
        }

        // Both conditions required:
        // - MaaS migration mode with the deprovisioning signal env var enabled
        // - config.IsDeprovisioningArchiveBackup (per-run)
        private static bool IsMaasDeprovisioningArchiveSignalEnabled(Configuration c)
        {
            // IsMaasMigration runs first; when it is false the per-run flag is not consulted.
            return IsMaasMigration() && c.IsDeprovisioningArchiveBackup;
        }

        private static bool IsMaasMigration()
        {
            // The cache is static, so it is shared by all importers in the process; it is only
            // filled in MaaS mode, so outside that mode the mode is resolved again on every call
            // and false is returned.
            if (!_isMaasDeprovisioningArchiveSignal.HasValue)
            {
                var mode = DIProvider.Resolve<IMigrationMode>();
                if (mode?.MaasMigration == true)
                {
                    var raw = Environment.GetEnvironmentVariable("MAAS_MIGRATION_DEPROV_SIGNAL");
                    // bool.TryParse accepts "true" or "false" in any case; an unset variable or a
                    // value such as "yes" caches false.
                    if (!string.IsNullOrEmpty(raw) && bool.TryParse(raw, out var b))
                    {
                        _isMaasDeprovisioningArchiveSignal = b;
                    }
                    else
                    {
                        _isMaasDeprovisioningArchiveSignal = false;
                    }
                    _logger.Trace($"MAAS Deprovisioning Archive Signal '{_isMaasDeprovisioningArchiveSignal}'");
                }
            }

            return _isMaasDeprovisioningArchiveSignal.GetValueOrDefault();
        }

        private string BuildContentObjectNameForMigrate(string id)
        {
            if (_configuration.IsInitialBackup)
                return _storageService.BuildContentObjectName(_backupRunId + MelveVia.Migrate.Common.Constants.ORGANIZATION_ARCHIVE_SEPARATOR + id);
            return _storageService.BuildContentObjectName(id);
        }
    }
}
