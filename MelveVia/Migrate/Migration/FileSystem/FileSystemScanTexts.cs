namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// Messages of the file system scan; the {0} of a format is the path concerned.
    /// </summary>
    public static class UiString
    {
        public const string DirectoryDoesNotExists = "Directory does not exist";
        public const string Error_AccessDenied_Directory = "Access to the directory '{0}' is denied";
        public const string Error_AccessGetPermissions = "The permissions of '{0}' could not be read";
    }

    /// <summary>
    /// Why an item's sharing needs to change, as the scan report lists it.
    /// </summary>
    public static class RestrictionTypes
    {
        public const string InheritanceBroken = "Inheritance broken";
        public const string AdminAccess = "Administrator access";
    }

    /// <summary>
    /// Defaults shared by the file system reports.
    /// </summary>
    public static class AppDefaultValues
    {
        /// <summary>
        /// Joins several causes or errors in one report cell.
        /// </summary>
        public const string SplitterEntityMessageErrors = "; ";
    }

    /// <summary>
    /// Values written into the file system scan rows.
    /// </summary>
    public static class FileContentConst
    {
        public const string FileSystemSource = "FileSystem";
    }
}
