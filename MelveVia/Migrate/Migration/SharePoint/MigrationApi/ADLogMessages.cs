namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// Log texts of the Migration API's storage wrappers.
    /// </summary>
    internal static class ADLogMessages
    {
        public const string CloudContainerWrapperDeleteIfExists01 = "{0}: the container is not import storage and is kept.";
        public const string ExceptionHelperLogThrowExceptionError01 = "Migration API error in ";
        public const string ExceptionHelperLogThrowExceptionError03 = "Storage service error code: {0}";
    }
}
