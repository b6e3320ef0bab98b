/*
 * Holds the fields for one version of a migrated item: identity, check-in comment, creation and
 * modification times and users, name, size, version label, path, list-item ids and parent folder.
 * ManifestArguments derives from it, so a single object describes the current version while its
 * Versions list holds the earlier ones. The class only stores values and does no checking. Name,
 * CheckInComment, CreatedBy and Version start as empty strings. Id, AzureId, InitializationVector,
 * Path, ListItemUniqueId and ParentFolderId start as null.
 */
using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class ManifestArgumentsVersion
    {
        private string _id;
        private string _checkInComment = string.Empty;
        /// <summary>
        /// Both DateTime fields hold DateTime.MinValue until they are set, since they are not
        /// nullable.
        /// </summary>
        private DateTime _timeCreated;
        private string _createdBy = string.Empty;
        private string _name = string.Empty;
        private long _fileSize;
        private string _version = string.Empty;
        private string _azureId;
        private string _initializationVector;
        /// <summary>
        /// Author and ModifiedBy reuse the extended assignment type, so a user is given by login,
        /// email and display name.
        /// </summary>
        private DeploymentAssignmentExtended _author;
        private string _path;
        private DeploymentAssignmentExtended _modifiedBy;
        /// <summary>
        /// ListItemId is 0 until it is assigned.
        /// </summary>
        private int _listItemId;
        private string _listItemUniqueId;
        private DateTime _timeLastModified;
        private string _parentFolderId;

        public string Id { get => _id; set => _id = value; }
        public string CheckInComment { get => _checkInComment; set => _checkInComment = value; }
        public DateTime TimeCreated { get => _timeCreated; set => _timeCreated = value; }
        public string CreatedBy { get => _createdBy; set => _createdBy = value; }
        public string Name { get => _name; set => _name = value; }
        public long FileSize { get => _fileSize; set => _fileSize = value; }
        public string Version { get => _version; set => _version = value; }
        public string AzureId { get => _azureId; set => _azureId = value; }
        public string InitializationVector { get => _initializationVector; set => _initializationVector = value; }
        public DeploymentAssignmentExtended Author { get => _author; set => _author = value; }
        public string Path { get => _path; set => _path = value; }
        public DeploymentAssignmentExtended ModifiedBy { get => _modifiedBy; set => _modifiedBy = value; }
        public int ListItemId { get => _listItemId; set => _listItemId = value; }
        public string ListItemUniqueId { get => _listItemUniqueId; set => _listItemUniqueId = value; }
        public DateTime TimeLastModified { get => _timeLastModified; set => _timeLastModified = value; }
        public string ParentFolderId { get => _parentFolderId; set => _parentFolderId = value; }
    }
}
