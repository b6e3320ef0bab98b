namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The status columns that the drivers write to the user statistics table for every item.
    /// </summary>
    public static class Comm
    {
        public const string STATUS = nameof(UserStatistics.Status);
        public const string STATE = nameof(UserStatistics.State);
    }
}
