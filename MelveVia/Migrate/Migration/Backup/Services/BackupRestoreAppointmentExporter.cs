/*
 * Restores one user's backed-up appointments into cloud storage, limited to calendars whose export
 * succeeded. Process skips the work when no calendar IDs are given, resets the shared _exportedIds
 * set, runs ExportAppointments, and clears the set afterward whether or not the export fails.
 * ExportAppointments pages synchronously through the appointments endpoint via
 * IBackupItemsProvider. Each page is filtered by calendar ID and its eligible items go to
 * ExportAppointment in parallel. The next-page token is carried forward in the same request object
 * until a response returns none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    public partial class BackupRestoreAppointmentExporter : CloudStorageExporter, IBackupRestoreAppointmentExporter
    {
        private readonly string _email;
        private static readonly Logger _logger = LogManager.GetLogger(nameof(BackupRestoreAppointmentExporter));
        private readonly IBackupItemsProvider _backupProvider;
        private readonly ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;

        public BackupRestoreAppointmentExporter(
            Configuration configuration,
            UserConfiguration userConfiguration,
            IUserStatistics userStatistics,
            ICloudStorageService storageService,
            IBackupItemsProvider backupItemsProvider,
            ICloudStorageItemExporterFactory cloudStorageItemExporterFactory)
            : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Appointment)
        {
            // The user is identified to the backup service by the export name combined with the
            // export domain, which is sent as UserId.
            _email = EmailAddressUtil.GetEmail(_userConfiguration.ExportName, _configuration.ExportDomain);
            _backupProvider = backupItemsProvider ?? throw new System.ArgumentNullException(nameof(backupItemsProvider));
            _cloudStorageItemExporterFactory = cloudStorageItemExporterFactory ?? throw new System.ArgumentNullException(nameof(cloudStorageItemExporterFactory));
        }

        /// <summary>
        /// A null or empty list returns before the status is updated or any request is sent.
        /// </summary>
        public void Process(List<string> successfullyExportedCalendarIds)
        {
            if (successfullyExportedCalendarIds == null || !successfullyExportedCalendarIds.Any())
            {
                _logger.Info("No calendars were successfully exported. Aborting appointment export.");
                return;
            }

            _userStatistics.UpdateStatus("Backup Appointments", MigrationState.RetrievingData);
            _exportedIds = new HybridSet<string>(true);

            try
            {
                ExportAppointments(successfullyExportedCalendarIds);
            }
            catch (Exception ex)
            {
                // Failures are logged only when the global Controller.Stop flag is not set, but
                // they are rethrown either way.
                if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
                {
                    _logger.Error(ex, "Error occurred while processing appointment exports.");
                }
                throw; // Re-throw to propagate to the caller
            }
            finally
            {
                // Clearing in finally keeps IDs from this run out of the next Process call.
                _exportedIds.Clear();
            }
        }

        private void ExportAppointments(List<string> successfullyExportedCalendarIds)
        {
            // One request object is reused for every page; only its NextPageToken changes between
            // calls.
            var request = new BackupItemsRequest
            {
                Domain = _configuration.ImportDomain,
                BucketName = _configuration.GetBackupCloudStorageExportBucketName(),
                UserId = _email,
                RestoreId = _configuration.BackupRestoreSettings.CalendarsAndAppointmentsRestoreId,
            };

            string nextPageToken;
            do
            {
                // Blocks on the async provider call, whose retries happen inside the provider
                // before an exception reaches here.
                var response = TaskHelper.ExecuteSyncTask(() => _backupProvider.GetAsync<BackupAppointmentItem>(
                    request,
                    _configuration.BackupRestoreSettings.AppointmentsEndpoint));

                // A page with no items exports nothing, but its token is still followed further
                // down.
                if (response?.Result?.Items?.Any() == true)
                {
                    // The filter is lazy and runs as Parallel.ForEach enumerates it, with a linear
                    // List.Contains lookup per item.
                    var eligibleItems = response.Result.Items.Where(a => successfullyExportedCalendarIds.Contains(a.CalendarId));

                    var parallelOptions = new System.Threading.Tasks.ParallelOptions
                    {
                        MaxDegreeOfParallelism = _configuration.BackupExportThreadCount
                    };

                    // ForEach returns only when the whole page is done, so pages never overlap; an
                    // item failure arrives as an AggregateException that ends paging and reaches
                    // the catch in Process.
                    Parallel.ForEach(eligibleItems, parallelOptions, ExportAppointment);

                    if (!string.IsNullOrEmpty(response.Result?.NextPageToken))
                    {
                        request.NextPageToken = response.Result.NextPageToken;
                    }
                }

                // The loop ends when the response, its result or its token is null or empty; for
                // example, pages carrying tokens t1, t2 and then none make three requests.
                nextPageToken = response?.Result?.NextPageToken;
                if (!string.IsNullOrEmpty(nextPageToken))
                {
                    request.NextPageToken = nextPageToken;
                }
            }
            while (!string.IsNullOrEmpty(nextPageToken));
        }

        /// <summary>
        /// Salts the value with the restore ID and user ID, so "x" hashes
        /// "x_&lt;restoreId&gt;_&lt;userId&gt;" and the same item gives different hashes across
        /// restores or users.
        /// </summary>
        private string SHA1(string v)
        {
            return MelveVia.Migrate.Common.StringUtil.SHA1($"{v}_{_configuration.BackupRestoreSettings.CalendarsAndAppointmentsRestoreId}_{_userStatistics.UserId}");
        }
    }
}
