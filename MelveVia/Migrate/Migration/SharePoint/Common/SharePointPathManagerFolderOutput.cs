/*
 * Carries the result of GetFolderPath: the resolved folder path, the stored id and force flag from
 * ResolveForceMigration, and PathDocuments. GetFolderPath returns null instead of an instance when
 * the folder cannot be placed.
 */
using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    public class SharePointPathManagerFolderOutput
    {
        private string _id;

        private string _path;

        /// <summary>
        /// Maps resolved paths to their folder documents, shortest key inserted first; entries
        /// whose path resolved to null are absent.
        /// </summary>
        private Dictionary<string, InternalDocument> _pathDocuments;

        private bool _forceMigration;

        public SharePointPathManagerFolderOutput()
        {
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

        public string Path
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }

        public Dictionary<string, InternalDocument> PathDocuments
        {
            get
            {
                return _pathDocuments;
            }

            set
            {
                _pathDocuments = value;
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
    }
}
