/*
 * Tracks the secondary services through their heartbeats, in a map keyed by the name each
 * secondary reports. A heartbeat creates or refreshes an entry, a stop event flags it, and each
 * item assignment bumps a counter on the entry that the next heartbeat resets. GetServers turns
 * every entry into a new status snapshot, judged against the primary's own version at the time of
 * the call. GetState exposes the last heartbeat's per-item state, and GetClient builds a gRPC
 * client for the heartbeat's host name, or for the id itself when there is none.
 */
using System.Collections.Concurrent;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Migrate.Common;

namespace ObbeNo.MasterService;

/// <summary>
/// Keeps each secondary's latest heartbeat. A secondary whose heartbeat is older than the timeout
/// is Offline, one that stopped is Offline at once, and one of another version than the primary
/// is VersionDoesNotMatch; only an Ok secondary is given items. The primary reaches a secondary
/// over gRPC at the host name it reports.
/// </summary>
public class MigrationSlavesManager : IMigrationSlavesManager
{
    /// <summary>
    /// The check is strictly greater-than, so a heartbeat exactly 60 seconds old still counts as
    /// online.
    /// </summary>
    public static readonly TimeSpan HeartbeatTimeout = TimeSpan.FromSeconds(60);

    private readonly IGrpcClientsFactory _grpcClientsFactory;
    /// <summary>
    /// Keys ignore case, so "NodeA" and "nodea" share one entry. Nothing here removes an entry, so
    /// a secondary that went offline keeps appearing in GetServers as Offline.
    /// </summary>
    private readonly ConcurrentDictionary<string, SecondaryEntry> _secondaries = new(StringComparer.OrdinalIgnoreCase);

    public MigrationSlavesManager(IGrpcClientsFactory grpcClientsFactory)
    {
        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
    }

    public void OnHeartbeat(HeartbeatEventArgs heartbeat)
    {
        ArgumentNullException.ThrowIfNull(heartbeat);
        // A heartbeat without a name cannot be keyed, so it is dropped without an error.
        if (string.IsNullOrEmpty(heartbeat.SlaveName))
        {
            return;
        }

        // A new name gets an entry whose start time is now. A known name is refreshed in place,
        // which also clears Stopped and resets the assignment counter.
        _secondaries.AddOrUpdate(heartbeat.SlaveName,
            _ => new SecondaryEntry(heartbeat, DateTime.UtcNow),
            (_, existing) => existing.Update(heartbeat, DateTime.UtcNow));
    }

    public void OnServiceStopped(string serviceId)
    {
        // A stop for an empty or unknown id is ignored. A known entry reads as Offline until its
        // next heartbeat clears the flag.
        if (!string.IsNullOrEmpty(serviceId) && _secondaries.TryGetValue(serviceId, out var entry))
        {
            entry.Stopped = true;
        }
    }

    public void OnItemAssigned(string serviceId)
    {
        if (!string.IsNullOrEmpty(serviceId) && _secondaries.TryGetValue(serviceId, out var entry))
        {
            entry.ItemAssigned(DateTime.UtcNow);
        }
    }

