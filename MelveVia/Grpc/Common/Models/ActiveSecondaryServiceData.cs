/*
 * Snapshot of one secondary service's load, status, version and pending operation, with settable
 * properties and one computed uptime.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class ActiveSecondaryServiceData
    {
        public ActiveSecondaryServiceData()
        {
        }

        public string MachineName { get; set; }
        public string HostName { get; set; }
        public int RunningMigrationsCount { get; set; }
        public int ActiveProcessWorkers { get; set; }
        public int MaxUsers { get; set; }
        public DateTime LastMigrationStartTimeUtc { get; set; }
        public DateTime StartTime { get; set; }
        public SecondaryServiceStatus Status { get; set; }
        /// <summary>
        /// Computed on each read from DateTime.UtcNow, so StartTime needs to be in UTC. For
        /// example, a StartTime of 10:00 UTC read at 12:30 UTC gives 2.5 hours.
        /// </summary>
        public TimeSpan Uptime => DateTime.UtcNow - StartTime;
        public string Version { get; set; }
        public PendingOperation PendingOperation { get; set; }
        public bool IsPrimary { get; set; }
    }
}
