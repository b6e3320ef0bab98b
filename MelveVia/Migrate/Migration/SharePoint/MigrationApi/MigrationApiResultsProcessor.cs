/*
 * Collects migration job results on a producer–consumer queue and turns item outcomes into export
 * results. Callers call Initialise with the list URL, which replaces the BlockingCollection of
 * ResultsJob that Add fills and starts CheckResultsJobs as a background task. Close then completes
 * adding and waits for that task, running a caller check between waits, before it archives job log
 * files and resets so Initialise can start again. AddProcessed records each SharePoint item once
 * per job in a SQLite-backed dictionary before handing it to ItemResultsHelper. Completed and
 * failed job ids and the provisioned containers per job are held in concurrent collections, and
 * Clear resets them together with the job manager's keys, container info and logs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using JetBrains.Annotations;
using NLog;
using TaskStatus = global::System.Threading.Tasks.TaskStatus;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

public partial class MigrationApiResultsProcessor : IMigrationApiResultsProcessor, IDisposable
{
    private static readonly Logger logger = LogManager.GetLogger( nameof(MigrationApiResultsProcessor) );
    /// <summary>
    /// Static, so one lock guards Initialise across every instance of the processor, not just this
    /// one.
    /// </summary>
    private static readonly object @lock = new();
    /// <summary>
    /// Upper bound on each wait in WaitForResultsJobCompletion, so the caller's check runs about
    /// ten times a second while the task is still running.
    /// </summary>
    private static readonly TimeSpan THROTTLE_SLEEP_MILLISECONDS_INTERVAL = TimeSpan.FromMilliseconds( 100 );

    /// <summary>
    /// Job ids read by IsJobCompleted; TryGetProvisionedContainerBaseName also returns false for
    /// any job already in this set.
    /// </summary>
    private readonly ConcurrentHashSet<Guid> completedJobIds = [];
    private readonly IConfigurationResolver configurationResolver;
    private readonly IDbAccess dbAccess;
    private readonly ConcurrentHashSet<Guid> failedJobIds = [];
    private readonly Guid listId;
    private readonly MigrationApiLogFileArchiver migrationApiLogFileArchiver;
    private readonly IMigrationApiJobManager migrationApiJobManager;
    /// <summary>
    /// Id of the orphan folder; AddProcessed compares item ids against it so the folder itself is
    /// never reported as an orphan.
    /// </summary>
    private readonly string orphanFolderId;

    private readonly ISharePointPermissionManager sharePointPermissionManager;
    private readonly IAzureContainerManager _azureContainerManager;
    private readonly IUserStatistics userStatistics;
    private readonly string userId;

    /// <summary>
    /// Container info per job id whose log still needs archiving; TryArchiveLogFile removes an
    /// entry once nothing is left in its log, and PendingLogContextCount reports how many remain.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>
        provisionedJobContainersByJobId = new();

    /// <summary>
    /// Not readonly because Initialise swaps in a fresh collection; a BlockingCollection cannot
    /// accept items again once CompleteAdding has been called on it.
    /// </summary>
    private BlockingCollection<ResultsJob> resultsJobs = [];

    /// <summary>
    /// Null until Initialise runs, which Close and ThrowIfError both check for.
    /// </summary>
    private Task resultsJobsTask;
    private AutoResetEvent resultsJobsTaskChanged;

    private readonly HashSet<MigrationStatus> completedStatusSet = new()
    {
        MigrationStatus.JobFatalError,
        MigrationStatus.JobDeleted
    };

    /// <summary>
    /// Maps a job id, as a string, to the SharePoint item ids already processed for it, so
    /// AddProcessed handles each item at most once per job.
    /// </summary>
    private readonly SqliteBackedDictionary<HashSet<string>> processedOrphanItems;

    /// <summary>
    /// Cleared by Close; Initialise only starts a new task when this is false or the queue is
    /// completed.
    /// </summary>
    private bool initialised;
    private bool isDisposed;
    private string listUrl;

    /// <summary>
    /// Validates the dependencies, derives the orphan folder id from the configuration and opens
    /// the per-user store of processed items. The log archiver is optional: if building it throws,
    /// a warning is logged and the field stays null, a case that TryArchiveLogFile and Dispose both
    /// handle.
    /// </summary>
    public MigrationApiResultsProcessor( IConfigurationResolver configurationResolver,
                                         ISharePointPermissionManager sharePointPermissionManager,
                                         IAzureContainerManager azureContainerManager,
                                         IUserStatistics userStatistics,
                                         IDbAccess documentLoader,
                                         IMigrationApiJobManager migrationApiJobManager,
                                         Guid listId,
                                         string userId,
                                         UserConfiguration userConfiguration )
    {
        ThrowIf.Argument.IsNull( configurationResolver, nameof(configurationResolver) );
        ThrowIf.Argument.IsNull( sharePointPermissionManager, nameof(sharePointPermissionManager) );
        ThrowIf.Argument.IsNull( azureContainerManager, nameof(azureContainerManager) );
        ThrowIf.Argument.IsNull( userStatistics, nameof(userStatistics) );
        ThrowIf.Argument.IsNull( documentLoader, nameof(documentLoader) );
        ThrowIf.Argument.IsNull( userConfiguration, nameof(userConfiguration) );

        ThrowIf.Argument.IsEmpty( userId, nameof(userId) );
        ThrowIf.Argument.IsEmpty( listId, nameof(listId) );

        ThrowIf.Argument.IsNull( migrationApiJobManager, nameof(migrationApiJobManager) );

        this.configurationResolver = configurationResolver;
        this.userId = userId;
        this.listId = listId;
        this.sharePointPermissionManager = sharePointPermissionManager;
        this.userStatistics = userStatistics;
        this.dbAccess = documentLoader;
        this.migrationApiJobManager = migrationApiJobManager;
        orphanFolderId = SharePointPathManager
            .GetOrphanFolderId( configurationResolver.Configuration, userConfiguration );
        processedOrphanItems = new SqliteBackedDictionary<HashSet<string>>( configurationResolver.Configuration,
                                                                            userId,
                                                                            nameof(MigrationApiResultsProcessor),
                                                                            false ) { CacheSize = 0 };
        _azureContainerManager = azureContainerManager;

        try
        {
            migrationApiLogFileArchiver = new MigrationApiLogFileArchiver( configurationResolver.Configuration
                                                                                                .StorageContext
                                                                                                .GetApplicationFolder(
                                                                                                     configurationResolver
                                                                                                        .Configuration
                                                                                                        .ApplicationName ),
                                                                           configurationResolver.Configuration
                                                                                                .ConfigurationName,
                                                                           userId,
                                                                           configurationResolver.Configuration
                                                                                                .LastMigrationStartTime
                                                                                                .ToString( "yyyy-MM-dd-HH-mm-ss" ) );
        }
        catch ( Exception e )
        {
            logger.Warn( e, "Failed to create MigrationApiLogFileArchiver" );
        }
    }

    /// <summary>
    /// Builds one space-separated result line: "f" for a folder or "d" otherwise, then path, unique
    /// id and list item id, then the reason or nothing. Example: a folder at /A/B with id x, list
    /// item 7 and no reason gives "f /A/B x 7 " with a trailing space.
    /// </summary>
    public static string ExtraResultTemplate( bool isFolder, string path, string sharePointUniqueId,
                                              int listItemId, string reason = null ) =>
        $"{( isFolder ? "f" : "d" )} {path} {sharePointUniqueId} {listItemId} {( string.IsNullOrEmpty( reason ) ? string.Empty : reason )}";

    /// <summary>
    /// Enqueues a result for the background task. Once Close has called CompleteAdding, results are
    /// dropped with a warning rather than thrown.
    /// </summary>
    public void Add( ResultsJob resultsJob )
    {
        if ( resultsJobs.IsAddingCompleted )
        {
            logger.Warn( "Adding of new results was completed. Ignore {Operation} {Status}",
                         resultsJob?.JobId, resultsJob?.MigrationStatus );

            return;
        }

        // The catch covers CompleteAdding happening between the check above and this Add, which
        // makes BlockingCollection.Add throw InvalidOperationException.
        try
        {
            resultsJobs.Add( resultsJob );
        }
        catch ( InvalidOperationException )
        {
            logger.Warn( "Adding of new results failed. Ignore {Operation} {Status}",
                         resultsJob?.JobId, resultsJob?.MigrationStatus );
        }
    }

    /// <summary>
    /// Resets the job manager's stored keys, container info and logs along with this processor's
    /// own tracking, including the persisted processed-item sets; the running task and the queue
    /// are left alone.
    /// </summary>
    public void Clear()
    {
        migrationApiJobManager.ClearJobKeys();
        migrationApiJobManager.ClearJobContainerInfo();
        migrationApiJobManager.ClearJobLogs();

        processedOrphanItems.Clear();
        completedJobIds.Clear();
        failedJobIds.Clear();

        provisionedJobContainersByJobId.Clear();
    }

    /// <summary>
    /// Shuts down the background task and runs checkExceptions between waits so the caller can
    /// raise its own failures in the meantime. Returns early when disposed or never initialised.
    /// </summary>
    public void Close( [NotNull] Action checkExceptions )
    {
        ThrowIf.Argument.IsNull( checkExceptions, nameof(checkExceptions) );
        logger.Debug( $"Close {nameof(MigrationApiResultsProcessor)}" );

        if ( isDisposed )
        {
            logger.Debug( "Already disposed" );

            return;
        }

        if ( resultsJobsTask == null )
        {
            logger.Warn( "Calling Close when processor wasn't initialised" );

            return;
        }

        // A failure from waiting is held here and rethrown only at the end, so log archiving and
        // the reset below still run.
        ExceptionDispatchInfo callerFailure = null;

        switch ( resultsJobsTask.Status )
        {
            // A task that has not started yet is not waited for.
            case TaskStatus.Created:
            {
                logger.Debug( "Created" );

                break;
            }
            case TaskStatus.WaitingToRun:
            case TaskStatus.Running:
            {
                logger.Debug( "Still running, wait to stop" );
                logger.Debug( "Adding completed to results jobs {Count}", resultsJobs.Count );

                // After this, Add drops any further results.
                resultsJobs.CompleteAdding();

                logger.Debug( "Results jobs task {Operation} {State}", nameof(MigrationApiResultsProcessor) );
                try
                {
                    WaitForResultsJobCompletion( checkExceptions );
                }
                catch ( Exception e )
                {
                    callerFailure = ExceptionDispatchInfo.Capture( e );
                }

                break;
            }
            case TaskStatus.RanToCompletion:
            {
                logger.Debug( "Migration ResultsProcessor finished" );

                break;
            }
            // A fault is only logged here; ThrowIfError is what turns it into an exception for
            // callers.
            case TaskStatus.Faulted:
            {
                logger.Warn( "Migration ResultsProcessor completed with error {Error}",
                             resultsJobsTask.Exception?.GetBaseException()
                                           ?.Message );

                break;
            }
            case TaskStatus.Canceled:
            {
                logger.Debug( "Migration ResultsProcessor was cancelled" );

                break;
            }
            default:
            {
                logger.Warn( "Migration ResultsProcessor was closed in an unexpected state: {State}",
                             resultsJobsTask.Status );

                break;
            }
        }

        // Runs after every status branch, so log entries from jobs that have just finished can
        // still be archived.
        TryArchiveLogFile();
        resultsJobsTaskChanged?.Close();
        // Cleared so a later Initialise starts a new task.
        initialised = false;

        logger.Debug( $"{nameof(MigrationApiResultsProcessor)} closed" );
        callerFailure?.Throw();
    }

    /// <summary>
    /// Only releases the log archiver; after this, Close returns at once.
    /// </summary>
    public void Dispose()
    {
        if ( isDisposed )
        {
            return;
        }

        isDisposed = true;
        migrationApiLogFileArchiver?.Dispose();
    }

    /// <summary>
    /// This loops until the task completes with no overall timeout. Exceptions from the action are
    /// logged and the loop keeps waiting; the first one is rethrown once the task has completed.
    /// </summary>
    private void WaitForResultsJobCompletion( Action action )
    {
        // Only the first failure is kept; later ones are logged but not rethrown.
        ExceptionDispatchInfo actionFailure = null;

        // Each pass waits on the task's own wait handle rather than sleeping, so the loop exits as
        // soon as the task completes instead of after the full 100 ms.
        while ( !resultsJobsTask.IsCompleted )
        {
            logger.Trace( "TrackRecords waiting, {Count} in queue", resultsJobs.Count );

            try
            {
                action();
            }
            catch ( Exception e )
            {
                logger.Warn( e, "Exception thrown while waiting for results to finish" );
                actionFailure ??= ExceptionDispatchInfo.Capture( e );
            }

            ( (IAsyncResult)resultsJobsTask ).AsyncWaitHandle.WaitOne( THROTTLE_SLEEP_MILLISECONDS_INTERVAL );
        }

        // A faulted task is logged but not thrown here; only an exception from the action is
        // rethrown.
        if ( resultsJobsTask.IsFaulted )
        {
            logger.Error( resultsJobsTask.Exception, "During stopping MigrationApiResultsProcessor" );
        }
        else
        {
            logger.Debug( "MigrationApiResultsProcessor closed" );
        }

        actionFailure?.Throw();
    }

    /// <summary>
    /// Starts the background task, or keeps the running one when already initialised and its queue
    /// is not yet completed, that is marked complete and empty.
    /// </summary>
    public void Initialise( string listUrl )
    {
        ThrowIf.Argument.IsEmpty( listUrl, nameof(listUrl) );

        // Stored before the early returns, so a repeat call updates the URL even when no new task
        // is started.
        this.listUrl = listUrl;

        if ( initialised && !resultsJobs.IsCompleted )
        {
            return;
        }

        // The check is repeated under the lock so that two concurrent callers cannot both start a
        // task.
        lock ( @lock )
        {
            if ( initialised && !resultsJobs.IsCompleted )
            {
                return;
            }

            // The queue and the signal are both recreated before the task starts, so it never sees
            // the previous run's objects.
            resultsJobs = [];
            resultsJobsTaskChanged = new AutoResetEvent( false );

            resultsJobsTask = Task.Run( CheckResultsJobs );
            initialised = true;
            logger.Debug( "{OperationName} for {Class} has started", nameof(Initialise),
                          nameof(MigrationApiResultsProcessor) );
        }
    }

    public bool IsAddingCompleted() => resultsJobs.IsAddingCompleted;

    public bool IsJobCompleted( Guid jobId ) => completedJobIds.Contains( jobId );

    public int PendingLogContextCount => provisionedJobContainersByJobId.Count;

    /// <summary>
    /// Raises the background task's fault as FailMigrationException with the innermost message;
    /// does nothing while the task runs or if it was never started.
    /// </summary>
    public void ThrowIfError()
    {
        if ( resultsJobsTask != null && resultsJobsTask.IsFaulted )
        {
            throw new FailMigrationException( resultsJobsTask?.Exception?.GetBaseException().Message ??
                                              "Unknown Error" );
        }
    }

    /// <summary>
    /// Appends " for " and the user id unless the platform is FileSystem; a reason that already
    /// ends this way is returned as it is. Example: with user u1, "abc" becomes "abc for u1", and
    /// passing "abc for u1" again returns it unchanged.
    /// </summary>
    private string AddUserIdToOrphanReason( string reason )
    {
        if ( configurationResolver.Configuration.MigrationPlatform !=
             MigrationPlatformExport.FileSystem )
        {
            var extra = " for " + userId;

            if ( reason.EndsWith( extra ) )
            {
                return reason;
            }

            reason += extra;
        }

        return reason;
    }

    /// <summary>
    /// Records one item result. The processed-item set for folderJobId works as a guard: a repeat
    /// of the same SharePoint item id for the same job returns before any statistics or database
    /// work.
    /// </summary>
    private void AddProcessed( string sharePointItemId, string fileName, long size, int id, string hash,
                               Guid folderJobId, FailedItemRetry retry, bool failed, string extraDetail,
                               bool isOrphan )
    {
        var itemIds = processedOrphanItems.GetBatchIfExists( [folderJobId.ToString()] );

        if ( !itemIds.TryGetValue( folderJobId.ToString(), out var hashset ) )
        {
            // The first item for this job starts a new set.
            processedOrphanItems.Add( folderJobId.ToString(), [sharePointItemId] );
        }
        else
        {
            if ( !hashset.Add( sharePointItemId ) )
            {
                return;
            }

            // Writing the set back stores the newly added id.
            processedOrphanItems[folderJobId.ToString()] = hashset;
        }

        // The key passed to the results is the item id with the user suffix applied, using the
        // same helper as for orphan reasons.
        var key = AddUserIdToOrphanReason( sharePointItemId );

        // The orphan folder itself is reported as an ordinary item even when the caller flags it
        // as an orphan.
        if ( orphanFolderId == sharePointItemId )
        {
            isOrphan = false;
        }

        // failed selects the failed-export message type, and a null extraDetail becomes an empty
        // string.
        ItemResultsHelper.ProcessResults( configurationResolver.Configuration, dbAccess, userStatistics,
                                          new BatchResult( key, id, fileName )
                                          {
                                              Hash        = hash,
                                              ExtraDetail = extraDetail ?? string.Empty,
                                              FailedItem  = retry
                                          }
                                         .Yield(),
                                          failed ? MessageType.ExportItemFailed : MessageType.ExportItem,
                                          new ImportMessageBase( key, size ).Yield(), userId, false, false, isOrphan );
    }

    /// <summary>
    /// For each job with provisioned containers, processes its log file entries and drops the job
    /// once nothing remains; a job with no log or an empty one is dropped directly. A job with
    /// entries left after processing is logged as an error and stays pending.
    /// </summary>
    private void TryArchiveLogFile()
    {
        if ( migrationApiLogFileArchiver == null )
        {
            return;
        }

        if ( provisionedJobContainersByJobId.IsEmpty )
        {
            return;
        }

        // Loops over a snapshot of the keys so entries can be removed inside the loop; TryGetValue
        // covers an entry removed concurrently.
        foreach ( var jobId in provisionedJobContainersByJobId.Keys.ToArray() )
        {
            if ( !provisionedJobContainersByJobId.TryGetValue( jobId, out var containerInfo ) )
            {
                continue;
            }

            if ( !migrationApiJobManager.TryGetJobLogFile( jobId, out var logFile ) || logFile.Count == 0 )
            {
                provisionedJobContainersByJobId.TryRemove( jobId, out var _ );

                continue;
            }

            logger.Debug( "Checking for {Count} file ids in log file for job {JobId}", logFile.Count, jobId );

            ProcessAllLevelsInLogContext( jobId, containerInfo, logFile );

            // Reads the log file again to see what ProcessAllLevelsInLogContext left behind.
            if ( !migrationApiJobManager.TryGetJobLogFile( jobId, out var remainingLogFiles ) ||
                 remainingLogFiles.Count <= 0 )
            {
                provisionedJobContainersByJobId.TryRemove( jobId, out var _ );
            }
            else
            {
                logger.Error( "Archive log file didn't archive IDs {Count} for {JobId}: {Ids}", remainingLogFiles.Count,
                              jobId, string.Join( Environment.NewLine, remainingLogFiles.ToArray() ) );
            }
        }
    }

    /// <summary>
    /// Does nothing unless the error code is exactly JobFatalError, then throws
    /// SharePointImporterException. The message is the reason text up to "(link:" in any case,
    /// trimmed, or the whole result when that marker is absent. Example: "Quota exceeded (link: …)"
    /// gives "Quota exceeded".
    /// </summary>
    private static void ThrowExceptionIfFailedWithAnyFatalErrors( ResultsJob resultsJob )
    {
        if ( string.IsNullOrEmpty( resultsJob?.Result?.ErrorCode ) )
        {
            return;
        }

        if ( !nameof(MigrationStatus.JobFatalError).Equals( resultsJob.Result.ErrorCode ) )
        {
            return;
        }

        var linkIndex = resultsJob.Result?.Reason.IndexOf( "(link:",
                                                           StringComparison.OrdinalIgnoreCase ) ?? -1;

        if ( linkIndex == -1 )
        {
            throw new SharePointImporterException( $"Job Failed: {resultsJob.Result}" );
        }

        throw new SharePointImporterException(
            resultsJob.Result?.Reason[..linkIndex].Trim() );
    }

    /// <summary>
    /// Looks up a job's container info. Returns false for an API import error that has no id, or
    /// for a job already in completedJobIds.
    /// </summary>
    private bool TryGetProvisionedContainerBaseName( ResultsJob resultsJob, Guid jobId,
                                                     out IProvisionedMigrationContainersInfo provisionedContainersInfo )
    {
        provisionedContainersInfo = null;

        if ( resultsJob.Result is { ApiImportError: true } && string.IsNullOrEmpty( resultsJob.Result.Id ) )
        {
            logger.Warn( "Provisioned Container Base Name for invalid batch result {jobId}: {Result}", jobId,
                         resultsJob.Result );

            return false;
        }

        if ( completedJobIds.Contains( jobId ) )
        {
            logger.Debug( "Was already completed, {MigrationStatus} {Id}", resultsJob.MigrationStatus, jobId );

            return false;
        }

        // The lookup is tried up to 10 times, blocking the calling thread for about a second
        // between tries, so a missing entry costs roughly nine seconds before false is returned.
        var maxRetryCount = 10;

        for ( var retryCount = 1; retryCount <= maxRetryCount; retryCount++ )
        {
            if ( !migrationApiJobManager.TryGetJobContainerInfo( jobId, out provisionedContainersInfo ) )
            {
                logger.Warn( "Job Container not found in {Function} for {Id}, retry number {RetryCount}",
                             jobId, retryCount );

                if ( retryCount == maxRetryCount )
                {
                    return false;
                }

                Thread.CurrentThread.Join( 1000 );

                continue;
            }

            return true;
        }

        return provisionedContainersInfo != null;
    }
}
