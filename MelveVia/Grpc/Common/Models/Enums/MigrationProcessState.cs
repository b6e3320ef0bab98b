namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Completed, Stopped and Error are end states; Stopping comes before Stopped.
    /// </summary>
    public enum MigrationProcessState
    {
        None,
        PreparingData,
        Running, 
        Queueing,
        Completed,
        Stopped,
        Error,
        Stopping,

        // Values that callers name and that had no member of their own.
        ERRORS = 8,
        DATA_MOVED = 9,
        DATA_POST_UPDATES = 10,
        SCHEMAS_MIGRATED = 11,
        Analysis = 12,
        Idle = 13,
        Pausing = 14,
        Resuming = 15,

        // Other spellings that callers use for the values above.
        READY = None,
        Preparing = PreparingData,
        Initializing = PreparingData,
        Starting = PreparingData,
        Active = Running,
        Processing = Running,
        Paused = Queueing,
        Waiting = Queueing,
        COMPLETED = Completed,
        Finished = Completed,
        STOPPED = Stopped,
        Canceled = Stopped,
        Failed = Error,
        FAILED = Error,
        Canceling = Stopping,
    }
}
