/*
 * Carries the two parts GetEmailPath splits from the validated, truncated email path: the folder
 * path and the file name. The properties only store and return their values, with no checks.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    public class SharePointPathManagerEmailAttachmentOutput
    {
        private string _folderPath;
        private string _fileName;

        public SharePointPathManagerEmailAttachmentOutput()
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
    }
}
