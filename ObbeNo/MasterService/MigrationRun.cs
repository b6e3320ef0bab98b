using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.MasterService;

/// <summary>
/// One run of a migration (a batch) on the primary: its state, and each item with the secondary
/// that runs it. Items wait until a secondary has room; a secondary reports each item's result,
/// and the run ends when every item has one: Stopped when it was asked to stop, else Completed.
/// </summary>
public class MigrationRun
{
    private readonly object _gate = new();
    private readonly Dictionary<string, MigrationItemRun> _items = new(StringComparer.OrdinalIgnoreCase);
    private readonly Queue<string> _waiting = new();
    private readonly MigrationStateInfo _info;

    public MigrationRun(string migrationId, MigrationStateInfo info, IEnumerable<string> itemIds)
    {
        MigrationId = migrationId ?? throw new ArgumentNullException(nameof(migrationId));
        _info = info ?? throw new ArgumentNullException(nameof(info));
        foreach (var itemId in itemIds ?? throw new ArgumentNullException(nameof(itemIds)))
        {
            if (!string.IsNullOrEmpty(itemId) && !_items.ContainsKey(itemId))
            {
                _items[itemId] = new MigrationItemRun(itemId);
                _waiting.Enqueue(itemId);
            }
        }

        _info.State = _items.Count == 0 ? MigrationProcessState.Completed : MigrationProcessState.PreparingData;
        if (_items.Count == 0)
        {
            _info.CompletedTime = DateTime.UtcNow;
        }
    }

    public string MigrationId { get; }

    public MigrationProcessState State
    {
        get
        {
            lock (_gate)
            {
                return _info.State;
            }
        }
    }

    /// <summary>
    /// Whether the run still has items waiting or running.
    /// </summary>
    public bool IsActive
    {
        get
        {
            lock (_gate)
            {
                return !IsFinished(_info.State);
            }
        }
    }

    /// <summary>
    /// The share of items that have a result, 0 to 100.
    /// </summary>
    public int CompletedPercent
    {
        get
        {
            lock (_gate)
            {
                return _items.Count == 0 ? 100 : _items.Values.Count(i => i.Finished) * 100 / _items.Count;
            }
        }
    }

    public MigrationStateInfo GetInfo()
    {
        lock (_gate)
        {
            return (MigrationStateInfo)_info.Clone();
        }
    }

    /// <summary>
    /// The secondary that runs (or last ran) the item; null for an unknown or waiting item.
    /// </summary>
    public string GetServiceId(string itemId)
    {
        lock (_gate)
        {
            return _items.TryGetValue(itemId, out var item) ? item.ServiceId : null;
        }
    }

    public bool Contains(string itemId)
    {
        lock (_gate)
        {
            return _items.ContainsKey(itemId);
        }
    }

