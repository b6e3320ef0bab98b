/*
 * Restores backed-up mail for one user. Process first loads the backup ids of earlier failures
 * when running a failed-items migration. It then rewrites the configured Gmail label into a
 * restore label and pages through the backup mail index. Each page is fanned out in parallel to
 * ProcessMetadata, which reads the stored metadata, maps it to an internal message and saves it
 * with its content blob through a per-item exporter. The inherited _exportedIds set is recreated
 * at the start of each run and cleared at the end; across pages it stops a MailItemId from being
 * saved twice. Per-item errors are recorded as failed items, while errors from the paging loop
 * itself are rethrown.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Backup.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

using static MelveVia.Migrate.Migration.Core.Controller;
using static MelveVia.Migrate.Migration.Core.Storage.CloudStorageMailExporter;
using static MelveVia.Migrate.Common.TaskHelper;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    public sealed class BackupRestoreMailsExporter : CloudStorageExporter, IBackupRestoreMailsExporter
    {
        private readonly IImportMonitor _importMonitor;
        private readonly IBackupItemsProvider _backupItemsProvider;
        private readonly ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;
        private readonly IFailedItemManager _failedItemManager;
        private readonly IMappingService _mappingService;
        private readonly string _userExportEmail;

        private readonly bool _useFailedItemIds;
        private static readonly Logger s_logger = LogManager.GetLogger(nameof(BackupRestoreMailsExporter));
        /// <summary>
        /// Holds the backup mail ids to retry. It is filled only in failed-items mode and is read
        /// by the page filter in ProcessMails.
        /// </summary>
        private List<string> _failedIds = [];

        public BackupRestoreMailsExporter(
            ICloudStorageItemExporterFactory cloudStorageItemExporterFactory,
            Core.Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            ICloudStorageService storageService,
            IImportMonitor importMonitor,
            IBackupItemsProvider backupItemsProvider,
            IFailedItemManager failedItemManager) : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Mail)
        {
            _cloudStorageItemExporterFactory = cloudStorageItemExporterFactory ?? throw new ArgumentNullException(nameof(cloudStorageItemExporterFactory));
            _importMonitor = importMonitor ?? throw new ArgumentNullException(nameof(importMonitor));
            _backupItemsProvider = backupItemsProvider ?? throw new ArgumentNullException(nameof(backupItemsProvider));
            _failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));
            _mappingService = Common.DI.DIProvider.Resolve<IMappingService>();
            // This export address is the UserId sent in every backup listing request.
            _userExportEmail = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
            _useFailedItemIds = _configuration.MigrationType == MigrationType.FailedItems;
        }

        public void Process()
        {
            _userStatistics.UpdateStatus("Backup restore mail processing started...", MigrationState.Queued);
            _exportedIds = new HybridSet<string>(true);
            try
            {
                if (_useFailedItemIds)
                {
                    s_logger.Trace("Retrieving failed mail items for user export name: {UserId} {UserExportName} (email)",
                        _userStatistics.UserId, _userStatistics.UserExportName);
                    // Failed records whose source ids lack the backup mail key map to an empty
                    // string and are dropped by the Where that follows.
                    _failedIds = _failedItemManager.GetFailedItems(_configuration, _userStatistics.UserId, MessageType.Mail, _userStatistics.UserExportName)
                        .Select(s => BackupFailedItemHelper.GetMailId(s.SourceIds, out string id) ? id : "")
                        .Where(o => !string.IsNullOrEmpty(o))
                        .ToList();
                    s_logger.Trace("Retrieved {Count} failed mail items to restore", _failedIds.Count);
                }

                BuildMailsUpdateStatement();
                ProcessMails();
            }
            catch (Exception ex)
            {
                // A stop request surfaces here as an exception thrown from ProcessMetadata. It is
                // rethrown without an error log entry.
                if (!Stop)
                {
                    s_logger.Error(ex, "Error Backup restore mail processing");
                }
                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }

        /// <summary>
        /// Builds the label from "+in:mail", then "/RestoreIdentifier", with " SourceUserName"
        /// appended to that segment, then "/label". Example: identifier R1, source user src and
        /// label L give "+in:mail/R1 src/L". The result replaces the configured label, so the old
        /// label ends up as its last segment.
        /// </summary>
        private void BuildMailsUpdateStatement()
        {
            string updateQuery = "+in:mail";
            if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.RestoreIdentifier))
            {
                string id = _configuration.BackupRestoreSettings.RestoreIdentifier;
                if (!string.IsNullOrEmpty(_configuration.BackupRestoreSettings.SourceUserName))
                {
                    id += $" {_configuration.BackupRestoreSettings.SourceUserName}";
                }
                updateQuery += $"/{id}";
            }

            if (!string.IsNullOrEmpty(_configuration.Deprovisioning.GoogleMailLabel))
            {
                updateQuery += $"/{_configuration.Deprovisioning.GoogleMailLabel}";
            }
            _configuration.Deprovisioning.GoogleMailLabel = updateQuery;
            s_logger.Trace("Email restore label set to: {Label}", updateQuery);
        }

        private void ProcessMails()
        {
            // Each page is requested with the same domain, bucket, user and restore id; only
            // NextPageToken changes between calls.
            BackupItemsRequest request = new()
            {
                Domain = _configuration.ImportDomain,
                BucketName = _configuration.GetBackupCloudStorageExportBucketName(),
                UserId = _userExportEmail,
                RestoreId = _configuration.BackupRestoreSettings.MailsRestoreId
            };

            string nextPageToken;
            do
            {
                // ExecuteSyncTask blocks on the async provider call, so pages are fetched one
                // after another.
                BackupItemsResponse<BackupMailItem> response = ExecuteSyncTask(() => _backupItemsProvider.GetAsync<BackupMailItem>(request, _configuration.BackupRestoreSettings.MailsEndpoint));
                // An empty page that carries a next-page token still moves the request on to the
                // next page, because the token below is taken from the same response.
                if (response?.Result?.Items?.Any() == true)
                {
                    IEnumerable<BackupMailItem> toProcess = response.Result.Items;
                    if (_useFailedItemIds)
                    {
                        // In failed-items mode, only items whose backup id was in a failed record
                        // are restored, and the others on the page are skipped. Contains is a
                        // linear search of the list for each item.
                        toProcess = response.Result.Items.Where(i => _failedIds.Contains(i.Id));
                    }
                    // ParallelOptions rejects a value of 0, so the configured thread count must be
                    // positive or -1 for no limit.
                    ParallelOptions parallelOptions = new() { MaxDegreeOfParallelism = _configuration.BackupExportThreadCount };
                    Parallel.ForEach(toProcess, parallelOptions, ProcessMetadata);
                    if (!string.IsNullOrEmpty(response.Result?.NextPageToken))
                    {
                        request.NextPageToken = response.Result.NextPageToken;
                    }
                    // Runs after Parallel.ForEach has returned, so stored ids are flushed once per
                    // page after all its items are done.
                    _importMonitor.ProcessStoredIds(_userStatistics, MessageType.Mail);
                }
                nextPageToken = response?.Result?.NextPageToken;
                request.NextPageToken = nextPageToken;
            }
            while (!string.IsNullOrEmpty(nextPageToken));
        }

        private void ProcessMetadata(BackupMailItem item)
        {
            // This check sits outside the try below, so a stop ends the Parallel.ForEach instead
            // of being recorded as a failed mail.
            if (Stop) throw new CoreExportException("Processing stop requested");
            // The retry record is made before any work so that both the saved mail and the error
            // record in the catch carry it.
            var failedItemRetry = _failedItemManager.CreateFailedItemRetry(_configuration, _importUserId, item.Id, MessageType.Mail,
                BackupFailedItemHelper.CreateMailDictionary(item.Id), _exportUserId);
            try
            {
                lock (_exportedIdsLock)
                {
                    // Deduplication uses MailItemId, not the backup item Id, and is shared across
                    // threads and pages. A second item with the same MailItemId returns silently.
                    if (!_exportedIds.Add(item.MailItemId))
                        return;
                }

                CloudStorageMailMetadata email = GetObjectFromMetadata<CloudStorageMailMetadata>(item.MetadataReference);
                if (email == null)
                {
                    s_logger.Warn("Unable to get email metadata for file: {Reference}", item.MetadataReference);
                    // A missing metadata file is only logged. No failure record is written, so the
                    // item will not be among the failed ids in a later failed-items run.
                    return;
                }

                // The restore id replaces the source id, so the import monitor and the item
                // exporter see the restore-scoped id.
                email.Id = CreateRestoreId(email.MessageId);
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, s_logger, email.Id);

                // Handle the EpochTime DateTime issue according to https://github.com/googleapis/google-api-dotnet-client/issues/2038
                if (email.InternalDate == DateTime.MinValue)
                {
                    email.InternalDate = DateTimeUtility.EpochTime;
                }
                // The exporter is disposed at the end of the try, whether the save succeeds or
                // throws.
                using var cloudStorageItemExporter = _cloudStorageItemExporterFactory.BuildCloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, email.Id, MessageType.Mail);
                IInternalMailMessage mail = _mappingService.Map<CloudStorageMailMetadata, InternalMailMessage>(email);
                mail.FailedItemRetry = failedItemRetry;
                GmailLabelUtil.ProcessLabels(item.Labels, ref mail);
                mail.SetConfiguration(_configuration);
                cloudStorageItemExporter.SaveMail(true, _storageService, item.BlobReference, mail, _storageService.CloudStorageDomain, _importMonitor, SetMessageContent);
            }
            catch (Exception ex)
            {
                // Any error for one mail is recorded with its retry info and swallowed, so the
                // other mails on the page keep going.
                s_logger.Error(ex, "Error while migrating a mail with id: {Id}");
                lock (_statisticsLock)
                {
                    ItemResult.SaveMessageError(_configuration, _userStatistics, _importUserId, null, ex, failedItemRetry);
                }
            }
        }

        /// <summary>
        /// The SHA1 input joins the message id, the restore id and the user id with spaces, so the
        /// same message under a different restore or user gives a different input.
        /// </summary>
        private string CreateRestoreId(string id)
        {
            return $"{id} {_configuration.BackupRestoreSettings.MailsRestoreId} {_userStatistics.UserId}".SHA1();
        }
    }
}
