namespace MelveVia.Migrate.Migration.Pst
{
    /// <summary>
    /// Represents a PST folder information.
    /// </summary>
    public class FolderInfo
    {
        /// <summary>
        /// Gets or sets the name of the folder.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the source name of the folder.
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Gets or sets the type of the folder.
        /// </summary>
        public PstFolderType Type { get; set; }
    }
}
