namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Default values of stored items.
    /// </summary>
    public static class Defaults
    {
        /// <summary>
        /// The parent id that the document readers give an item at the top of a library ("Root").
        /// </summary>
        public const string TOP_LEVEL_PARENT_FOLDER_ID_STRING = "Root";
    }
}
