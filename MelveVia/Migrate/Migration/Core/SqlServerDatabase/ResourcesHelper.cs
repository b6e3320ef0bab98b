namespace MelveVia.Migrate.Migration.Core.SqlServerDatabase
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Reads the SQL Server scripts shipped inside this assembly (SqlServerDatabase/Scripts).
    /// </summary>
    public static class ResourcesHelper
    {
        /// <summary>
        /// Recalculates the TotalStatistics row whose Id is the parameter @Id.
        /// </summary>
        public const string TotalStatisticsQuery = "SqlServerDatabase.Scripts.TotalStatisticsQuery.sql";

        public static string GetTextStringFromResourceFile(string resourceName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)
                ?? throw new InvalidOperationException($"The resource {resourceName} is missing."))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
