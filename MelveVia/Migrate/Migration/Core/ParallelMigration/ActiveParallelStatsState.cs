namespace MelveVia.Migrate.Migration.Core.ParallelMigration
{
    public class ActiveParallelStatsState
    {
        public ActiveParallelStatsState()
        {

        }

        /// <summary>
        /// Active user in parallel running at the same time
        /// </summary>
        public int RunningUsersInParallel { get; set; } = 0;

        public int ActiveMigrationWorkers { get; set; } = 0;
    }
}