    /// <summary>
    /// The secondaries that run items of this run now.
    /// </summary>
    public IReadOnlyList<string> GetRunningServiceIds()
    {
        lock (_gate)
        {
            return _items.Values.Where(i => !i.Finished && i.ServiceId != null).Select(i => i.ServiceId).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }

    /// <summary>
    /// Takes the next waiting item, unless the run is stopping or has none.
    /// </summary>
    public bool TryTakeWaitingItem(out string itemId)
    {
        lock (_gate)
        {
            itemId = null;
            if (_info.State is MigrationProcessState.Stopping || IsFinished(_info.State) || _waiting.Count == 0)
            {
                return false;
            }

            itemId = _waiting.Dequeue();
            return true;
        }
    }

    /// <summary>
    /// Records that the item was handed to the secondary; the run is then Running.
    /// </summary>
    public void ItemAssigned(string itemId, string serviceId)
    {
        lock (_gate)
        {
            var item = GetItem(itemId);
            item.ServiceId = serviceId;
            item.Finished = false;
            item.Result = ResultStatus.None;
            _info.State = MigrationProcessState.Running;
            _info.LastDatetimeActivityUtc = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Puts an item back in line, to wait for a secondary with room.
    /// </summary>
    public void Requeue(string itemId)
    {
        lock (_gate)
        {
            var item = GetItem(itemId);
            item.ServiceId = null;
            item.Finished = false;
            item.Result = ResultStatus.None;
            if (!_waiting.Contains(item.Id))
            {
                _waiting.Enqueue(item.Id);
            }

            if (IsFinished(_info.State))
            {
                _info.State = MigrationProcessState.Running;
                _info.StopReason = StopReason.None;
            }
        }
    }

    /// <summary>
    /// A secondary's report on an item: None while it runs, any other result once it has ended.
    /// Returns whether this report ended the run.
    /// </summary>
    public bool ItemStateChanged(string itemId, string serviceId, ResultStatus result)
    {
        lock (_gate)
        {
            if (!_items.TryGetValue(itemId, out var item))
            {
                return false;
            }

            item.ServiceId = serviceId ?? item.ServiceId;
            item.Result = result;
            item.Finished = result != ResultStatus.None;
            _info.LastDatetimeActivityUtc = DateTime.UtcNow;
            if (!item.Finished && IsFinished(_info.State))
            {
                // An item restarted after the run ended brings the run back.
                _info.State = MigrationProcessState.Running;
            }

            return UpdateFinalState();
        }
    }

    /// <summary>
    /// A secondary stopped every item it ran of this run. Returns whether that ended the run.
    /// </summary>
    public bool ServiceStopped(string serviceId, ResultStatus result)
    {
        lock (_gate)
        {
            foreach (var item in _items.Values.Where(i => !i.Finished && string.Equals(i.ServiceId, serviceId, StringComparison.OrdinalIgnoreCase)))
            {
                item.Finished = true;
                item.Result = result;
            }

            return UpdateFinalState();
        }
    }

    /// <summary>
    /// Asks the run to stop: waiting items are dropped as stopped, and the run is Stopping until
    /// the secondaries have stopped the running ones. Returns whether that ended the run.
    /// </summary>
    public bool RequestStop(StopReason reason)
    {
        lock (_gate)
        {
            if (IsFinished(_info.State))
            {
                return false;
            }

            while (_waiting.Count > 0)
            {
                var item = _items[_waiting.Dequeue()];
                item.Finished = true;
                item.Result = ResultStatus.Stopped;
            }

            _info.StopReason = reason;
            _info.State = MigrationProcessState.Stopping;
            return UpdateFinalState();
        }
    }

    /// <summary>
    /// The start failed as a whole (for example no configuration file could be written).
    /// </summary>
    public void Fail(string message)
    {
        lock (_gate)
        {
            _waiting.Clear();
            _info.State = MigrationProcessState.Error;
            _info.Message = message;
            _info.CompletedTime = DateTime.UtcNow;
        }
    }

    public static bool IsFinished(MigrationProcessState state) =>
        state is MigrationProcessState.Completed or MigrationProcessState.Stopped or MigrationProcessState.Error;

    private MigrationItemRun GetItem(string itemId) =>
        _items.TryGetValue(itemId ?? string.Empty, out var item) ? item : throw new ArgumentException($"The item {itemId} is not part of migration {MigrationId}.", nameof(itemId));

    private bool UpdateFinalState()
    {
        if (IsFinished(_info.State) || _waiting.Count > 0 || _items.Values.Any(i => !i.Finished))
        {
            return false;
        }

        _info.State = _info.State == MigrationProcessState.Stopping ? MigrationProcessState.Stopped : MigrationProcessState.Completed;
        _info.CompletedTime = DateTime.UtcNow;
        return true;
    }

    private sealed class MigrationItemRun
    {
        public MigrationItemRun(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public string ServiceId { get; set; }

        public bool Finished { get; set; }

        public ResultStatus Result { get; set; }
    }
}
