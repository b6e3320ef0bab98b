/*
 * Holds one page of environment-scan results: folder items, file entries, and paging state. Both
 * lists start empty rather than null.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;

namespace MelveVia.Migrate.Migration.Dropbox.EnvironmentScan
{
    public class DropboxEnvironmentScanResults
    {
        public DropboxEnvironmentScanResults()
        {
			this.Folders = new System.Collections.Generic.List<DropboxEnvironmentScanFolderItem>();
			this.Files = new System.Collections.Generic.List<DropboxListFolder.ListFolderEntry>();
		}

		public List<DropboxEnvironmentScanFolderItem> Folders
        {
            get;
            set;
        }
        public List<DropboxListFolder.ListFolderEntry> Files
        {
            get;
            set;
        }
        /// <summary>
        /// HasMore and Cursor carry list-folder paging state, telling a caller whether another page
        /// exists and where it continues.
        /// </summary>
        public bool HasMore
        {
            get;
            set;
        }
        public string Cursor
        {
            get;
            set;
        }
    }
}
