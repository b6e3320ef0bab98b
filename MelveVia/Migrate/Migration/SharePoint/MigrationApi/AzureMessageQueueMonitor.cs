/*
 * Runs one long-running background task that watches a cloud queue for migration messages and
 * passes each batch of strings to the polling callback. Initialise cancels the previous token,
 * creates a fresh CancellationTokenSource, gets the queue from the container queue manager and
 * starts the monitor on it. It returns early while a task is still running, unless force is set.
 * CancelMonitorMigrationQueue stops the current monitor through the shared token. ThrowIfError
 * lets callers turn a fault in the background task into a FailMigrationException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Common.Logging;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public partial class AzureMessageQueueMonitor : IAzureMessageQueueMonitor
    {
        private readonly IAzureContainerQueueManager _azureContainerQueueManager;
        private readonly IConfigurationResolver _configurationResolver;
        private readonly IMigrationApiJobManager _jobManager;
        private readonly IMigrationApiResultsProcessor _resultsProcessor;
        private static readonly Logger Logger = LogManager.GetLogger(nameof(AzureMessageQueueMonitor));
        /// <summary>
        /// Static, so Initialise calls on every instance of the monitor are serialised by the same
        /// lock.
        /// </summary>
        private static readonly object Locker = new object();
        private bool _isRunning;
        /// <summary>
        /// Starts with a live source so the first Initialise can cancel it without a null check.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();
        private Task _task;

        public AzureMessageQueueMonitor(
            IConfigurationResolver configurationResolver,
            IMigrationApiJobManager migrationApiJobManager,
            IMigrationApiResultsProcessor migrationApiResultsProcessor,
            IAzureContainerQueueManager azureContainerQueueManager)
        {
            _configurationResolver = configurationResolver;
            _jobManager = migrationApiJobManager;
            _resultsProcessor = migrationApiResultsProcessor;
            _azureContainerQueueManager = azureContainerQueueManager;
        }

        public void Initialise(string message = "Initialise Message Queue", bool force = false)
        {
            // Cheap check outside the lock; it is repeated inside because another thread may start
            // a task between the two checks.
            if (_isRunning && _task != null && !_task.IsCompleted && !force)
            {
                return;
            }

            lock (Locker)
            {
                if (_isRunning && _task != null && !_task.IsCompleted && !force)
                {
                    return;
                }

                Logger.Debug(message);
                // Cancelling before the queue lookup stops the old monitor even when the lookup
                // below throws, which leaves no monitor running.
                _source.Cancel();
                _source = new CancellationTokenSource();

                var cloudQueue = _azureContainerQueueManager.CreateCloudQueue();

                if (cloudQueue == null)
                {
                    throw new SharePointMigrationException("Cannot get CrawlingResultsQueue");
                }

                // LongRunning asks the scheduler for a dedicated thread, since the monitor polls
                // until its token is cancelled.
                _task = Task.Factory.StartNew(() =>
                        _azureContainerQueueManager.CreateMonitorMigrationQueue(MonitorDestinationMigrationQueueOnPolling, _source.Token, cloudQueue),
                    TaskCreationOptions.LongRunning);

                _isRunning = true;

                Logger.Debug("Monitor Message Queue Thread is created {0} with managed thread Id {1}", nameof(Thread.CurrentThread.ManagedThreadId),
                    nameof(AzureMessageQueueMonitor));
            }
        }

        public void ThrowIfError()
        {
            if (_task != null && _task.IsFaulted)
            {
                // GetBaseException unwraps the task's AggregateException, so the message comes
                // from the innermost failure.
                throw new FailMigrationException(_task?.Exception?.GetBaseException().Message ?? "Failed to detect job monitor");
            }
        }

        public void CancelMonitorMigrationQueue()
        {
            Logger.Debug("Cancel Destination Migration Queue");
            _source?.Cancel();
        }

        /// <summary>
        /// A null guid yields an empty string; otherwise the out value from the job manager is
        /// returned whatever TryGetJobKey reports.
        /// </summary>
        private string GetJobKey(Guid? guid)
        {
            if (!guid.HasValue)
            {
                return string.Empty;
            }

            _jobManager.TryGetJobKey(guid.Value, out var key);

            return key;
        }
    }
}
