namespace MelveVia.Migrate.Migration.Label.Common
{
    /// <summary>
    /// Status lines of the Box export.
    /// </summary>
    public static class BoxStatus
    {
        public const string DOCUMENT_MIGRATION = "Exporting documents";
    }
}
