/*
 * Contract for a controller that processes, stops and restarts migration users by key or id. It
 * exposes a concurrent map of the users in progress, and reports liveness, elapsed time, cached
 * process state, volume cap state and stop reason.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using System.Collections.Concurrent;

namespace MelveVia.Migrate.Migration.MigrationProcess.Interfaces
{
    public interface IThreadController
    {
        string ConfigLocation { get; set; }
        /// <summary>
        /// Write-only: callers can set this value but can never read it back through this
        /// interface.
        /// </summary>
        string OriginalConfigLocation { set; }
        bool SystemAddressBook { get; set; }
        ConcurrentDictionary<string, string> CurrentlyProcessingUsers { get; }
        int CurrentlyProcessingUsersCount { get; }
        bool IsAlive { get; }
        bool HasExportUsers { get; }
        void Process(string key);
        void Stop();
        void StopUser(string userId);
        void RestartUser(string userId, string skipId = null, bool enableTrace = false);
        bool MigrationRequestInProgress { get; set; }
        TimeSpan ElapsedTime { get; }
        MigrationProcessState CachedState { get; }
        void UpdateAllUserStatus(string status, MigrationState state, string whenState = null);
        VolumeCapState VolumeState { get; }
        StopReason StopReason { get; }

    }
}
