/*
 * Wraps one Dropbox list-folder entry as a file item found during an environment scan.
 */
using MelveVia.Migrate.Migration.Dropbox.Models.V2;

namespace MelveVia.Migrate.Migration.Dropbox.EnvironmentScan
{
    public class DropboxEnvironmentScanFileItem
    {
        public DropboxEnvironmentScanFileItem()
        {
        }

        public DropboxListFolder.ListFolderEntry Entry
        {
            get;
            set;
        }
    }
}
