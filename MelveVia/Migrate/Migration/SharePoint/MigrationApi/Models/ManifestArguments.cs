/*
 * Describes one item, file or folder, to be packaged for the migration API. It inherits the
 * version fields that describe the current version and adds hashes, the object type, the item's
 * own and parent permission assignments, roles, free-form metadata, a title and a description.
 * Earlier versions are held in Versions as plain ManifestArgumentsVersion objects, so one instance
 * carries the item's full history. ToString gives a JSON snapshot of the whole graph.
 */
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class ManifestArguments : ManifestArgumentsVersion, IManifestArguments
    {
        private string _md5Hash;
        private SPObjectType _spObjectType;

        private string _originalLocation;

        private string _sourceFileHash;

        /// <summary>
        /// Both assignment lists stay null until a caller sets them, so code that reads them must
        /// allow for null.
        /// </summary>
        private List<DeploymentAssignmentExtended> _deploymentAssignments;

        private List<DeploymentAssignmentExtended> _parentDeploymentAssignments;

        private DeploymentRoles _deploymentRoles;

        /// <summary>
        /// Values are typed as object, so serializers write each one according to its runtime type.
        /// </summary>
        private Dictionary<string, object> _metadata;

        private bool _isFolder;

        /// <summary>
        /// Versions starts as an empty list, unlike the other collections here, so callers can add
        /// to it without creating it first.
        /// </summary>
        private List<ManifestArgumentsVersion> _versions = new List<ManifestArgumentsVersion>();

        private string _description;
        private string _title;

        public ManifestArguments() : base()
        {
        }

        public string Md5Hash { get => _md5Hash; set => _md5Hash = value; }
        public SPObjectType SpObjectType { get => _spObjectType; set => _spObjectType = value; }
        public string OriginalLocation { get => _originalLocation; set => _originalLocation = value; }
        public string SourceFileHash { get => _sourceFileHash; set => _sourceFileHash = value; }
        public List<DeploymentAssignmentExtended> DeploymentAssignments { get => _deploymentAssignments; set => _deploymentAssignments = value; }
        public List<DeploymentAssignmentExtended> ParentDeploymentAssignments { get => _parentDeploymentAssignments; set => _parentDeploymentAssignments = value; }
        public DeploymentRoles DeploymentRoles { get => _deploymentRoles; set => _deploymentRoles = value; }
        public Dictionary<string, object> Metadata { get => _metadata; set => _metadata = value; }
        public bool IsFolder { get => _isFolder; set => _isFolder = value; }
        public List<ManifestArgumentsVersion> Versions { get => _versions; set => _versions = value; }

        public string Description { get => _description; set => _description = value; }
        public string Title { get => _title; set => _title = value; }

        /// <summary>
        /// The JSON includes nested versions, assignments and metadata, so its length grows with
        /// the item's history.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
