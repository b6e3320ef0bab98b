namespace MelveVia.Migrate.Migration.Core.Utils
{
    /// <summary>
    /// Texts of the migration's throughput status as the portal shows them.
    /// </summary>
    public static class MigrationUI
    {
        public const string ThrottlingUnderNotice = "Throttling";
        public const string Loading = "Loading";
    }
}