    public List<ActiveSecondaryServiceData> GetServers()
    {
        var now = DateTime.UtcNow;
        // The primary's version is read for each entry at call time, and the list is sorted by
        // machine name, ignoring case, so callers see a stable order.
        return _secondaries.Values.Select(e => e.ToServiceData(now, VersionHelper.GetAppVersionString())).OrderBy(s => s.MachineName, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public SecondaryServiceStateResult GetState(string serviceId)
    {
        if (string.IsNullOrEmpty(serviceId) || !_secondaries.TryGetValue(serviceId, out var entry))
        {
            return null;
        }

        // The heartbeat's State may be null; an empty map is returned in that case, so callers can
        // enumerate without a null check.
        var heartbeat = entry.Heartbeat;
        return new SecondaryServiceStateResult
        {
            State = heartbeat.State ?? new Dictionary<string, List<SecondaryServiceProcessingItem>>(),
            IsPrimary = heartbeat.IsPrimary
        };
    }

    public ISecondaryMigrationServiceClient GetClient(string serviceId)
    {
        // An unknown id, or a heartbeat without a host name, falls back to using the service id
        // itself as the host to dial.
        var host = _secondaries.TryGetValue(serviceId ?? string.Empty, out var entry) && !string.IsNullOrEmpty(entry.Heartbeat.HostName)
            ? entry.Heartbeat.HostName
            : serviceId;
        return _grpcClientsFactory.BuildSecondaryMigrationServiceClient(host);
    }

    /// <summary>
    /// The status of a secondary as of now.
    /// </summary>
    public static SecondaryServiceStatus GetStatus(DateTime lastHeartbeatUtc, bool stopped, string version, string primaryVersion, DateTime utcNow)
    {
        // Stopped wins over everything else. Example: last heartbeat at 10:00:00 and now 10:01:01
        // gives 61 s, which is over 60 s, so the secondary is Offline even when its version
        // matches.
        if (stopped || utcNow - lastHeartbeatUtc > HeartbeatTimeout)
        {
            return SecondaryServiceStatus.Offline;
        }

        // Versions are compared as whole strings, ignoring case only: "1.2" against "1.2.0" gives
        // VersionDoesNotMatch.
        return string.Equals(version, primaryVersion, StringComparison.OrdinalIgnoreCase) ? SecondaryServiceStatus.Ok : SecondaryServiceStatus.VersionDoesNotMatch;
    }

    private sealed class SecondaryEntry
    {
        /// <summary>
        /// Counts the items handed to this secondary since its last heartbeat, which that heartbeat
        /// cannot list yet. It is added to the reported count, so dispatch sees the load before the
        /// secondary reports it.
        /// </summary>
        private int _assignedSinceHeartbeat;

        public SecondaryEntry(HeartbeatEventArgs heartbeat, DateTime utcNow)
        {
            Heartbeat = heartbeat;
            LastHeartbeatUtc = utcNow;
            // StartTimeUtc is when this primary first saw the secondary, or saw its current
            // session, not when the secondary's process started.
            StartTimeUtc = utcNow;
        }

        public HeartbeatEventArgs Heartbeat { get; private set; }

        public DateTime LastHeartbeatUtc { get; private set; }

        public DateTime StartTimeUtc { get; private set; }

        public DateTime LastMigrationStartTimeUtc { get; private set; }

        public bool Stopped { get; set; }

        public SecondaryEntry Update(HeartbeatEventArgs heartbeat, DateTime utcNow)
        {
            // A new session is a restarted service: its uptime starts again.
            if (heartbeat.SessionId != Heartbeat.SessionId)
            {
                StartTimeUtc = utcNow;
            }

            Heartbeat = heartbeat;
            LastHeartbeatUtc = utcNow;
            Stopped = false;
            // The counter is zeroed on each heartbeat, so it covers only assignments made after
            // the latest heartbeat.
            Interlocked.Exchange(ref _assignedSinceHeartbeat, 0);
            return this;
        }

        public void ItemAssigned(DateTime utcNow)
        {
            // The increment is interlocked, matching the interlocked reset in Update, since
            // assignments and heartbeats can arrive on different threads.
            Interlocked.Increment(ref _assignedSinceHeartbeat);
            LastMigrationStartTimeUtc = utcNow;
        }

        public ActiveSecondaryServiceData ToServiceData(DateTime utcNow, string primaryVersion)
        {
            // Flattens the heartbeat's per-migration lists into one list of every item the
            // secondary reported.
            var items = Heartbeat.State?.Values.SelectMany(v => v).ToList() ?? new List<SecondaryServiceProcessingItem>();
            // Takes the later of the last assignment made here and the latest start among the
            // reported items. With no reported items only the local time counts, and it stays at
            // DateTime.MinValue until the first assignment.
            var lastStart = items.Count == 0 ? LastMigrationStartTimeUtc : new[] { LastMigrationStartTimeUtc, items.Max(i => i.StartTimeUtc) }.Max();
            return new ActiveSecondaryServiceData
            {
                MachineName = Heartbeat.SlaveName,
                HostName = Heartbeat.HostName,
                RunningMigrationsCount = items.Count + Volatile.Read(ref _assignedSinceHeartbeat),
                ActiveProcessWorkers = items.Sum(i => i.ActiveProcessWorkers),
                MaxUsers = Heartbeat.MaxUsers,
                LastMigrationStartTimeUtc = lastStart,
                StartTime = StartTimeUtc,
                Status = GetStatus(LastHeartbeatUtc, Stopped, Heartbeat.Version, primaryVersion, utcNow),
                Version = Heartbeat.Version,
                PendingOperation = Heartbeat.PendingOperation,
                IsPrimary = Heartbeat.IsPrimary
            };
        }
    }
}
