using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Clone copies each property by hand, so a property added to this class must also be added in
    /// Clone or the copy keeps its default.
    /// </summary>
    public class MigrationStateInfo :  ICloneable
    {
        /// <summary>
        /// Gets or sets a MigrationProcessState which indicates migration state
        /// </summary>
        public MigrationProcessState State { get; set; }

        /// <summary>
        /// Gets or sets information about current state
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets last datetime activity
        /// </summary>
        public DateTime LastDatetimeActivityUtc { get; set; }

        /// <summary>
        /// Gets or sets start migration time (UTC)
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets migration completed time
        /// </summary>
        public DateTime CompletedTime { get; set; }

        /// <summary>
        /// The destination of the migration
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// The source of the migration
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets a notification unique Id
        /// </summary>
        public long InProgressNotificationId { get; set; }

        /// <summary>
        /// Gets or sets a Configuration name
        /// </summary>
        public string ConfigurationName { get; set; }

        /// <summary>
        /// Gets or sets a Customer Id
        /// </summary>
        public Guid CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the reason the migration stopped
        /// </summary>
        public StopReason StopReason { get; set; }

        /// <summary>
        /// The migration was stopped due to Throttling.
        /// </summary>
        public bool IsThrottling { get; set; }

        /// <summary>
        /// Returns object to match ICloneable, so callers must cast the result back to
        /// MigrationStateInfo.
        /// </summary>
        public object Clone()
        {
            // Every copied member is a string or a value of a type from this model set; no list or
            // nested object is shared.
            return new MigrationStateInfo()
            {
                State = State,
                Message = Message,
                LastDatetimeActivityUtc = LastDatetimeActivityUtc,
                StartTime = StartTime,
                CompletedTime = CompletedTime,
                Source = Source,
                Destination = Destination,
                InProgressNotificationId = InProgressNotificationId,
                ConfigurationName = ConfigurationName,
                CustomerId = CustomerId,
                StopReason = StopReason,
                IsThrottling = IsThrottling
            };
        }
    }
}
