using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Models
{
    /// <summary>
    /// Permission data for a migrateded SharePoint item/folder, used to decide whether unique permissions need to be applied to the target folder
    /// and to store a summary of the permissions that were applied for reporting purposes.
    /// </summary>
    public class SharePointFolderPermissionSummary
    {
        /// <summary>
        /// Every field starts as an empty string, an empty list or an empty dictionary so that a
        /// summary newly built or read back is never null. Setters still accept null.
        /// </summary>
        private string uniqeIdValue = string.Empty;
        private bool hasUniqueRoleAssignmentsValue = false;
        private bool exportedWithInheritedPermissionsDisabledValue = false;
        private List<string> directMemberEmailsValue = new List<string>();
        /// <summary>
        /// Both dictionaries compare keys without regard to case, to match the keys produced by the
        /// cache. A dictionary assigned through a setter keeps whatever comparer it was built with.
        /// </summary>
        private Dictionary<string, int> memberRolesValue = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, int> memberPrincipalTypesValue = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        private string serverRelativeUrlValue = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointFolderPermissionSummary"/> class.
        /// </summary>
        public SharePointFolderPermissionSummary()
        {
        }

        /// <summary>
        /// Gets or sets the unique identifier of the folder.
        /// </summary>
        public string UniqueId
        {
            get
            {
                return this.uniqeIdValue;
            }

            set
            {
                this.uniqeIdValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the direct member email addresses on the folder, that should get permissions partner unique permission import
        /// and that need to have permission migrated in first place.
        /// </summary>
        public List<string> DirectMemberEmails
        {
            get
            {
                return this.directMemberEmailsValue;
            }

            set
            {
                this.directMemberEmailsValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the access rank of the strongest SharePoint role for each direct member.
        /// Keyed by email → access rank.
        /// </summary>
        public Dictionary<string, int> MemberRoles
        {
            get
            {
                return this.memberRolesValue;
            }

            set
            {
                this.memberRolesValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the SharePoint principal type for each direct member email (e.g. User, SecurityGroup, SharePointGroup).
        /// Keyed by email → numeric principal type.
        /// </summary>
        public Dictionary<string, int> MemberPrincipalTypes
        {
            get
            {
                return this.memberPrincipalTypesValue;
            }

            set
            {
                this.memberPrincipalTypesValue = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the folder has unique or inherit permission.
        /// </summary>
        public bool HasUniqueRoleAssignments
        {
            get
            {
                return this.hasUniqueRoleAssignmentsValue;
            }

            set
            {
                this.hasUniqueRoleAssignmentsValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the server relative URL of the folder, used for logging and reporting purposes.
        /// </summary>
        public string ServerRelativeUrl
        {
            get
            {
                return this.serverRelativeUrlValue;
            }

            set
            {
                this.serverRelativeUrlValue = value;
            }
        }

        /// <summary>
        /// Gets or sets whether inherited permissions were already disabled for this folder during export.
        /// </summary>
        public bool ExportedWithInheritedPermissionsDisabled
        {
            get
            {
                return this.exportedWithInheritedPermissionsDisabledValue;
            }

            set
            {
                this.exportedWithInheritedPermissionsDisabledValue = value;
            }
        }

        /// <summary>
        /// Used for report logging.
        /// </summary>
        public override string ToString()
        {
            // The whole object, including every member list, is serialised to JSON, so the output
            // grows with the number of members.
            return JsonConvert.SerializeObject(this);
        }
    }
}
