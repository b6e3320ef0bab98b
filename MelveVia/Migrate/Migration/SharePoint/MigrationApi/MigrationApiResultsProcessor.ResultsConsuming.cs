using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

/// <summary>
/// The consuming half: each job event is turned into item results (the items a job error names
/// fail, the rest of the package succeeds when the job ends, everything fails on a fatal end), and
/// the job's log files are archived.
/// </summary>
public partial class MigrationApiResultsProcessor
{
    private void CheckResultsJobs()
    {
        try
        {
            foreach (var resultsJob in resultsJobs.GetConsumingEnumerable())
            {
                ThrowExceptionIfFailedWithAnyFatalErrors(resultsJob);

                var jobId = resultsJob.JobId;
                if (!TryGetProvisionedContainerBaseName(resultsJob, jobId, out var containerInfo))
                {
                    continue;
                }

                provisionedJobContainersByJobId.TryAdd(jobId, containerInfo);

                if (resultsJob.MigrationStatus == MigrationStatus.JobError)
                {
                    var item = InternalSharePointItemImportHelper.GetBySharePointUniqueId(configurationResolver.Configuration, userId, resultsJob.Result?.Id);
                    if (item != null)
                    {
                        failedJobIds.Add(jobId);
                        ReportItem(item.DocumentOriginalLocation, jobId, true, resultsJob.Result?.Reason);
                        containerInfo.DocumentIdsResults.Remove(item.DocumentOriginalLocation);
                    }

                    continue;
                }

                var failed = completedStatusSet.Contains(resultsJob.MigrationStatus);
                foreach (var originalLocation in containerInfo.DocumentIdsResults.ToList())
                {
                    ReportItem(originalLocation, jobId, failed, failed ? resultsJob.FatalErrorMessage : null);
                }

                completedJobIds.Add(jobId);
                migrationApiJobManager.RemoveJob(jobId);
                migrationApiJobManager.RemoveJobKey(jobId);
            }
        }
        finally
        {
            resultsJobsTaskChanged?.Set();
        }
    }

    /// <summary>
    /// Records the result of the document at the original location under its own id, with the
    /// destination path, unique id and list item id as extra detail.
    /// </summary>
    private void ReportItem(string originalLocation, Guid jobId, bool failed, string reason)
    {
        InternalSharePointItemImportHelper.TryGetItemByOriginalLocationOrDocumentId(configurationResolver.Configuration, userId,
            originalLocation, listId, out var item);

        var document = dbAccess.GetEntries(new Dictionary<string, object> { { "OriginalLocation", originalLocation } }, false)
            .Select(entry =>
            {
                var loaded = new InternalDocument(configurationResolver.Configuration, userId);
                return loaded.Load(entry.Id) ? loaded : null;
            })
            .FirstOrDefault(loaded => loaded != null);

        var documentId = document?.Id ?? originalLocation;
        var extraDetail = item == null
            ? reason
            : ExtraResultTemplate(document?.IsFolder ?? false, item.Path, item.ListItemUniqueId, item.ListItemId, reason);

        AddProcessed(documentId, document?.FileName ?? Path.GetFileName(originalLocation), item?.Size ?? document?.FileSize ?? 0,
            failed ? 500 : 200, item?.Hash ?? document?.Hash, jobId, document?.FailedItemRetry, failed, extraDetail,
            document != null && document.ParentFolders.Contains(orphanFolderId));
    }

    /// <summary>
    /// Downloads each log file the job wrote into its metadata container and adds it to the
    /// archive; a file that is archived leaves the job's list.
    /// </summary>
    private void ProcessAllLevelsInLogContext(Guid jobId, IProvisionedMigrationContainersInfo containerInfo, ConcurrentHashSet<string> logFile)
    {
        migrationApiJobManager.TryGetJobKey(jobId, out var encryptionKey);

        foreach (var logFileName in logFile.ToList())
        {
            var tempFile = configurationResolver.Configuration.StorageContext.GetTempFileName(configurationResolver.Configuration.ApplicationName);
            try
            {
                _azureContainerManager.DownloadLogFile(containerInfo.MetadataContainer, encryptionKey ?? containerInfo.EncryptionKey, false, tempFile, logFileName);
                migrationApiLogFileArchiver.AddLogFile(tempFile, $"{jobId}_{Path.GetFileName(logFileName)}");
                logFile.Remove(logFileName);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Could not archive log file {LogFile} of job {JobId}", logFileName, jobId);
                SafeFileUtils.RemoveFileSafe(tempFile);
            }
        }
    }
}
