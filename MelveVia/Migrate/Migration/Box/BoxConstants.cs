namespace MelveVia.Migrate.Migration.Box
{
    /// <summary>
    /// Values of the Box readers and exporters: the root folder, separators and request keys.
    /// </summary>
    public static class BoxConstants
    {
        public const string RootFolderId = "0";
        public const string FolderSeparator = "/";
    }

    public static class BoxApiConstants
    {
        /// <summary>The id under which the root folder's permission summary is kept.</summary>
        public const string ROOT_FOLDER = "0";
    }

    public static class BoxRequestKeys
    {
        /// <summary>The query key that names the fields to return.</summary>
        public const string Fields = "fields";
    }

    internal static class Constants
    {
        /// <summary>Joins an item id and the import user into a document id.</summary>
        public const string Dispatch = "|";
        public const string BackSlash = "\\";

        public static class Platforms
        {
            public const string Box = "Box";
        }
    }
}
