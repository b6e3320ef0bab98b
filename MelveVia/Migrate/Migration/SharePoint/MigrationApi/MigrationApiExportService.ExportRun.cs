/*
 * Runs one export. It clears the per-run collections, creates the containers, turns the folders
 * under the configured path into jobs, and then polls those jobs. Each pass asks for the progress
 * of every job not yet complete, keeping each job's next token so that the following request
 * continues from it. The parsed logs go to ProcessMessages, and the method returns once that
 * reports true. Between passes it sleeps for an interval that depends on the pass count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// The run half: creates the manifest container and the read jobs for a list, then follows the
    /// jobs' progress until every job has ended, reading each manifest as it is written.
    /// </summary>
    public partial class MigrationApiExportService
    {
        /// <summary>
        /// A shared count of jobs created; it changes only through Interlocked, so concurrent
        /// callers each get a distinct number.
        /// </summary>
        private int _itemsCount;

        public void Process(IMigrationExportConfiguration migrationExportConfiguration)
        {
            ThrowIf.Argument.IsNull(migrationExportConfiguration, nameof(migrationExportConfiguration));
            _migrationExportConfiguration = migrationExportConfiguration;

            // Clearing these first means a second call to Process does not poll or read the jobs
            // of an earlier call.
            JobPaths.Clear();
            JobIdIsCompleteStatus.Clear();
            _satelliteManifestFilesList.Clear();

            CreateExportContainers();
            ProcessSharePointFolderObjects(migrationExportConfiguration.AbsolutePath);
            CreateJobs(_asyncReadOptions);

            var woHadJobQueued = false;
            var totalJobsComplete = 0;
            var statusPollCount = 0;
            var progressTokens = new Dictionary<Guid, string>();

            // If no job was created, the loop never runs and the method returns at once.
            while (JobIdIsCompleteStatus.Any())
            {
                var messages = new List<MigrationApiMessage>();
                foreach (var jobId in JobIdIsCompleteStatus.Where(job => !job.Value).Select(job => job.Key).ToList())
                {
                    // The first request for a job uses an empty token.
                    var nextToken = progressTokens.TryGetValue(jobId, out var token) ? token : string.Empty;
                    var progress = _oneDriveCsom.GetMigrationJobProgress(_migrationExportConfiguration.SiteUrl, jobId, nextToken);
                    // A null progress result stores a null token and passes null logs on to
                    // ParseLogs.
                    progressTokens[jobId] = progress?.NextToken;
                    messages.AddRange(MigrationProgressEventRouter.ParseLogs(progress?.Logs));
                }

                if (ProcessMessages(false, _userStatistics, messages, ref woHadJobQueued, ref totalJobsComplete))
                {
                    Logger.Debug("All {0} export jobs ended, {1} manifests read", JobIdIsCompleteStatus.Count, totalJobsComplete);
                    return;
                }

                // The pass count grows by one each pass and is handed to GetSleepInterval.
                Thread.Sleep(GetSleepInterval(false, statusPollCount++));
            }
        }

        private ICloudContainerWrapper CreateIfNotExist(string containerName)
        {
            var container = _azureServiceWrapper.CloudBlobClientWrapper.GetContainerReference(containerName);
            // CreateIfNotExists leaves an existing container in place; a failing call goes through
            // the retry executer.
            _retryExecuter.Execute(() => container.CreateIfNotExists(), "CreateIfNotExists " + containerName);
            return container;
        }

        /// <summary>
        /// Counts the export jobs created so far and shows the count in the user's status.
        /// </summary>
        private void AddToItemsCount(bool isMultiple, IUserStatistics userStatistics)
        {
            var count = Interlocked.Increment(ref _itemsCount);
            // For example, the third call with isMultiple true shows "EXPORT JOBS:3 (multiple
            // folders)".
            userStatistics?.UpdateStatus($"EXPORT JOBS:{count}{(isMultiple ? " (multiple folders)" : string.Empty)}", MigrationState.Active);
        }
    }
}
