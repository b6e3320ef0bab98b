/*
 * Folder item from an environment scan, pairing the list-folder entry with Dropbox folder
 * metadata; either may be null until set.
 */
using MelveVia.Migrate.Migration.Dropbox.Models.V2;

namespace MelveVia.Migrate.Migration.Dropbox.EnvironmentScan
{
    public class DropboxEnvironmentScanFolderItem
    {
        public DropboxEnvironmentScanFolderItem()
        {
        }

        public DropboxListFolder.ListFolderEntry Entry
        {
            get;
            set;
        }
        public MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxFolderMetadata Metadata
        {
            get;
            set;
        }
    }
}
