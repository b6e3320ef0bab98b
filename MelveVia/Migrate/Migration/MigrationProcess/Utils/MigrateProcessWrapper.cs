/*
 * Launches and supervises the worker processes for one user's migration. It runs either a single
 * worker that covers everything or, when parallel type migration is allowed, separate workers per
 * content type. Start and Restart set the worker arguments, prepare statistics through the
 * preprocessor and spawn workers into a dictionary keyed by type. HasExited, ActiveWorkersCount,
 * Kill and IsRunning read that dictionary. In parallel mode the per-worker ParallelStatistics rows
 * for the user are read and written to derive an overall state, to record stops and emergency
 * states, and to compute the final timing and result on the shared UserStatistics.
 */
using System.Diagnostics;
using System.Globalization;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Common.Constants;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Metrics;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.MigrationProcess.Models;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace MelveVia.Migrate.Migration.MigrationProcess.Utils;

/// <summary>
/// One instance follows one user's run, keyed by _statistics.UserId, from Start through
/// SetFinalState.
/// </summary>
public class MigrateProcessWrapper
{
    /// <summary>
    /// Stored by reference and changed in place by ApplyParallelParameters and StartProcess, so the
    /// caller's dictionary sees the added keys too.
    /// </summary>
    private readonly Dictionary<string, string> _processArguments;
    private readonly UserStatistics _statistics;
    private readonly UserConfiguration _userConfiguration;
    private readonly string _pathToWorker;
    private readonly MigrationPlatformExport _platform;
    private readonly Configuration _configuration;
    /// <summary>
    /// Fixed at construction; every mode branch below reads it, so a wrapper never switches between
    /// parallel and sequential mode.
    /// </summary>
    private readonly bool _isMigrateInParallel;
    private readonly MigrationStatisticsPreprocessor _statisticsPreprocessor;
    
    private IDbAccess _statisticsDbAccess;
    private IDbAccess _parallelStatisticsDbAccess;
    /// <summary>
    /// Holds at most one Process per type; StartProcess replaces an entry only after that worker
    /// has exited.
    /// </summary>
    private Dictionary<ParallelMigrationType, Process> _processes = new();
    private static readonly Logger Log = LogManager.GetLogger(nameof(MigrateProcessWrapper));

    public MigrateProcessWrapper(
        Dictionary<string, string> processArguments,
        UserStatistics statistics,
        string pathToWorker, 
        UserConfiguration userConfiguration,
        Configuration configuration,
        IArchiveStatisticMigrationRepository archiveRepository = null)
    {
        _processArguments = processArguments ?? throw new ArgumentNullException(nameof(processArguments));
        _statistics = statistics ?? throw new ArgumentNullException(nameof(statistics));
        _pathToWorker = pathToWorker ?? throw new ArgumentNullException(nameof(pathToWorker));
        _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _platform = configuration.MigrationPlatform;
        // All four conditions must hold. For example, a Teamdrive user gets a single worker even
        // when ParallelTypesMigration is on, because GoogleImportOoo returns true.
        _isMigrateInParallel = configuration.ParallelTypesMigration 
                               && _userConfiguration.IsMigrateTypesInParallel() 
                               && !PlatformHelper.IsMultipleSourceMigration(_configuration, _userConfiguration)
                               && !GoogleImportOoo();

        // The preprocessor receives the same parallel flag so its statistics preparation matches
        // the worker layout chosen here.
        _statisticsPreprocessor = new(_configuration, _userConfiguration, _statistics.UserId, 
            _isMigrateInParallel, archiveRepository);
    }

