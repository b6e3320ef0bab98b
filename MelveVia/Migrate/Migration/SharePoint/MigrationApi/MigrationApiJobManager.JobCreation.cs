/*
 * Creates migration jobs and restores jobs left from earlier runs. The creation loop blocks on the
 * job queue. For each package it uploads the metadata files and creates an encrypted or plain job
 * inside a named lock. It then registers the job id with its key, state, containers and web, and
 * starts progress tracking. The loader reads this user's saved jobs and keeps those of the current
 * configuration, with their keys, for later tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// The job half: turns each queued package into a migration job (after its metadata files are
    /// uploaded), and picks up the jobs an earlier run left unfinished.
    /// </summary>
    public partial class MigrationApiJobManager
    {
        private void CreateJobQueueMigrations(IMigrationApiConfiguration migrationApiConfiguration,
            IMigrationProgressMonitor migrationProgressMonitor, IMigrationApiManifestBuilder manifestBuilder,
            bool isFolder, UserType userType, string userId)
        {
            // A new token source is created on each call; cancelling it ends the consuming loop
            // through OperationCanceledException.
            _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // GetConsumingEnumerable waits for the next package and stops only when the queue
                // is marked complete or the token is cancelled.
                foreach (var containersInfo in _jobQueue.GetConsumingEnumerable(_cancellationTokenSource.Token))
                {
                    // Uploads come first; the job is created afterwards from the same containers'
                    // URIs.
                    UploadFilesForNewJob(containersInfo, manifestBuilder, userType, userId);

                    var siteUrl = migrationApiConfiguration.SiteUrl;
                    var webId = migrationApiConfiguration.WebId;
                    var encryptionKey = containersInfo.EncryptionKey;
                    // The call runs in MutexLocker.LockAndExecute under a name that includes the
                    // domain; a non-empty key selects CreateMigrationJobEncrypted.
                    var migrationJobId = MutexLocker.LockAndExecute(() => string.IsNullOrEmpty(encryptionKey)
                            ? _oneDriveCsom.CreateMigrationJob(siteUrl, webId, containersInfo.DataContainerUri, containersInfo.MetadataContainerUri)
                            : _oneDriveCsom.CreateMigrationJobEncrypted(siteUrl, webId, containersInfo.DataContainerUri, containersInfo.MetadataContainerUri, encryptionKey),
                        "MigrationApiJobManager" + _configurationResolver.Domain);

                    // Only encrypted jobs get a key entry; TryAdd leaves an existing entry for the
                    // same id unchanged.
                    if (!string.IsNullOrEmpty(encryptionKey))
                    {
                        _jobKeys.TryAdd(migrationJobId, encryptionKey);
                    }

                    AddMigrationJobState(migrationJobId, siteUrl, encryptionKey);
                    TryAdd(migrationJobId, containersInfo);
                    _jobMigrationJobIds.TryAdd(migrationJobId, webId);
                    // Tracking starts only after the key, state, containers and web have been
                    // registered for the job.
                    migrationProgressMonitor.TrackJob(migrationJobId, siteUrl);

                    Log.Debug("Migration job {JobId} created for container {ContainerId} with {Count} {Kind}", migrationJobId,
                        containersInfo.ContainerId, containersInfo.PackageCount, isFolder ? "folders" : "items");
                    _userStatistics?.UpdateStatus($"Importing: migration job created for {containersInfo.PackageCount} items",
                        _userStatistics.GetCurrentState());
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop with a warning; any other exception propagates after
                // the finally block runs.
                Log.Warn("Creation of migration jobs was cancelled");
            }
            finally
            {
                // Set in every case, so whoever waits on the event is released whether the loop
                // ended normally, was cancelled or threw.
                _jobCreatorResetEvent?.Set();
            }
        }

        /// <summary>
        /// Jobs saved by an earlier run of this user are tracked again: their keys come back, and
        /// each is handed to the progress monitor by the next Initialise.
        /// </summary>
        private void LoadPendingJobRequests()
        {
            var dbAccess = DbAccessFactory.Create(_configurationResolver.Configuration, typeof(InternalSharePointMigrationApiImportJob), _userId, true, false, false);
            // Entries are filtered by this user's key, and Distinct keeps each id once.
            var constraints = new Dictionary<string, object> { { "UserKey", _userId } };

            foreach (var id in dbAccess.GetEntries(constraints, false).Select(entry => entry.Id).Distinct())
            {
                var job = new InternalSharePointMigrationApiImportJob(_configurationResolver.Configuration, _userId);
                // An entry is skipped if it fails to load, if its id is not a GUID, or if it
                // belongs to another configuration; the configuration is compared
                // case-insensitively with ApplicationName.
                if (!job.Load(id) || !Guid.TryParse(job.Id, out var jobId) ||
                    !string.Equals(job.ConfigurationId, _configurationResolver.Configuration.ApplicationName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(job.EncryptionKey))
                {
                    _jobKeys.TryAdd(jobId, job.EncryptionKey);
                }

                Log.Debug("Pending migration job {JobId} of an earlier run", jobId);
                // Jobs without a key are kept as well; only the key registration above depends on
                // having one.
                _jobsThatHadKeys.Add((jobId, job.SiteUrl));
            }
        }
    }
}
