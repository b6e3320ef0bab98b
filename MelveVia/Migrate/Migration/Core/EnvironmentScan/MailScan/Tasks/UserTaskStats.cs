/*
 * Holds one user's task counters and error messages, keyed by the scan item's ItemKey and labelled
 * with its ExportUserName. The counters and the bag are created once and exposed directly, so
 * callers update them in place and TaskStatsAggregator sums them later.
 */
using System.Collections.Concurrent;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Stats;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks;

/// <summary>
/// Per-user stats for tasks.
/// </summary>
/// <remarks>This is internal to the TaskStatsAggregator.</remarks>
/// <seealso cref="TaskStatsAggregator"/>
public class UserTaskStats : IUserStats
{
    private readonly Guid _itemKey;
    private readonly string _user;

    private readonly LongStat _totalTasks = new LongStat();
    private readonly LongStat _complete = new LongStat();
    private readonly LongStat _recurring = new LongStat();
    private readonly LongStat _withAttachments = new LongStat();
    /// <summary>
    /// Every message added is kept, duplicates included; TaskStatsAggregator counts the bag's size
    /// as the user's errors.
    /// </summary>
    private readonly ConcurrentBag<string> _errors = new ConcurrentBag<string>();
    
    

    public UserTaskStats(ItemToScan item)
    {
        _itemKey = item.ItemKey;
        _user = item.ExportUserName;
    }
    
    public Guid ItemKey => _itemKey;
    
    public string User => _user;
    
    public LongStat TotalTasks => _totalTasks;
    public LongStat Complete => _complete;
    public LongStat Recurring => _recurring;
    public LongStat WithAttachments => _withAttachments;
    
    public ConcurrentBag<string> Errors => _errors;
}