    public void Start(
        ParallelMigrationType parallelMigrationType,
        bool retryFailedItems = false,
        bool isRestart = false)
    {
        // A fresh start must request All; only restarts may name a single type. Start(Metadata)
        // without isRestart throws before any argument, cache or statistic is touched.
        if (isRestart == false
            && parallelMigrationType != ParallelMigrationType.All)
        {
            throw new ArgumentException(
                $"{Common.Constants.AppConstants.ExceptionMessage} Wrong start for parallel types in the Migration process. " +
                $"Expecting '0' parallel types processing, but {nameof(parallelMigrationType)} is {parallelMigrationType}.",
                nameof(parallelMigrationType));
        }

        // Runs before any worker is created, so the retry flag is in the arguments each spawned
        // worker receives.
        ApplyParallelParameters(retryFailedItems);
        CacheCleaner.CleanupCacheFiles(_configuration, _userConfiguration.ImportName, startup: true);

        if (isRestart)
        {
            _statisticsPreprocessor.PrepareForRestart(parallelMigrationType, retryFailedItems);
        }
        else
        {
            _statisticsPreprocessor.PrepareForStart(retryFailedItems);
        }
        
        if (_isMigrateInParallel)
        {
            Log.Trace("[{0}] Processing of content type '{1}' in parallel",
                      _userConfiguration.ImportName, parallelMigrationType);
            _statistics.MigrateItemsInParallel = _isMigrateInParallel;
            // Persists the parallel flag under the migration context key so the stored statistics
            // show that workers run per type.
            _statistics.UpdateItem($"{AppConstants.MigrationContext}.{AppConstants.MigrateItemsInParallel}", _statistics.MigrateItemsInParallel);
            _statistics.UpdateStatus(
                MigrationScript.InitializeMigration,
                MigrationState.Running);

            // All spawns exactly two workers, RegularContent and GlobalMetadata; Metadata starts
            // only when it is requested by name, and unknown values start nothing.
            switch (parallelMigrationType)
            {
                // To avoid conflicting with checkpoint files, start RegularContent and GlobalMetadata in parallel only
                // once at a time.
                case ParallelMigrationType.All:
                    StartProcess(ParallelMigrationType.RegularContent);
                    StartProcess(ParallelMigrationType.GlobalMetadata);
                    break;
                case ParallelMigrationType.GlobalMetadata:
                    StartProcess(parallelMigrationType);
                    break;
                case ParallelMigrationType.RegularContent:
                case ParallelMigrationType.Metadata:
                    StartProcess(parallelMigrationType);
                    break;
                default:
                    break;
            }
        }
        else
        {
            Log.Trace("[{0}] Processing of content type '{1}' without parallelization.",
                      _userConfiguration.ImportName, parallelMigrationType);
            // The flag is only set on the object here, not written through UpdateItem as in the
            // parallel branch. One worker of type All then runs whatever type was requested.
            _statistics.MigrateItemsInParallel = _isMigrateInParallel;
            
            StartProcess(ParallelMigrationType.All);
        }
    }
    
