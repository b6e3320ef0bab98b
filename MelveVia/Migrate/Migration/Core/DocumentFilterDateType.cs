namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which date of a document the date filter compares (DocumentsFromDate/DocumentsToDate).
    /// </summary>
    public enum DocumentFilterDateType
    {
        /// <summary>
        /// The last-modified date; the default.
        /// </summary>
        LastModified = 0,

        /// <summary>
        /// The creation date.
        /// </summary>
        Created = 1,
    }
}
