namespace MelveVia.Migrate.Common.Exceptions
{
    /// <summary>
    /// Marks an exception's message with the side of the migration that failed, so export and
    /// import failures read differently in logs and results.
    /// </summary>
    public static class ExceptionMessageBuilder
    {
        public const string EXPORT_PREFIX = "Export error: ";
        public const string IMPORT_PREFIX = "Import error: ";

        public static string BuildExportException(string? message)
        {
            return EXPORT_PREFIX + message;
        }

        public static string BuildImportException(string? message)
        {
            return IMPORT_PREFIX + message;
        }
    }
}
