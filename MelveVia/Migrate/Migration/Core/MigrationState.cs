/*
 * Migration states, where one number can carry many names. There are eight implicit values from 0
 * to 7, explicit values from 8 to 12, and then aliases that reuse those numbers.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public enum MigrationState
    {
        None,
        InProgress,
        Waiting,
        Warning,
        Success,
        Failed,
        Stopped,
        Purging,

        // Values that callers name and that had no member of their own.
        Aborted = 8,
        EmergencyStop = 9,
        CompletedWithErrors = 10,
        Analysis = 11,
        MIGRATION_STATE_IMPORT = 12,

        // Other spellings that callers use for the values above.
        NotDefined = None,
        /// <summary>
        /// Each alias below equals an earlier member. A switch cannot list two such names as
        /// separate cases, and ToString on a shared value may return any of its names.
        /// </summary>
        NotStarted = None,
        Unknown = None,
        Created = None,
        /// <summary>
        /// Active through Starting all equal InProgress, so one test against InProgress matches
        /// every one of them.
        /// </summary>
        Active = InProgress,
        Processing = InProgress,
        Running = InProgress,
        Normal = InProgress,
        Information = InProgress,
        Info = InProgress,
        Inprogress = InProgress,
        InProcess = InProgress,
        PROGRESSING = InProgress,
        E_WorkInProgress = InProgress,
        ExportInProgress = InProgress,
        DataExportInProgress = InProgress,
        Discovering = InProgress,
        Downloaded = InProgress,
        Initialized = InProgress,
        Initializing = InProgress,
        LocalDiskExport = InProgress,
        Preparing = InProgress,
        RetrievingData = InProgress,
        Start = InProgress,
        Starting = InProgress,
        Idle = Waiting,
        Queued = Waiting,
        Completed = Success,
        Finished = Success,
        Error = Failed,
        Fail = Failed,
        Interrupted = Stopped,
        InterruptedByUser = Stopped,
    }
}
