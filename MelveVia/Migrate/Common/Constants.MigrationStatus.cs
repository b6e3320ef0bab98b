namespace MelveVia.Migrate.Common
{
    public static partial class Constants
    {
        /// <summary>
        /// Status texts a migration writes to a user's statistics.
        /// </summary>
        public static class MigrationStatus
        {
            public const string Processing = "Processing";
        }
    }
}
