/*
 * Polls the progress log of each tracked migration job in a loop, keeping per job the token its
 * log was read up to so each poll asks only for newer messages. Parsed messages go to the router
 * together with the job manager and results processor. A job leaves tracking, along with its token
 * and empty-poll count, when a message reports its end, fatal error or deletion, or when it stays
 * silent for too many polls in a row. The empty-poll count is also set as the job's sort order.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

/// <summary>
/// The polling half: reads each tracked job's new progress messages and routes them, until the
/// job ends or stays silent too long.
/// </summary>
public partial class MigrationJobProgressMonitor
{
    /// <summary>
    /// Where each job's progress was read up to.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, string> jobProgressTokens = new();

    private async Task MonitoringLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // The wait ends early when pollEvent is signalled or the token is cancelled; the
            // interval depends only on whether any job is tracked.
            var interval = CalculatePollingInterval(!trackedJobs.IsEmpty);
            WaitHandle.WaitAny(new[] { pollEvent, token.WaitHandle }, interval);

            // ToList fixes the set of jobs for this cycle, as PollJob may remove jobs from
            // trackedJobs while the loop runs.
            foreach (var job in trackedJobs.Values.ToList())
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }

                PollJob(job);

                try
                {
                    // Cancellation during the pause between jobs ends the loop quietly instead of
                    // throwing.
                    await Task.Delay(minInterJobDelay, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }

    private void PollJob(ExportRecord job)
    {
        var jobId = job.GetRecordId();
        // Only throttling exceptions are caught here; any other leaves PollJob and ends
        // MonitoringLoopAsync.
        try
        {
            // The first read starts from the beginning of the log: an empty token, as null ends
            // the read before it starts.
            var nextToken = jobProgressTokens.TryGetValue(jobId, out var token) ? token : string.Empty;
            var progress = oneDriveCsom.GetMigrationJobProgress(job.GetDisplayName(), jobId, nextToken);
            // A missing or empty next token keeps the previous one, so the next poll reads from
            // the same place.
            if (!string.IsNullOrEmpty(progress?.NextToken))
            {
                jobProgressTokens[jobId] = progress.NextToken;
            }

            var messages = MigrationProgressEventRouter.ParseLogs(progress?.Logs);
            job.SetLastModified(DateTime.UtcNow);

            if (messages.Any())
            {
                // Any message resets the silent streak: after 3 silent polls, one message sets the
                // count back to 0.
                jobConsecutiveEmptyPollCounts[jobId] = 0;
                job.SetSortOrder(0);
                MigrationProgressEventRouter.RouteEvents(messages, migrationApiJobManager, migrationApiResultsProcessor);

                if (messages.Any(message => message.Event is MigrationStatus.JobEnd or MigrationStatus.JobFatalError or MigrationStatus.JobDeleted))
                {
                    StopTracking(jobId);
                }

                return;
            }

            // The first silent poll stores 1; with a limit of 5, the fifth silent poll in a row
            // stops tracking.
            var emptyPolls = jobConsecutiveEmptyPollCounts.AddOrUpdate(jobId, 1, (_, count) => count + 1);
            job.SetSortOrder(emptyPolls);
            if (emptyPolls >= maxConsecutiveEmptyPolls)
            {
                logger.Warn("Job {JobId} sent no progress in {Count} polls and is no longer tracked", jobId, emptyPolls);
                StopTracking(jobId);
            }
        }
        catch (Exception ex) when (IsThrottleException(ex))
        {
            logger.Warn("Throttled while reading the progress of job {JobId}; polling slows down", jobId);
            // Throttling raises the count and sort order like a silent poll but is not checked
            // against the limit.
            job.SetSortOrder(jobConsecutiveEmptyPollCounts.AddOrUpdate(jobId, 1, (_, count) => count + 1));
        }
    }

    private void StopTracking(Guid jobId)
    {
        trackedJobs.TryRemove(jobId, out _);
        jobConsecutiveEmptyPollCounts.TryRemove(jobId, out _);
        jobProgressTokens.TryRemove(jobId, out _);
        logger.Debug("Stopped tracking job {JobId}", jobId);
    }
}
