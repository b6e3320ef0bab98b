namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    /// <summary>
    /// Folder names of the exported items.
    /// </summary>
    public static class Folder
    {
        /// <summary>
        /// The name by which the importers know a user's main contacts folder.
        /// </summary>
        public const string ADDRESS_BOOK_FOLDERNAME = "%%MAIN_CONTACTS_FOLDER%%";
    }
}
