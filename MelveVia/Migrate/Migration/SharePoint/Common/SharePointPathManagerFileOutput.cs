/*
 * Carries the result of GetFilePath for one file. FolderPath is the truncated folder when
 * SharePointTruncateFolder is on and the validated one otherwise, empty for the root. ItemId and
 * Id come from a stored item and stay 0 and null when none applies. ParentFolderUniqueId is '/'
 * unless the first parent's stored item has an Id. ForceMigration is ResolveForceMigration's
 * result. The properties only store values.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    public class SharePointPathManagerFileOutput
    {
        private string _folderPath;

        private string _fileName;

        private bool _forceMigration;

        private string _parentFolderUniqueId;

        private int _itemId;

        private string _id;

        public SharePointPathManagerFileOutput()
        {
        }

        public string FolderPath
        {
            get
            {
                return _folderPath;
            }

            set
            {
                _folderPath = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                _fileName = value;
            }
        }

        public bool ForceMigration
        {
            get
            {
                return _forceMigration;
            }

            set
            {
                _forceMigration = value;
            }
        }

        public string ParentFolderUniqueId
        {
            get
            {
                return _parentFolderUniqueId;
            }

            set
            {
                _parentFolderUniqueId = value;
            }
        }

        public int ItemId
        {
            get
            {
                return _itemId;
            }

            set
            {
                _itemId = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }
    }
}
