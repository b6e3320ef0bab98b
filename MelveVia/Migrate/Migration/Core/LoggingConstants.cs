namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Logger names of the engine.
    /// </summary>
    public static class LoggingConstants
    {
        public const string ITEM_EXPORTER_BASE = "Migration.Core.ItemExporterBase";
        // What a document's items are traced under.
        public const string Doc = "Doc";
    }
}