    private bool GoogleImportOoo()
    {
        // True for Teamdrive, SharedResource and Site objects, and for a SharedResource export
        // into a Google import platform. Any true result forces sequential mode.
        return _userConfiguration.ObjectType == UserType.Teamdrive
               || _userConfiguration.ObjectType == UserType.SharedResource
               || _userConfiguration.ObjectType == UserType.Site
               || (_userConfiguration.ExportObjectType == UserType.SharedResource
                   && PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport));
    }
    
    public void Restart(ParallelMigrationType parallelMigrationType, bool retryFailedItems = false)
    {
        // The retry flag is recorded even when nothing is restarted, so it stays in the arguments
        // for later starts.
        ApplyParallelParameters(retryFailedItems);
        
        // Sequential runs and requests for All are ignored here; StartProcess also skips a type
        // whose worker is still alive.
        if (_isMigrateInParallel && parallelMigrationType != ParallelMigrationType.All)
        {
            _statisticsPreprocessor.PrepareForRestart(parallelMigrationType, retryFailedItems);
            StartProcess(parallelMigrationType);
        }
    }

    /// <summary>
    /// True on an empty dictionary, so before Start it reports every worker as exited, and
    /// ActiveWorkersCount is 0.
    /// </summary>
    public bool HasExited
        => _processes.All(x => x.Value.HasExited);

    public int ActiveWorkersCount
        => _processes.Count(x => !x.Value.HasExited);

    /// <summary>
    /// Kills every live worker for All, otherwise only the matching one.
    /// </summary>
    public void Kill(ParallelMigrationType parallelMigrationType = ParallelMigrationType.All)
    {
        foreach (var keyValue in _processes)
        {
            if (!keyValue.Value.HasExited)
            {
                if (parallelMigrationType == ParallelMigrationType.All)
                {
                    keyValue.Value.Kill();
                }
                else if (keyValue.Key == parallelMigrationType)
                {
                    keyValue.Value.Kill();
                }

                // This check is inside the not-exited test but outside the type match, so with a
                // specific type a chart is produced for every worker still alive at that moment.
                if (_configuration.EnableCpuUsageMetrics)
                {
                    MetricsChartsManager.GenerateChart(
                        new DbAccessCreator(),
                        _configuration,
                        _userConfiguration.ImportName,
                        keyValue.Key);
                }
            }
        }
    }

    public void Stop(ParallelMigrationType parallelMigrationType = ParallelMigrationType.All)
    {
        // Only the stored statistics are changed here; no process is killed.
        if (_isMigrateInParallel)
        {
            var parameters = new Dictionary<string, object> { { "UserId", _statistics.UserId } };
            var processesStatistics = GetParallelStatisticsDbAccess()
                .GetObjects<ParallelStatistics>(parameters)
                .ToList();

            if (parallelMigrationType != ParallelMigrationType.All)
            {
                processesStatistics = processesStatistics
                    .Where(
                        x =>
                            x.ParallelMigrationType == parallelMigrationType)
                    .ToList();
            }

            processesStatistics
                .ForEach(x =>
                {
                    // Rows already in a terminal state keep it; only rows still open become
                    // InterruptedByUser.
                    if (x.State != MigrationState.Finished
                        && x.State != MigrationState.InterruptedByUser
                        && x.State != MigrationState.EmergencyStop
                        && x.State != MigrationState.Interrupted)
                    {
                        x.Status = MigrationScript.InterruptMigration;
                        x.State = MigrationState.InterruptedByUser;
                        GetParallelStatisticsDbAccess().Save(x);
                    }
                });
        }

        // The overall record is marked as a user interruption only when everything is being
        // stopped or no worker is left running.
        if (parallelMigrationType == ParallelMigrationType.All
            || HasExited)
        {
            _statistics.UpdateStatus(
                MigrationScript.InterruptMigration,
                MigrationState.InterruptedByUser);
            _statistics.ResultStatus = ResultStatus.ProcessedWithIssues;
        }
    }

    public MigrationState GetState()
    {
        if (_isMigrateInParallel)
        {
            // States are folded by priority. {Finished, Finished} gives Finished, {Finished,
            // InterruptedByUser} gives InterruptedByUser, and {Running, EmergencyStop} gives
            // EmergencyStop. With no rows, All is vacuously true and the result is Finished.
            var processesStatistics = DbAccessFactory
                .Create(_configuration, typeof(ParallelStatistics))
                .GetObjects<ParallelStatistics>(new Dictionary<string, object> { { "UserId", _statistics.UserId } })
                .Select(x => x.State);

            if (processesStatistics.All(x => x == MigrationState.Finished))
            {
                return MigrationState.Finished;
            }

            if (processesStatistics.Any(x => x == MigrationState.Interrupted))
            {
                return MigrationState.Interrupted;
            }

            if (processesStatistics.Any(x => x == MigrationState.EmergencyStop))
            {
                return MigrationState.EmergencyStop;
            }

            if (processesStatistics.Any(x => x == MigrationState.InterruptedByUser))
            {
                return MigrationState.InterruptedByUser;
            }

            if (processesStatistics.Any(x => x == MigrationState.Running))
            {
                return MigrationState.Running;
            }

            return MigrationState.NotStarted;
        }

        // In sequential mode the single worker writes UserStatistics itself, so it is reloaded
        // before its state is read.
        _statistics.Load(_statistics.UserId);
        return _statistics.State;
    }

    /// <summary>
    /// Enumerable.Min throws on an empty sequence, so this needs at least one started worker.
    /// </summary>
    public DateTime StartTime
        => _processes.Values.Min(x => x.StartTime);

    /// <summary>
    /// Reports the highest worker exit code. Process.ExitCode throws for a worker that has not
    /// exited.
    /// </summary>
    public int ExitCode 
        => _processes.Values.Max(x => x.ExitCode);

    public bool RunInParallel
        => _isMigrateInParallel;

    public void SetEmergencyState(MigrationState state, string status = "Stopped")
    {
        // The overall record is updated first. In parallel mode every row is then overwritten
        // regardless of its prior state, unlike Stop.
        _statistics.UpdateStatus(status, state);
        
        if (_isMigrateInParallel)
        {
            var processesStatistics = GetParallelStatisticsDbAccess()
                .GetObjects<ParallelStatistics>(new Dictionary<string, object> { { "UserId", _statistics.UserId } })
                .ToList();
            
            processesStatistics.ForEach(x =>
            {
                x.Status = status;
                x.State = state;
                GetParallelStatisticsDbAccess().Save(x);
            });
        }
    }

    public void SetFinalState()
    {
        // Sequential workers write their own final statistics, so nothing is aggregated here.
        if (_isMigrateInParallel == false)
        {
            return;
        }

        var migrationState = GetState();
        
        var statistics = GetParallelStatisticsDbAccess()
            .GetObjects<ParallelStatistics>(new Dictionary<string, object> { { "UserId", _statistics.UserId } })
            .ToList();

        // Nullable Max and Min skip nulls from unparsable dates. For example, starts at 10:00 and
        // 10:05 with completions at 11:30 and 12:00 give begin 10:00, end 12:00 and a duration of
        // 2:00:00.
        DateTime? end = statistics.Max(x => ParseUtcDate(x.CompletedOnUtc));
        DateTime? begin = statistics.Min(x => ParseUtcDate(x.StartedOnUtc));
        // Reload happens after the state query so the fields set below overwrite freshly loaded
        // values before the save.
        _statistics.Load(_statistics.UserId);
        
        // For the case when the migration was interrupted by the user and end is null,
        // we calculate values based on current time.
        if (migrationState == MigrationState.InterruptedByUser
            && begin.HasValue
            && !end.HasValue)
        {
            end = DateTime.UtcNow;
        }

        if (end.HasValue
            && begin.HasValue)
        {
            // Both ends are converted to UTC before subtracting so the duration does not depend on
            // the parsed Kind.
            _statistics.ExportDuration = (end.Value.ToUniversalTime() - begin.Value.ToUniversalTime())
                .ToStringWithoutFractionalDigits();
            _statistics.ExportStartTime = begin.Value.ToString(DateTimeFormat.DateTimeRoundtripKindFormat);
            _statistics.ExportEndTime = end.Value.ToString(DateTimeFormat.DateTimeRoundtripKindFormat);
        }
        
        if (migrationState == MigrationState.Interrupted)
        {
            _statistics.Status = AppConstants.MigrationFinished;
        }

        _statistics.State = migrationState;
        
        // User and Interrupted outcomes keep the loaded ResultStatus; other states get it
        // recomputed from configuration and statistics.
        if (migrationState != MigrationState.InterruptedByUser && migrationState != MigrationState.Interrupted)
        {
            var resultStatus = UserStatistics.SetMigrationStatusSuccess(_configuration, _statistics);
            _statistics.ResultStatus = resultStatus;
        }

        // One save persists the timing, status, state and result together.
        GetStatisticsDbAccess().Save(_statistics);
    }

    public bool IsRunning(ParallelMigrationType parallelMigrationType)
    {
        if (parallelMigrationType == ParallelMigrationType.All)
        {
            return !HasExited;
        }

        // A type never started, or whose worker has exited, reports false.
        return _processes.ContainsKey(parallelMigrationType)
               && !_processes[parallelMigrationType].HasExited;
    }

    public void ClearCache()
    {
        CacheCleaner.CleanupCacheFiles(_configuration, _userConfiguration.ImportName, startup: false);
    }

    private void ApplyParallelParameters(bool retryFailedItems)
    {
        if (retryFailedItems)
        {
            // The key's presence acts as the flag, with an empty value; it is never removed while
            // this instance lives.
            _processArguments[Args.RetryFailedItems] = string.Empty;
        }
    }

    private void StartProcess(ParallelMigrationType parallelMigrationType)
    {
        // Prevents a second worker for the same type, which would share its checkpoint and
        // statistics rows.
        if (_processes.ContainsKey(parallelMigrationType)
            && !_processes[parallelMigrationType].HasExited)
        {
            return;
        }

        // Overwritten before each spawn, so in the All case the two workers receive RegularContent
        // and GlobalMetadata respectively.
        _processArguments[Args.ParallelMigrationType] = parallelMigrationType.ToString();
        var process = ProcessUtils.CreateProcessWithPath(
            _pathToWorker,
            ChildProcessArgs.MigrationProcessTypeParallel, 
            _processArguments);
        process.Start();
        // Set after Start because PriorityClass throws on a Process that has not been started.
        process.PriorityClass = ProcessPriorityClass.BelowNormal;
        _processes[parallelMigrationType] = process;
    }

    private IDbAccess GetParallelStatisticsDbAccess()
    {
        // Created once and reused by Stop, SetEmergencyState and SetFinalState.
        if (_parallelStatisticsDbAccess == null)
        {
            _parallelStatisticsDbAccess = DbAccessFactory
                .Create(_configuration, typeof(ParallelStatistics));
        }

        return _parallelStatisticsDbAccess;
    }

    private IDbAccess GetStatisticsDbAccess()
    {
        if (_statisticsDbAccess == null)
        {
            // Created on first use, which is only the final save in SetFinalState.
            _statisticsDbAccess = DbAccessFactory.Create(_configuration, typeof(UserStatistics));
        }

        return _statisticsDbAccess;
    }
    
    internal static DateTime? ParseUtcDate(string value)
    {
        DateTime? result = null;

        // Requires the exact round-trip format using current-culture parsing; null, empty or
        // differently formatted text makes TryParseExact return false, and the method returns
        // null.
        if (DateTime.TryParseExact(
                value,
                DateTimeFormat.DateTimeRoundtripKindFormat,
                CultureInfo.CurrentCulture,
                DateTimeStyles.None,
                out var parsedDateTime))
        {
            result = parsedDateTime;
        }
        
        return result;
    }
}
