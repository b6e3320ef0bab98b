namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The STATUS values of iCalendar tasks and events that ICalParser tells apart.
    /// </summary>
    public static class StatusType
    {
        public const string NeedsAction = "NEEDS-ACTION";
        public const string InProgress = "IN-PROCESS";
        public const string Completed = "COMPLETED";
        public const string Cancelled = "CANCELLED";
        public const string Deferred = "DEFERRED";
        public const string WgOnOthers = "WAITING";
    }
}
