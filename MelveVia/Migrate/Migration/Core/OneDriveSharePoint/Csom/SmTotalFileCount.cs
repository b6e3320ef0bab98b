/*
 * Immutable pair linking a folder's server-relative URL to a total file count; both values are
 * fixed at construction.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Csom
{
    public class SmTotalFileCount
    {
        private readonly string m_folderServerRelativeUrl;
        private readonly int m_totalFileCount;

        /// <summary>
        /// Stores both arguments as given, with no null or range checks, so a negative count or
        /// null URL passes through.
        /// </summary>
        public SmTotalFileCount(string folderServerRelativeFolderServerRelativeUrl, int totalFileCount)
        {
            m_folderServerRelativeUrl = folderServerRelativeFolderServerRelativeUrl;
            m_totalFileCount = totalFileCount;
        }

        public string FolderServerRelativeUrl => m_folderServerRelativeUrl;
        public int TotalFileCount => m_totalFileCount;
    }
}
