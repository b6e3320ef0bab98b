/*
 * Extends the deployment-manifest assignment with login, unique id, display name, email, scope and
 * a shared-with-me flag for the migration API path. Every added property carries XmlIgnore, so
 * XmlSerializer output for this type matches the base assignment.
 */
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{

    public class DeploymentAssignmentExtended : DeploymentAssignment
    {
        // Extended properties specific to Migration.API
        private string _login = string.Empty;
        /// <summary>
        /// The string fields start empty rather than null, so readers that skip null checks still
        /// get a value.
        /// </summary>
        private string _uniqueId = string.Empty;
        private string _displayName = string.Empty;
        private string _email = string.Empty;
        private string _scope = string.Empty;
        private bool _showInSharedWithMe = false;
        public DeploymentAssignmentExtended() : base()
        {
        }

        [XmlIgnore]
        public string Login { get => _login; set => _login = value; }

        [XmlIgnore]
        public string UniqueId { get => _uniqueId; set => _uniqueId = value; }

        [XmlIgnore]
        public string DisplayName { get => _displayName; set => _displayName = value; }

        [XmlIgnore]
        public string Email { get => _email; set => _email = value; 
        }
        [XmlIgnore]
        public string Scope { get => _scope; set => _scope = value; }

        [XmlIgnore]
        public bool ShowInSharedWithMe { get => _showInSharedWithMe; set => _showInSharedWithMe = value; }
    }
}
