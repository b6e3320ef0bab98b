/*
 * Immutable pair of a folder's server-relative URL and a file count, set once through the
 * constructor and exposed through read-only properties.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class SmTotalFileCount
    {
        /// <summary>
        /// Backing field read by FolderServerRelativeUrl; because it is readonly, only the
        /// constructor can assign it.
        /// </summary>
        private readonly string folderServerRelativeFolderServerRelativeUrl;
        private readonly int totalFileCount;

        public SmTotalFileCount(string folderServerRelativeFolderServerRelativeUrl, int totalFileCount)
        {
            this.folderServerRelativeFolderServerRelativeUrl = folderServerRelativeFolderServerRelativeUrl;
            this.totalFileCount = totalFileCount;
        }

        #region properties
        public string FolderServerRelativeUrl => folderServerRelativeFolderServerRelativeUrl;
        public int TotalFileCount => totalFileCount;
        #endregion
    }
}
