/*
 * Holds one stored row of throughput data per user: UserId as primary key, export and import
 * status and state, a creation time, and the JSON of the counters. APIThroughputStatistics owns
 * one of these and saves it through its storage accessor.
 */
using MelveVia.Migrate.Common;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    [Serializable]
    public class APIThroughputStatisticsEntity : ICloneable
    {

        [PrimaryKey(true, true, false)]
        public virtual string UserId { get; set; } = string.Empty;

        [AllowNull(true)]
        public string ExportStatus { get; set; } = string.Empty;

        public string ImportStatus { get; set; } = string.Empty;
        /// <summary>
        /// Set to the local time when the object is built.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [AllowNull(true)]
        public string JSONContent { get; set; } = string.Empty;

        public APIThroughputStatisticsEntity()
        {
        }

        public APIThroughputState ExportState
        {
            get;
            set;
        }

        public APIThroughputState ImportState
        {
            get;
            set;
        }

        /// <summary>
        /// Shallow copy; the string fields are immutable, so changing the copy's text fields leaves
        /// the original's alone.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
