/*
 * Describes one exported file version: who created and last modified it, when it was created, its
 * check-in comment, version and label, where its content stream lies and the hash of that content.
 * Every string starts empty rather than null, and the id and size come from FileVersionBase.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class FileVersionExport : FileVersionBase
    {
        /// <summary>
        /// Stays DateTime.MinValue until set, since the constructor leaves it alone.
        /// </summary>
        private DateTime _created;
        private string _checkInComment = string.Empty;
        private string _createdBy = string.Empty;
        private string _versionLabel = string.Empty;
        private string _version = string.Empty;
        private string _lastModifiedBy = string.Empty;
        private string _streamLocation = string.Empty;
        private string _contentHash = string.Empty;

        public FileVersionExport()
        {

        }

        public string CheckInComment
        {
            get { return _checkInComment; }
            set { _checkInComment = value; }
        }
        public DateTime Created
        {
            get { return _created; }
            set { _created = value; }
        }
        public string CreatedBy
        {
            get { return _createdBy; }
            set { _createdBy = value; }
        }
        public string VersionLabel
        {
            get { return _versionLabel; }
            set { _versionLabel = value; }
        }
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        public string LastModifiedBy
        {
            get { return _lastModifiedBy; }
            set { _lastModifiedBy = value; }
        }
        public string StreamLocation
        {
            get { return _streamLocation; }
            set { _streamLocation = value; }
        }
        public string ContentHash
        {
            get { return _contentHash; }
            set { _contentHash = value; }
        }
    }
}
