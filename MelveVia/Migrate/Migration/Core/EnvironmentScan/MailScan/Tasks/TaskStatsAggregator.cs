/*
 * Counts tasks per user and in total, using concurrent collections and Interlocked counters so
 * several callers can feed it at once. Append finds or creates a UserTaskStats by ItemKey and
 * bumps its counters, and TrackError adds a message to a user or a bare count. OverallStats sums
 * the counters on demand, with no separate merge step.
 */
using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks;

/// <summary>
/// Per-user and overall stats tracker for Tasks.
/// </summary>
public class TaskStatsAggregator : ITaskStatsAggregator, IMailItemStatsAggregator<TaskScanItem, TaskStats, UserTaskStats>, IUserErrorTracker
{
    private readonly LongStat _totalErrors = new LongStat();
    private readonly ConcurrentDictionary<Guid, UserTaskStats> _userStats = new ConcurrentDictionary<Guid, UserTaskStats>();

    
    #region MailItemStatsAggregator Implementation:

    /// <summary>
    /// Takes all scanned Tasks and given stats.
    /// </summary>
    public void Append(ItemToScan user, IGenericSqliteBackedDictionary<TaskScanItem> items)
    {
        // A null item set returns at once, so no entry is created for that user.
        if (items == null)
            return;
        
        // Get or Create before looping.
        var userStats = _userStats.GetOrAdd(user.ItemKey, new UserTaskStats(user));

        foreach (var item in items)
        {
            userStats.TotalTasks.Increment();
            // Each flag is tested per item, so one task can count as complete, recurring and with
            // attachments.
            userStats.Complete.IncrementIf(() => item.Value.IsComplete);
            userStats.Recurring.IncrementIf(() => item.Value.IsRecurring);
            userStats.WithAttachments.IncrementIf(() => item.Value.HasAttachments);
        }
        
        // The set is disposed here after counting, so ownership passes to Append with the call.
        items.Dispose();
    }
    
    
    public void TrackError(string errorMessage)
    {
        // The message is dropped; only the count survives and joins TotalErrors.
        _totalErrors.Increment();
    }


    public void TrackError(ItemToScan user, string errorMessage, bool userLevelError)
    {
        // The userLevelError flag is ignored; every message goes into the user's bag.
        var userStats = _userStats.GetOrAdd(user.ItemKey, new UserTaskStats(user));
        userStats.Errors.Add(errorMessage);
    }
    
    
    public TaskStats OverallStats
    {
        get
        {
            // Each total is a separate pass, so concurrent updates can mix moments.
            var stats = new TaskStats()
            {
                TotalTasks = _userStats.Values.Sum(c => c.TotalTasks.Value),
                TotalComplete = _userStats.Values.Sum(c => c.Complete.Value),
                TotalRecurring = _userStats.Values.Sum(c => c.Recurring.Value),
                TotalWithAttachment = _userStats.Values.Sum(c => c.WithAttachments.Value),
                TotalErrors = _totalErrors.Value + _userStats.Values.Sum(c => c.Errors.Count),
            };

            return stats;
        }
    }

    public ConcurrentDictionary<Guid, UserTaskStats> UserStats
    {
        get { return _userStats; }
    }

    #endregion
}
