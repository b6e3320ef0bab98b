/*
 * Tracks SharePoint Migration API jobs for one user in concurrent dictionaries keyed by job id:
 * container info, encryption keys, queued log file names and the web id each job was created
 * against. Initialise starts a background task running CreateJobQueueMigrations and creates a
 * fresh blocking collection, which Add then writes container info into. Close marks that
 * collection complete and polls until it drains, calling a caller-supplied exception check on each
 * poll, then waits on the reset event. RetryFailedJob creates a replacement job from a failed
 * job's containers, saves its state and moves the per-job entries to the new id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using LogManager = NLog.LogManager;
using TaskStatus = global::System.Threading.Tasks.TaskStatus;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public partial class MigrationApiJobManager : IMigrationApiJobManager
    {
        /// <summary>
        /// Static, so the double-checked start in Initialise is serialised across every instance,
        /// not just this one.
        /// </summary>
        private static readonly object Lock = new();
        private static readonly NLog.Logger Log = LogManager.GetLogger("MigrationApiJobManager");
        private readonly IAzureContainerManager _azureContainerManager;
        private readonly IConfigurationResolver _configurationResolver;
        private readonly IOneDriveCsom _oneDriveCsom;
        /// <summary>
        /// The per-job dictionaries are keyed by migration job id; RemoveJob, RemoveJobKey and
        /// RetryFailedJob keep them in step when a job is dropped or replaced.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo> _jobContainerInfo = new();
        private readonly ConcurrentDictionary<Guid, string> _jobKeys = new();
        private readonly ConcurrentDictionary<Guid, ConcurrentHashSet<string>> _jobLogFilesFromQueue = new();
        /// <summary>
        /// Maps a migration job id to the web id that RetryFailedJob passes when it creates the
        /// replacement job; a job missing from here cannot be retried.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid> _jobMigrationJobIds = new();
        private readonly IDbAccess _remoteDbAccess;
        private readonly IRetryExecuter _retryExecuter;
        private readonly string _userId;
        private readonly IUserStatistics _userStatistics;
        /// <summary>
        /// Keyed jobs waiting to be tracked; Initialise takes every entry out and hands it to the
        /// progress monitor, so each entry is tracked once.
        /// </summary>
        private readonly ConcurrentBag<(Guid Id, string Key)> _jobsThatHadKeys = new();
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True from Initialise until Close; together with the queue's completion state it decides
        /// whether Initialise must start a new creator task.
        /// </summary>
        private bool _isInitialized;
        private AutoResetEvent _jobCreatorResetEvent;
        /// <summary>
        /// Initialise replaces this with a fresh collection every time it starts the creator task.
        /// </summary>
        private BlockingCollection<IProvisionedMigrationContainersInfo> _jobQueue = new();
        private Task _jobQueueCreatorTask;

        public MigrationApiJobManager(IConfigurationResolver configurationResolver,
            IUserStatistics userStatistics,
            IAzureContainerManager azureContainerManager,
            IDbAccess remoteDbAccess,
            IOneDriveCsom oneDriveCsom,
            IRetryExecuter retryExecuter,
            string userId)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            ThrowIf.Argument.IsNull(azureContainerManager, nameof(azureContainerManager));
            ThrowIf.Argument.IsNull(remoteDbAccess, nameof(remoteDbAccess));
            // userId must be non-empty because it is stored with every saved or deleted job state.
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            _configurationResolver = configurationResolver;
            _userStatistics = userStatistics;
            _azureContainerManager = azureContainerManager;
            _remoteDbAccess = remoteDbAccess;
            _userId = userId;
            _oneDriveCsom = oneDriveCsom;
            _retryExecuter = retryExecuter;
        }

        public void Add(IProvisionedMigrationContainersInfo containersInfo)
        {
            // Throws InvalidOperationException after Close has called CompleteAdding and before
            // Initialise replaces the collection.
            _jobQueue.Add(containersInfo);
        }

        public void AddOrUpdateJobLogFile(Guid id, string fileName)
        {
            // The add factory creates a set holding just this name, and the update delegate adds
            // to the existing set in place, so earlier names are kept; calls for job A with a.log
            // then b.log leave one set holding both and log Count 2.
            var logFilesFromQueue =
                _jobLogFilesFromQueue.AddOrUpdate(id, _ => [fileName], (_, logs) =>
                {
                    logs.Add(fileName);
                    return logs;
                });

            Log.Debug("{Method} Added LogFile: {LogFile} Count: {Count}", nameof(AddOrUpdateJobLogFile), fileName,
                logFilesFromQueue.Count);
        }

        public void CancelQueueJobCreator()
        {
            Log.Debug("Sending cancel signal from the cancellation token");

            // Only signals the token and does not wait for the creator task to stop; does nothing
            // when no token source exists.
            _cancellationTokenSource?.Cancel();
        }

        public void ClearJobContainerInfo()
        {
            _jobContainerInfo.Clear();
        }

        public void ClearJobKeys()
        {
            _jobKeys.Clear();
        }

        public void ClearJobLogs()
        {
            _jobLogFilesFromQueue.Clear();
        }

        public void Close(Action checkExceptions)
        {
            Log.Debug("Queue Stats Job Count <{JobQueueCount}> Status <{JobQueueCreatorStatus}>", _jobQueue.Count,
                _jobQueueCreatorTask?.Status);

            // With no creator task there is nothing to wait for, so Close returns and leaves
            // _isInitialized unchanged.
            if (_jobQueueCreatorTask == null)
            {
                Log.Warn("Task has already completed, it was null");
                return;
            }

            if (_jobQueue == null)
            {
                Log.Warn("Queue has already completed, it was null");
                return;
            }

            // WaitingToRun only produces a warning; the method still completes the queue and
            // waits.
            if (_jobQueueCreatorTask.Status == TaskStatus.WaitingToRun)
            {
                Log.Warn("It looks like the job creation task never started");
            }

            // A task that ran to completion, faulted or was cancelled cannot drain the queue, so
            // waiting would never end; clearing the flag lets the next Initialise start a new
            // task.
            if (_jobQueueCreatorTask.IsCompleted)
            {
                Log.Debug("Task has already completed {JobQueueCreatorStatus}", _jobQueueCreatorTask.Status);
                _isInitialized = false;
                return;
            }

            Log.Debug("Marking adding completed so no more can be added {JobQueueCount}", _jobQueue.Count);

            // After CompleteAdding, IsCompleted becomes true only once every remaining item has
            // been taken, so the loop below waits for the queue to be emptied.
            _jobQueue.CompleteAdding();

            while (!_jobQueue.IsCompleted)
            {
                Log.Trace("Waiting on Job Queue Creator to Complete Current Count <{JobQueueCount}>",
                    _jobQueue.Count);

                // Lets the caller end the wait by throwing; a check that never throws leaves the
                // loop waiting until the queue drains.
                checkExceptions();

                // A thread joining itself never completes, so this acts as a 100 ms pause between
                // polls.
                Thread.CurrentThread.Join(100);
            }

            Log.Debug("Finished waiting for Job Queue Creator the forced shutdown might now be in effect {JobName}",
                nameof(MigrationApiJobManager));

            // Blocks until the event is signalled, then releases it; Initialise creates a new
            // event each time, so the closed one is not reused.
            _jobCreatorResetEvent?.WaitOne();
            _jobCreatorResetEvent?.Close();

            _isInitialized = false;

            Log.Debug("Closed all threads that were running");
        }

        public void DeleteSavedJob(string jobId)
        {
            DeleteSavedJobState(jobId);
        }

        public void Initialise(IMigrationApiManifestBuilder manifestBuilder,
            IMigrationProgressMonitor migrationProgressMonitor, IMigrationApiConfiguration migrationApiConfiguration,
            bool isFolder, UserType userType, string userId)
        {
            // Double-checked: the unlocked test skips the lock when a creator is already running,
            // and the repeat inside the lock stops two callers from both starting one. A completed
            // queue, as Close leaves it, causes a new queue, event and task to be built.
            if (_isInitialized && !_jobQueue.IsCompleted)
            {
                return;
            }

            lock (Lock)
            {
                if (_isInitialized && !_jobQueue.IsCompleted)
                {
                    return;
                }

                _jobQueue = new BlockingCollection<IProvisionedMigrationContainersInfo>();
                _jobCreatorResetEvent = new AutoResetEvent(false);

                _jobQueueCreatorTask = Task.Run(() => CreateJobQueueMigrations(migrationApiConfiguration,
                    migrationProgressMonitor,
                    manifestBuilder, isFolder, userType, userId));

                _isInitialized = true;

                // Drains the pending keyed jobs into the monitor passed in, so each is tracked
                // exactly once with a monitor that exists.
                while (_jobsThatHadKeys.TryTake(out (Guid Id, string Key) job))
                {
                    Log.Debug("Tracking job Id {JobId} with key {JobKey}", job.Id, job.Key);

                    migrationProgressMonitor.TrackJob(job.Id, job.Key);
                }
                Log.Debug("Initialised {Method} {ClassName}", nameof(Initialise), nameof(MigrationApiJobManager));
            }
        }

        public bool IsEmpty(out int count)
        {
            // Counts jobs that have container info, not items still in the queue, so it can report
            // empty while queued work remains.
            count = _jobContainerInfo.Count;
            return count is 0;
        }

        public IReadOnlyCollection<Guid> GetPendingJobIds()
        {
            // Copies the keys, so the caller gets a snapshot that later adds and removes do not
            // change.
            return _jobContainerInfo.Keys.ToArray();
        }

        public void ProcessExistingJobs()
        {
            LoadPendingJobRequests();
        }

        public void RemoveJob(Guid jobId)
        {
            if (!_jobContainerInfo.TryRemove(jobId, out _))
            {
                Log.Debug($@"Failed to remove job {jobId}");
            }
            else
            {
                Log.Debug($@"Removed job {jobId}");
            }

            // The web id entry is removed even when the container info was already gone.
            _jobMigrationJobIds.TryRemove(jobId, out _);
        }

        public void RemoveJobKey(Guid jobId)
        {
            // Jobs created without a key never enter _jobKeys; checking first keeps them from
            // logging a failed removal.
            if (!_jobKeys.ContainsKey(jobId))
            {
                return;
            }

            if (!_jobKeys.TryRemove(jobId, out _))
            {
                Log.Debug($@"Failed to remove key for job {jobId}");
            }
            else
            {
                Log.Debug($@"Removed key for job {jobId}");
            }
        }

        public void ThrowIfError()
        {
            // Only a faulted task throws, while a cancelled or still-running one passes; the base
            // exception's message is surfaced, or a fixed message when none is available.
            if (_jobQueueCreatorTask != null && _jobQueueCreatorTask.IsFaulted)
            {
                throw new FailMigrationException(_jobQueueCreatorTask?.Exception?.GetBaseException().Message ??
                                                 $@"An error occurred trying to create the migration job");
            }
        }

        public void TryAdd(Guid jobId, IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
        {
            if (!_jobContainerInfo.TryAdd(jobId, provisionedMigrationContainersInfo))
            {
                Log.Warn("Container information already exists for job {JobId}", jobId);
            }
        }

        public bool TryGetJobContainerInfo(Guid jobId,
            out IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
        {
            if (_jobContainerInfo.TryGetValue(jobId, out provisionedMigrationContainersInfo))
            {
                return true;
            }

            Log.Warn("Container information does not exist for job {JobId}", jobId);
            return false;
        }

        public void TryGetJobKey(Guid jobId, out string encryptionKey)
        {
            // encryptionKey is left null when there is no entry, and RetryFailedJob treats that as
            // an unencrypted job.
            if (!_jobKeys.TryGetValue(jobId, out encryptionKey))
            {
                Log.Warn("An encryption key does not exist for job {JobId}", jobId);
            }
        }

        public bool TryGetJobLogFile(Guid jobId, out ConcurrentHashSet<string> logFilesFromQueue)
        {
            return _jobLogFilesFromQueue.TryGetValue(jobId, out logFilesFromQueue);
        }

        /// <summary>
        /// Returns Guid.Empty and creates nothing when the failed job lacks container info or a web
        /// id; otherwise the new job reuses the same data and metadata containers and web id.
        /// </summary>
        public Guid RetryFailedJob(Guid failedJobId, string siteUrl)
        {
            if (!TryGetJobContainerInfo(failedJobId, out var provisionedMigrationContainersInfo))
            {
                Log.Warn("No provisioned containers exist for job {FailedJobId}", failedJobId);
                return Guid.Empty;
            }

            if (!_jobMigrationJobIds.TryGetValue(failedJobId, out var webId))
            {
                Log.Warn("No Migration Job Id exists for job {FailedJobId}", failedJobId);
                return Guid.Empty;
            }

            TryGetJobKey(failedJobId, out var encryptionKey);

            Guid migrationJobId;

            // A missing or empty key selects the plain job; otherwise the encrypted variant is
            // used, and the key is recorded under the new id so later lookups and retries find it.
            if (string.IsNullOrEmpty(encryptionKey))
            {
                migrationJobId = MutexLocker.LockAndExecute(() => _oneDriveCsom
                    .CreateMigrationJob(siteUrl, webId, provisionedMigrationContainersInfo.DataContainerUri,
                        provisionedMigrationContainersInfo.MetadataContainerUri), "MigrationApiJobManager" +
                    _configurationResolver.Domain);
            }
            else
            {
                migrationJobId = MutexLocker.LockAndExecute(() => _oneDriveCsom
                        .CreateMigrationJobEncrypted(siteUrl, webId,
                            provisionedMigrationContainersInfo.DataContainerUri,
                            provisionedMigrationContainersInfo.MetadataContainerUri, encryptionKey),
                    "MigrationApiJobManager" + _configurationResolver.Domain);

                _jobKeys.TryAdd(migrationJobId, encryptionKey);
            }

            // The new job's state is saved and its entries added before the failed job's entries
            // are removed, so its data never has to be rebuilt.
            AddMigrationJobState(migrationJobId, siteUrl, encryptionKey);

            TryAdd(migrationJobId, provisionedMigrationContainersInfo);

            _jobMigrationJobIds.TryAdd(migrationJobId, webId);

            // Log names queued for the failed job move to the new id: if failed job A with {a.log}
            // is retried as B and B already holds {b.log}, the merge leaves {b.log, a.log};
            // otherwise B takes A's set as it is.
            if (_jobLogFilesFromQueue.TryRemove(failedJobId, out var logFilesFromQueue))
            {
                _jobLogFilesFromQueue.AddOrUpdate(migrationJobId, _ => logFilesFromQueue,(_, existing) =>
                    {
                        foreach (var file in logFilesFromQueue)
                        {
                            existing.Add(file);
                        }
                        return existing;
                    });
            }

            // RemoveJob also drops the failed job's web id entry; RemoveJobKey does nothing for a
            // job that never had a key.
            RemoveJob(failedJobId);

            RemoveJobKey(failedJobId);

            Log.Info("Adding new migration job {MigrationJobId} for {FailedJobId}", migrationJobId, failedJobId);

            return migrationJobId;
        }

        private void DeleteSavedJobState(string jobId)
        {
            // Builds a record from the current configuration and user only to delete the saved job
            // with this id.
            new InternalSharePointMigrationApiImportJob(_configurationResolver.Configuration, _userId).Delete(jobId);
        }

        private void AddMigrationJobState(Guid migrationJobId, string siteUrl, string encryptionKey)
        {
            // Saves the job with its site, storage queue type and configuration name; a null key
            // is stored as an empty string.
            new InternalSharePointMigrationApiImportJob(_configurationResolver.Configuration, _userId)
            {
                Id = migrationJobId.ToString(),
                QueueType = _configurationResolver.MigrationApiAzureStorage.ToString(),
                SiteUrl = siteUrl,
                ConfigurationId = _configurationResolver.Configuration.ApplicationName,
                EncryptionKey = string.IsNullOrEmpty(encryptionKey) ? string.Empty : encryptionKey
            }.Save();
        }

        private void UploadFilesForNewJob(IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo,
            IMigrationApiManifestBuilder manifestBuilder, UserType userType, string id)
        {
            Log.Debug("Uploading files to {ContainerId} for new job", provisionedMigrationContainersInfo.ContainerId);

            var metadataContainer = provisionedMigrationContainersInfo.MetadataContainer;
            var encryptionKey = provisionedMigrationContainersInfo.EncryptionKey;

            // Parallel.Invoke returns only after all five uploads finish; if any of them throws,
            // it raises an AggregateException once the rest complete, and the temp-file removal
            // below is skipped.
            Parallel.Invoke(
                () =>
                {
                    using var stream = manifestBuilder.Requirements();
                    _azureContainerManager.UploadObject(
                        metadataContainer.GetBlockBlobReference(Constants.RequirementsFileName),
                        stream, encryptionKey, Constants.RequirementsFileName);
                },
                () =>
                {
                    // The export settings are built from the configuration, user type and id at
                    // upload time.
                    using var stream = manifestBuilder.ExportSettings(
                        MigrationApiExportSettingsHelper.GetMigrationApiExportSettings(
                            _configurationResolver.Configuration,
                            userType, id));
                    _azureContainerManager.UploadObject(
                        metadataContainer.GetBlockBlobReference(Constants.ExportSettingsFileName),
                        stream, encryptionKey, Constants.ExportSettingsFileName);
                },
                () =>
                {
                    using var stream =
                        manifestBuilder.UserGroupMap(provisionedMigrationContainersInfo.UserGroupMapTempFile);
                    _azureContainerManager.UploadObject(
                        metadataContainer.GetBlockBlobReference(Constants.UserGroupMapFileName),
                        stream, encryptionKey, Constants.UserGroupMapFileName);
                },
                () =>
                {
                    using var stream = manifestBuilder.SystemData();
                    _azureContainerManager.UploadObject(
                        metadataContainer.GetBlockBlobReference(Constants.SystemDataFileName),
                        stream, encryptionKey, Constants.SystemDataFileName);
                },
                () =>
                {
                    using var stream = manifestBuilder.Manifest(provisionedMigrationContainersInfo.ManifestTempFile);
                    _azureContainerManager.UploadObject(
                        metadataContainer.GetBlockBlobReference(Constants.ManifestFileName),
                        stream, encryptionKey, Constants.ManifestFileName);
                });

            // The temp files are deleted only after the manifest builder has read them for the
            // uploads above.
            SafeFileUtils.RemoveFileSafe(provisionedMigrationContainersInfo.UserGroupMapTempFile);
            SafeFileUtils.RemoveFileSafe(provisionedMigrationContainersInfo.ManifestTempFile);
        }
    }
}
