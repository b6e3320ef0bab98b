/*
 * Defines three plain data shapes: a set of read flags with a starting change token, and file and
 * folder records carrying integer IDs, unique GUIDs and several URL forms. None of them holds
 * logic, and each value stays at its default until assigned.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class AsyncReadOptionsCsom
    {
        public bool IncludeDirectDescendantsOnly { get; set; }
        public bool IncludeExtendedMetadata { get; set; }
        public bool IncludeSecurity { get; set; }
        public bool IncludeVersions { get; set; }
        /// <summary>
        /// A string rather than a flag; null when unset.
        /// </summary>
        public string StartChangeToken { get; set; }
        public bool IncludePermission { get; set; }
    }

    public class FileCsom
    {
        #region properties

        public int Id { get; set; }
        public string LinkingUrl { get; set; }
        public System.Guid UniqueId { get; set; }
        /// <summary>
        /// A 64-bit size, so lengths beyond the int range still fit.
        /// </summary>
        public long Length { get; set; }
        public string Url { get; set; }
        public string DecodedUrl { get; set; }
        public string ServerRelativeUrl { get; set; }
        #endregion
    }

    public class FolderCsom
    {
        #region properties
        public System.Guid UniqueId { get; set; }
        public System.Guid ParentFolderUniqueId { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Typed as object here, unlike the string DecodedUrl on FileCsom, so callers must convert
        /// it before using it as text.
        /// </summary>
        public object DecodedUrl { get; set; }
        public string ServerRelativeUrl { get; set; }

        #endregion
    }
}
