/*
 * Carries the inputs that SaveManifest in ManifestReaderExport reads beyond the base manifest
 * options: the scan switch, the report delegate and user context, the deployment roles and
 * assignments, and the user and group map. Every property is a plain get and set over a backing
 * field, with no validation or defaults.
 */
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using static MelveVia.Migrate.Migration.Microsoft.Models.Delegates;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader
{
    public class ManifestReaderExportOptions: ManifestReaderOptions
    {
        private bool _isEnvironmentScan;
        private ProcessReportItemDelegate _processItem;
        private SharePointScanProcessUserContext _sharepointScanProcessUserContext;
        private bool _isGoogleSharedDrive;
        private List<DeploymentRoles> _deploymentRoles;
        private List<DeploymentRoleAssignments> _deploymentRoleAssignments;
        private DeploymentUserGroupMap _usersGroupsMap;

        public ManifestReaderExportOptions()
        {}

        /// <summary>
        /// When true, SaveManifest reports files and folders through ProcessItem instead of caching
        /// them, and stores no list item permissions.
        /// </summary>
        public bool IsEnvironmentScan
        {
            get => _isEnvironmentScan;
            set => _isEnvironmentScan = value;
        }

        /// <summary>
        /// Called once per reported file or folder with the library, the report item and
        /// SharePointUserContext, and invoked only in a scan.
        /// </summary>
        public ProcessReportItemDelegate ProcessItem
        {
            get => _processItem;
            set => _processItem = value;
        }

        public SharePointScanProcessUserContext SharePointUserContext
        {
            get => _sharepointScanProcessUserContext;
            set => _sharepointScanProcessUserContext = value;
        }

        public bool IsGoogleSharedDrive
        {
            get => _isGoogleSharedDrive;
            set => _isGoogleSharedDrive = value;
        }

        /// <summary>
        /// SaveManifest replaces this list, and DeploymentRoleAssignments, with empty lists when
        /// they are null.
        /// </summary>
        public List<DeploymentRoles> DeploymentRoles
        {
            get => _deploymentRoles;
            set => _deploymentRoles = value;
        }

        public List<DeploymentRoleAssignments> DeploymentRoleAssignments
        {
            get => _deploymentRoleAssignments;
            set => _deploymentRoleAssignments = value;
        }

        /// <summary>
        /// Supplies group titles, members and user emails for sharing link ACLs, and the mapping
        /// used when building role assignments.
        /// </summary>
        public DeploymentUserGroupMap UsersGroupsMap
        {
            get => _usersGroupsMap;
            set => _usersGroupsMap = value;
        }
    }
}
