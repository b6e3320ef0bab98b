/*
 * Exports a user's tasks from cloud storage. Every metadata object under the user's Tasks prefix
 * is listed batch by batch, read back as a task, and handed to a per-task item exporter. Task ids
 * seen in the current run are tracked, so duplicate metadata entries export a task only once.
 * Tasks outside the configured date range are skipped.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using NLog;
namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class CloudStorageTaskExporter : CloudStorageExporter
    {
        private static readonly Logger _NLogger = LogManager.GetCurrentClassLogger();

        public CloudStorageTaskExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService) :
            base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.Tasks)
        {
        }
        public void ProcessTasks()
        {
            _userStatistics.UpdateStatus("Processing Tasks", MigrationState.InProgress);
            // A fresh set is made per run and cleared in finally, so ids from an earlier run never
            // suppress tasks.
            _exportedIds = new HybridSet<string>(true);
            try
            {
                // No dates are passed, so this yields one prefix covering every stored date of the
                // user's tasks.
                var prefiexes = _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType);
                foreach (var prefix in prefiexes)
                {
                    _storageService.ListObjects(prefix, ProcessBatchOfResults);
                }
            }
            catch (Exception ex)
            {
                // When the user stopped the run, the failure is rethrown without an error log.
                if (!Controller.Stop)
                {
                    _NLogger.Error(ex, "Task backup process failed.");
                }
                throw;
            }
            finally
            {
                _exportedIds.Clear();
            }
        }
        private void ProcessBatchOfResults(List<InternalCloudStorageObject> items)
        {
            foreach (var item in items)
            {
                ProcessItem(item);
            }
        }
        private void ProcessItem(InternalCloudStorageObject item)
        {
            if (Controller.Stop)
            {
                // Throwing inside the listing callback ends the whole ListObjects call and
                // ProcessTasks.
                throw new Exception("Backup was stopped by User.");
            }
            var task = GetObjectFromMetadata<InternalTask>(item.Id!);
            if (task == default)
            {
                _NLogger.Warn("Processed event is empty for metadata {0}.", item.Url!);
                return;
            }
            if (!_exportedIds.Add(task.Id!))
            {
                return; // already processed due to multiple metadata entries 
            }
            if (!TaskFilter.CheckTaskDateIsInRange(_configuration, task))
            {
                return;
            }
            // The item exporter is disposed after each task is saved.
            using var exporter = new CloudStorageItemExporter(_configuration, _userConfiguration, _userStatistics, task.Id!, MessageType.Task);
            exporter.SaveTask(item, task, GetRepeatingItemContent);
        }
    }
}
