using MelveVia.Migrate.Migration.Core.SqlServerDatabase;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.SqlServer
{
    /// <summary>
    /// The SQL Server scripts of these repositories.
    /// </summary>
    public static class SqlScripts
    {
        /// <summary>
        /// The total statistics script, taking the row's id as @MigrationJob_Id.
        /// </summary>
        public static string RecalculateTotalStatistics()
        {
            return "DECLARE @Id uniqueidentifier = @MigrationJob_Id;" + Environment.NewLine +
                   ResourcesHelper.GetTextStringFromResourceFile(ResourcesHelper.TotalStatisticsQuery);
        }
    }
}
