namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// None comes last and marks a missing status, not a state of progress.
    /// </summary>
    public enum TaskStatus
    {
        NotStarted,
        InProgress,
        Completed,
        WaitingOnOthers,
        Deferred,
        None,

        // Other spellings that callers use for the values above.
        Open = NotStarted,
        TOXML_TASK_ACTIVE = InProgress,
        TOXML_TASK_COMPLETE = Completed,
        TOXML_TASK_DEFERRED = Deferred,
    }
}
