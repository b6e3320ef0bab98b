/*
 * Holds one user's environment-scan results: user name, root folder, file and folder counts,
 * counts of items whose paths are too deep, the maximum depth, total size, and report items
 * gathered in a ConcurrentBag.
 */
using System.Collections.Concurrent;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;

namespace MelveVia.Migrate.Migration.FileSystem
{
    public class ScanProcessUserContext
    {
        private readonly object _locker = new();

        public ScanProcessUserContext()
        {
            ReportItems = new ConcurrentBag<ReportItemBase>();
            UserFilesCount = 0;
            UserFoldersCount = 0;
            // Replaces the field initializer's 0, because constructor bodies run after field
            // initializers, so a new context reports a depth of 1.
            MaximumPathDepth = 1;
        }

        /// <summary>
        /// Chains to the parameterless constructor so the bag and counters are set before the name,
        /// root and depth limit.
        /// </summary>
        public ScanProcessUserContext(string userName, string rootFolder, int pathTooDeep) : this()
        {
            UserName = userName;
            RootFolder = rootFolder;
            PathTooDeep = pathTooDeep;
        }

        private int _pathTooDeep;

        public int PathTooDeep
        {
            get => _pathTooDeep;
            set => _pathTooDeep = value;
        }

        public long UserFilesCount = 0;
        public long UserFoldersCount = 0;
        public long PathTooDeepFiles = 0;
        public long PathTooDeepFolders = 0;
        public long MaximumPathDepth = 0;

        private long _totalFileSize;

        public long TotalFileSize
        {
            get => _totalFileSize;
            set => _totalFileSize = value;
        }

        private string _userName;

        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        private string _rootFolder;

        public string RootFolder
        {
            get => _rootFolder;
            set => _rootFolder = value;
        }


        private ConcurrentBag<ReportItemBase> _ReportItems;

        public ConcurrentBag<ReportItemBase> ReportItems
        {
            get => _ReportItems;
            set => _ReportItems = value;
        }
    }
}
