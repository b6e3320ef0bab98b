/*
 * Keeps one in-memory timer for each date schedule and raises MigrationDue when a schedule comes
 * due, while schedules that wait on another batch are checked each time OnMigrationProgress
 * reports that batch's progress. Initialize arms every stored date schedule, and Schedule re-arms
 * one from its stored entry, so the repository must hold the entry before Schedule is called. Each
 * timer fires OnTimer, which disarms it and rereads the entry. It then either re-arms a wait that
 * was cut at MaxTimerWait, deletes a one-off entry, or arms the next repetition. The _timers map
 * is shared by the public calls and the thread-pool timer callbacks.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using MelveVia.Grpc.Common.Models.Enums;
using NLog;
using ObbeNo.Common.Models;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Models.Scheduling;

namespace ObbeNo.MasterService.ScheduleMigration;

/// <summary>
/// A date schedule runs at its time (UTC); one that was missed while the service was down runs at
/// once. A daily or weekly schedule then waits for its next time, a one-off schedule is deleted.
/// A schedule that waits on another batch runs, and is deleted, when that batch's run completes
/// (or reaches the schedule's percentage of finished items).
/// </summary>
public class ScheduleMigrationManager : IScheduleMigrationManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ScheduleMigrationManager));

    /// <summary>
    /// The longest wait a timer takes at once; a later schedule is re-armed when it ends.
    /// </summary>
    private static readonly TimeSpan MaxTimerWait = TimeSpan.FromDays(24);

    private readonly IMigrationSchedulingRepository _schedulingRepository;
    /// <summary>
    /// Holds at most one timer per configuration id: Arm adds a timer only when the id has none,
    /// and Disarm removes and disposes it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Timer> _timers = new();

    public ScheduleMigrationManager(IMigrationSchedulingRepository schedulingRepository)
    {
        _schedulingRepository = schedulingRepository ?? throw new ArgumentNullException(nameof(schedulingRepository));
    }

    public event EventHandler<Guid> MigrationDue;

    public void Initialize()
    {
        // Dependent schedules get no timer; they wait for OnMigrationProgress.
        foreach (var entry in _schedulingRepository.GetAll().Where(e => e.ScheduleType == ScheduleType.DateTime))
        {
            Arm(entry);
        }
    }

    public void Schedule(Guid configurationId)
    {
        var entry = _schedulingRepository.Get(configurationId)
                    ?? throw new ArgumentException($"No schedule is stored for migration {configurationId}.", nameof(configurationId));
        // The old timer goes first; otherwise Arm's TryAdd would find it and dispose the new one,
        // leaving the old time in force.
        Disarm(configurationId);
        if (entry.ScheduleType == ScheduleType.DateTime)
        {
            Arm(entry);
        }

        Logger.Info("Migration {0} scheduled ({1})", configurationId, entry.ScheduleType);
    }

    public void Cancel(ScheduleType scheduleType, Guid configurationId)
    {
        Disarm(configurationId);
        Logger.Info("Schedule of migration {0} ({1}) cancelled", configurationId, scheduleType);
    }

    public void OnMigrationProgress(Guid configurationId, bool completed, int completedPercent)
    {
        foreach (var entry in _schedulingRepository.GetAll().Where(e => e.ScheduleType != ScheduleType.DateTime))
        {
            if (IsDependentScheduleDue(entry, configurationId, completed, completedPercent))
            {
                // Deleted before the event is raised, so a dependent schedule runs once even when
                // the same batch reports progress again.
                _schedulingRepository.Delete(entry.ConfigurationId);
                RaiseDue(entry.ConfigurationId);
            }
        }
    }

    public void Dispose()
    {
        // Takes a snapshot of the keys, since Disarm removes entries while the loop runs.
        foreach (var configurationId in _timers.Keys.ToList())
        {
            Disarm(configurationId);
        }
    }

    /// <summary>
    /// The next time a date schedule runs, as of now: its own time while that is ahead, else now
    /// for a one-off schedule, or the first repetition from now for a daily or weekly one.
    /// </summary>
    public static DateTime GetNextRun(ScheduleByDateTimeModel model, DateTime utcNow)
    {
        // A Local time is converted; an Unspecified or Utc time is taken as UTC as it stands.
        var scheduleOn = model.ScheduleOn.Kind == DateTimeKind.Local ? model.ScheduleOn.ToUniversalTime() : DateTime.SpecifyKind(model.ScheduleOn, DateTimeKind.Utc);
        if (scheduleOn >= utcNow)
        {
            return scheduleOn;
        }

        var period = model.RepeatType switch
        {
            ScheduleRepeatType.Daily => TimeSpan.FromDays(1),
            ScheduleRepeatType.Weekly => TimeSpan.FromDays(7),
            _ => TimeSpan.Zero
        };
        // A one-off schedule missed while the service was down runs at once.
        if (period == TimeSpan.Zero)
        {
            return utcNow;
        }

        // Rounding up picks the first repetition at or after now. For example, a daily schedule
        // from 08:00 Monday checked at 09:30 Wednesday has 49.5 hours elapsed; 49.5 over 24 is
        // 2.0625, which rounds up to 3, giving 08:00 Thursday.
        var periods = (long)Math.Ceiling((utcNow - scheduleOn).Ticks / (double)period.Ticks);
        return scheduleOn.AddTicks(periods * period.Ticks);
    }

    /// <summary>
    /// Whether a schedule that waits on another batch runs now that the batch reports progress.
    /// </summary>
    public static bool IsDependentScheduleDue(MigrationSchedulingEntry entry, Guid progressedConfigurationId, bool completed, int completedPercent)
    {
        if (string.IsNullOrEmpty(entry.Data))
        {
            return false;
        }

        switch (entry.ScheduleType)
        {
            case ScheduleType.WhenSpecificMigrationCompleted:
                var onComplete = JsonSerializer.Deserialize<ScheduleByConfigurationCompleteModel>(entry.Data);
                // A null model compares unequal here, so the schedule is not due.
                return onComplete?.CompletedConfigurationId == progressedConfigurationId && completed;
            case ScheduleType.WhenSpecificMigrationPercentCompleted:
                var onPercent = JsonSerializer.Deserialize<ScheduleByConfigurationCompletePercentModel>(entry.Data);
                // Completion runs the schedule even below Percent; the id comparison
                // short-circuits on a null model before Percent is read.
                return onPercent?.CompletedConfigurationId == progressedConfigurationId && (completed || completedPercent >= onPercent.Percent);
            default:
                return false;
        }
    }

    private void Arm(MigrationSchedulingEntry entry)
    {
        ScheduleByDateTimeModel model;
        try
        {
            // Null Data becomes an empty string, which the serializer rejects with a
            // JsonException, so the schedule is logged and left without a timer.
            model = JsonSerializer.Deserialize<ScheduleByDateTimeModel>(entry.Data ?? string.Empty);
        }
        catch (JsonException ex)
        {
            Logger.Error(ex, "The schedule of migration {0} cannot be read", entry.ConfigurationId);
            return;
        }

        if (model == null)
        {
            return;
        }

        var wait = GetNextRun(model, DateTime.UtcNow) - DateTime.UtcNow;
        // The wait is kept between zero and MaxTimerWait. With 30 days left, the timer fires after
        // 24 days with due false, and OnTimer re-arms it for the remaining 6.
        var due = wait <= TimeSpan.Zero ? TimeSpan.Zero : wait > MaxTimerWait ? MaxTimerWait : wait;
        // The timer is created stopped and started only after TryAdd succeeds, so its callback
        // never runs for a timer that is missing from _timers.
        var timer = new Timer(_ => OnTimer(entry.ConfigurationId, due == wait || wait <= TimeSpan.Zero), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        if (_timers.TryAdd(entry.ConfigurationId, timer))
        {
            timer.Change(due, Timeout.InfiniteTimeSpan);
        }
        else
        {
            // An id that already has a timer keeps that timer.
            timer.Dispose();
        }
    }

    private void Disarm(Guid configurationId)
    {
        if (_timers.TryRemove(configurationId, out var timer))
        {
            timer.Dispose();
        }
    }

    private void OnTimer(Guid configurationId, bool due)
    {
        // Frees this id's slot so the Arm calls below can add a new timer.
        Disarm(configurationId);
        try
        {
            // Rereads the entry so that a schedule deleted or changed since arming does not run.
            var entry = _schedulingRepository.Get(configurationId);
            if (entry == null || entry.ScheduleType != ScheduleType.DateTime)
            {
                return;
            }

            if (!due)
            {
                Arm(entry);
                return;
            }

            var model = JsonSerializer.Deserialize<ScheduleByDateTimeModel>(entry.Data ?? string.Empty);
            if (model == null || model.RepeatType == ScheduleRepeatType.Once)
            {
                // A one-off entry is deleted before the event, so a restart does not run it again.
                _schedulingRepository.Delete(configurationId);
            }

            RaiseDue(configurationId);

            // Passing now plus one second makes GetNextRun return a time at least a second ahead,
            // never the repetition that just fired.
            if (model != null && model.RepeatType != ScheduleRepeatType.Once)
            {
                // The next repetition, one period after the one that ran.
                model.ScheduleOn = GetNextRun(model, DateTime.UtcNow.AddSeconds(1));
                // The new timer runs from this in-memory entry only. The stored entry keeps its
                // first time, which GetNextRun rolls forward again after a restart.
                Arm(new MigrationSchedulingEntry { ConfigurationId = configurationId, ScheduleType = entry.ScheduleType, Data = model.ToString() });
            }
        }
        catch (Exception ex)
        {
            // Caught so that a failure inside the thread-pool timer callback is logged rather than
            // ending the process.
            Logger.Error(ex, "Failed to run the schedule of migration {0}", configurationId);
        }
    }

    private void RaiseDue(Guid configurationId)
    {
        Logger.Info("Scheduled migration {0} is due", configurationId);
        try
        {
            // Handler failures are caught so that OnMigrationProgress goes on to later schedules
            // and OnTimer still arms the next repetition.
            MigrationDue?.Invoke(this, configurationId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to start scheduled migration {0}", configurationId);
        }
    }
}
