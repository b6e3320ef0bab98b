namespace MelveVia.Migrate.Migration.Core.Util
{
    /// <summary>
    /// How a parallel child's statistics row is prepared: a first start, or a retry of failed items on
    /// a first start, on a restart of one type, or on a restart of the children.
    /// </summary>
    public enum ParallelStatsStatusType
    {
        Initializing,
        RetryInitializing,
        RetryRestarting,
        RetryChildRestarting
    }

    /// <summary>
    /// The status text a parallel child's statistics row starts with.
    /// </summary>
    public static class ParallelStatisticsGetStatusType
    {
        public static string GetParallelStatusType(ParallelStatsStatusType statusType)
        {
            return statusType switch
            {
                ParallelStatsStatusType.RetryInitializing => "Initializing retry of failed items",
                ParallelStatsStatusType.RetryRestarting => "Restarting retry of failed items",
                ParallelStatsStatusType.RetryChildRestarting => "Restarting retry of failed items",
                _ => "Initializing"
            };
        }
    }
}
