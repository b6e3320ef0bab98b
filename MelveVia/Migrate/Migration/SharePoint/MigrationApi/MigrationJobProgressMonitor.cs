/*
 * Watches tracked migration jobs from a background loop, MonitoringLoopAsync, which Initialise
 * starts on its own thread with a fresh cancellation token. Jobs are registered through TrackJob
 * into a concurrent dictionary. TrackJob and WaitForTrackedJobsToComplete signal pollEvent so the
 * loop does not have to wait out its interval. CalculatePollingInterval lengthens the wait by a
 * fixed step for each unit of the smallest sort-order value among tracked jobs, capped at five
 * minutes. CancelMonitoring and Dispose cancel the token and wait a bounded time for the loop to
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using JetBrains.Annotations;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

public partial class MigrationJobProgressMonitor : IMigrationProgressMonitor, IDisposable
{
    private static readonly Logger                               logger        = LogManager.GetLogger( nameof(MigrationJobProgressMonitor) );
    /// <summary>
    /// Static, so Initialise and CancelMonitoring are serialised across every monitor instance.
    /// </summary>
    private static readonly object @lock = new();
    /// <summary>
    /// Jobs keyed by id; TryAdd in TrackJob keeps one entry per job, and an empty dictionary is
    /// what WaitForTrackedJobsToComplete waits for.
    /// </summary>
    private readonly   ConcurrentDictionary<Guid, ExportRecord>   trackedJobs  = new();
    /// <summary>
    /// Auto-reset, so each Set releases a single wait and then resets.
    /// </summary>
    private readonly   AutoResetEvent                             pollEvent     = new( false );
    private readonly   ConcurrentDictionary<Guid, int>            jobConsecutiveEmptyPollCounts = new();

    private readonly IOneDriveCsom                   oneDriveCsom;
    private readonly IMigrationApiJobManager         migrationApiJobManager;
    private readonly IMigrationApiResultsProcessor   migrationApiResultsProcessor;

    private Task            monitoringTask;
    private bool            isInitialised;
    private bool            isDisposed;
    /// <summary>
    /// Replaced on every Initialise, so each run of the loop has its own token.
    /// </summary>
    private CancellationTokenSource cancellationTokenSource = new();

    private readonly TimeSpan basePollingInterval;
    private readonly TimeSpan minInterJobDelay;
    private static readonly TimeSpan maxPollingInterval = TimeSpan.FromMinutes( 5 );
    private readonly int maxConsecutiveEmptyPolls;
    /// <summary>
    /// Added once for each unit of the smallest GetSortOrder value among tracked jobs. With a 60 s
    /// base and a 60 s step, a value of 3 gives 240 s, and a value of 5 gives 360 s, which the
    /// five-minute maxPollingInterval cuts to 300 s.
    /// </summary>
    private readonly int backoffIncrementSeconds;

    /// <summary>
    /// Unset tuning values default to a 60 s base interval, a 5 s minimum delay between jobs, 24
    /// consecutive empty polls and a 60 s backoff step.
    /// </summary>
    public MigrationJobProgressMonitor( [NotNull] IOneDriveCsom                    oneDriveCsom,
                                        [NotNull] IMigrationApiJobManager          migrationApiJobManager,
                                        IMigrationApiResultsProcessor   migrationApiResultsProcessor,
                                        TimeSpan?                       basePollingInterval = null,
                                        TimeSpan?                       minInterJobDelay = null,
                                        int?                            maxConsecutiveEmptyPolls = null,
                                        int?                            backoffIncrementSeconds = null )
    {
        this.oneDriveCsom            = oneDriveCsom;
        this.migrationApiJobManager  = migrationApiJobManager;
        this.migrationApiResultsProcessor = migrationApiResultsProcessor;
        this.basePollingInterval     = basePollingInterval ?? TimeSpan.FromSeconds( 60 );
        this.minInterJobDelay        = minInterJobDelay ?? TimeSpan.FromSeconds( 5 );
        this.maxConsecutiveEmptyPolls = maxConsecutiveEmptyPolls ?? 24;
        this.backoffIncrementSeconds  = backoffIncrementSeconds ?? 60;
    }

    /// <summary>
    /// Restarts the loop unless one is already running, in which case only force restarts it. The
    /// check is repeated under the lock so concurrent callers start at most one loop.
    /// </summary>
    public void Initialise( string message = "Initialise Migration Progress Monitor", bool force = false )
    {
        if ( isInitialised && monitoringTask != null && !monitoringTask.IsCompleted && !force )
            return;
        lock ( @lock )
        {
            if ( isInitialised && monitoringTask != null && !monitoringTask.IsCompleted && !force )
                return;
            logger.Debug( message );
            // Cancels the old token and waits up to 10 s for the old loop to end; an
            // AggregateException holding anything other than cancellations reaches the caller.
            cancellationTokenSource.Cancel();

            if ( monitoringTask is { IsCompleted: false } )
            {
                try
                {
                    monitoringTask.Wait( TimeSpan.FromSeconds( 10 ) );
                }
                catch ( AggregateException ex ) when ( ex.InnerExceptions.All( e => e is OperationCanceledException ) )
                {
                    logger.Debug( "Previous task was cancelled as expected" );
                }
            }

            // The old source is disposed only after the wait, then replaced so the new loop does
            // not start with a cancelled token.
            cancellationTokenSource.Dispose();
            cancellationTokenSource = new();

            var token = cancellationTokenSource.Token;
            // LongRunning gives the loop its own thread. The lambda returns MonitoringLoopAsync's
            // task, which is unwrapped so monitoringTask represents the loop's completion.
            monitoringTask = Task.Factory.StartNew( () => MonitoringLoopAsync( token ),
                                                    TaskCreationOptions.LongRunning ).Unwrap();
            isInitialised = true;
            logger.Debug( "{OperationName} for {Class} has started", nameof(Initialise),
                          nameof(MigrationJobProgressMonitor) );
        }
    }

    /// <summary>
    /// Turns a faulted loop into FailMigrationException; a running, cancelled or never-started loop
    /// passes without error.
    /// </summary>
    public void ThrowIfError()
    {
        if ( monitoringTask != null && monitoringTask.IsFaulted )
        {
            throw new FailMigrationException( monitoringTask?.Exception?.GetBaseException()?.Message ??
                                              "Migration Api Job Failed" );
        }
    }

    public bool IsDisposed => isDisposed;

    /// <summary>
    /// Returns true if no jobs are tracked by the deadline. It removes no jobs itself; it only
    /// wakes the poller every 200 ms and checks the dictionary. Once disposed, it reports the
    /// current state without waiting.
    /// </summary>
    public bool WaitForTrackedJobsToComplete( TimeSpan timeout )
    {
        if ( isDisposed )
        {
            return !trackedJobs.Any();
        }

        var deadline = DateTime.UtcNow + timeout;

        WakePoller(); // kick off an immediate check

        while ( trackedJobs.Any() && DateTime.UtcNow < deadline )
        {
            Thread.Sleep( 200 );
            WakePoller();
        }

        return !trackedJobs.Any();
    }

    public IReadOnlyCollection<Guid> GetTrackedJobIds() => trackedJobs.Keys.ToArray();

    private void WakePoller()
    {
        try
        {
            pollEvent.Set();
        }
        catch ( ObjectDisposedException )
        {
            // monitor was closed/disposed while kicking it — nothing to wake
        }
    }

    /// <summary>
    /// Stops the loop and marks the monitor uninitialised so the next Initialise starts a new one.
    /// Cancelling is done under the lock so it does not race with Initialise replacing the token
    /// source; the wait is limited to 30 s.
    /// </summary>
    public void CancelMonitoring()
    {
        logger.Debug( "CancelMonitoring called" );
        Task taskToWait;

        lock ( @lock )
        {
            try
            {
                cancellationTokenSource?.Cancel();
            }
            catch ( ObjectDisposedException )
            {
                // Token source already disposed
                logger.Debug( "Token source already disposed" );
            }

            taskToWait    = monitoringTask;
            isInitialised = false;
        }

        // Wait outside of lock to avoid blocking, but hold reference
        if ( taskToWait != null && !taskToWait.IsCompleted )
        {
            try
            {
                if ( !taskToWait.Wait( TimeSpan.FromSeconds( 30 ) ) )
                {
                    logger.Warn( "CancelMonitoring: Task did not complete within timeout" );
                }
            }
            catch ( AggregateException ex )
            {
                if ( ex.InnerExceptions.All( e => e is OperationCanceledException ) )
                {
                    logger.Debug( "Task cancelled as expected" );
                }
                else
                {
                    logger.Warn( ex, "Exception while waiting for task cancellation" );
                }
            }
        }
    }

    /// <summary>
    /// isDisposed is set first so TrackJob starts rejecting jobs; the loop gets up to 5 s to stop
    /// before the token source and the event are disposed.
    /// </summary>
    public void Dispose()
    {
        if ( isDisposed )
            return;

        isDisposed = true;

        try
        {
            cancellationTokenSource?.Cancel();
        }
        catch ( ObjectDisposedException )
        {
            // Token source already disposed, nothing to cancel
        }

        try
        {
            if ( monitoringTask != null && !monitoringTask.Wait( TimeSpan.FromSeconds( 5 ) ) )
            {
                logger.Warn( "Dispose: Monitoring task did not complete within timeout, proceeding anyway" );
            }
        }
        catch ( AggregateException )
        {
            // Task cancelled or faulted during disposal, this is acceptable
        }

        cancellationTokenSource?.Dispose();
        pollEvent?.Dispose();
    }

    /// <summary>
    /// Tracks a track records job for monitoring.
    /// </summary>
    /// <param name="jobId">The unique job identifier.</param>
    /// <param name="siteUrl">The site to query the job status.</param>
    public void TrackJob( Guid jobId, string siteUrl )
    {
        ThrowIf.Argument.IsEmpty( siteUrl, nameof(siteUrl) );

        if ( isDisposed )
        {
            logger.Warn( "Ignoring TrackJob for {JobId} because monitor is disposed", jobId );
            return;
        }

        // TryAdd keeps the first site URL for a job and only logs a warning for a duplicate. A new
        // job wakes the poller so it is checked without waiting for the interval.
        if ( trackedJobs.TryAdd( jobId, new( jobId, siteUrl ) ) )
        {
            logger.Debug( "Now tracking specific job {JobId} at site {SiteUrl}", jobId, siteUrl );
            WakePoller();
        }
        else
        {
            logger.Warn( "Trying to track job {JobId} but it's already being tracked", jobId );
        }
    }

    /// <summary>
    /// Calculates the next polling interval using backoff strategy.
    /// </summary>
    private TimeSpan CalculatePollingInterval( bool hasTrackedJobs )
    {
        // Use base interval if there are no tracked jobs
        if ( !hasTrackedJobs || !trackedJobs.Values.Any() )
        {
            // Also reached when the caller passes false for hasTrackedJobs, even if the dictionary
            // has entries.
            return basePollingInterval;
        }

        // Find the lowest count across all tracked jobs
        var maxConsecutiveEmptyCount = trackedJobs.Values.Min( t => t.GetSortOrder() );

        // Calculate backoff: base interval + (empty count * increment)
        var calculatedInterval =
            basePollingInterval + TimeSpan.FromSeconds( maxConsecutiveEmptyCount * backoffIncrementSeconds );

        // Cap at maximum polling interval
        return calculatedInterval > maxPollingInterval ? maxPollingInterval : calculatedInterval;
    }

    private static bool IsThrottleException( Exception ex )
    {
        // Walks the exception and its inner exceptions, returning true at the first WebException
        // whose response is HTTP 429 Too Many Requests.
        for ( var current = ex; current != null; current = current.InnerException )
        {
            if ( current is WebException webEx && webEx.Response is HttpWebResponse { StatusCode: HttpStatusCode.TooManyRequests } ) 
            {
                return true;
            }
        }

        return false;
    }
}
