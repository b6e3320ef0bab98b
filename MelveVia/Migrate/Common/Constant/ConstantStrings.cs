namespace MelveVia.Migrate.Common.Constant
{
    /// <summary>
    /// Names of the cloud-storage layout: the user and content folders, the metadata keys and
    /// columns that objects are found by, and the file suffixes.
    /// </summary>
    public static class ConstantStrings
    {
        /// <summary>
        /// The folder of the user objects ("users/" + address).
        /// </summary>
        public const string USERS = "users/";

        /// <summary>
        /// The folder of the content objects ("contents/" + hash of the id).
        /// </summary>
        public const string CONTENTS = "contents/";

        public const string At = "@";

        /// <summary>
        /// The metadata key that every item metadata object carries.
        /// </summary>
        public const string MetadataKeyName = "Id";

        /// <summary>
        /// The column that a stored cloud-storage object is looked up by its source id in.
        /// </summary>
        public const string ID = "OriginalId";

        /// <summary>
        /// The property of a task's metadata that holds its sub-items.
        /// </summary>
        public const string ITEMS = "Items";

        public static class FileSuffixes
        {
            public const string Json = ".json";
            public const string TGZ = ".tgz";
            public const string TarGz = ".tar.gz";
            public const string Edited = "Edited";
        }
    }
}
