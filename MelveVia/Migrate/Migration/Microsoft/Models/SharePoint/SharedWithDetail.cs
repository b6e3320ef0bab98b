using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    /// <summary>
    /// Represents details of shared access permissions in SharePoint, including ACL inheritance, user/group permissions, and exclusively shared principals.
    /// </summary>
    /// <remarks>The SharedWithDetail class encapsulates information about how access is shared for a
    /// SharePoint resource, such as whether its permissions are unique or inherited, which users or groups have direct
    /// access, and which principals have exclusive access. It is typically used to analyze or manage sharing
    /// configurations within migration or auditing scenarios.</remarks>
    public class SharedWithDetail
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the destination has unique permissions.
        /// </summary>
        /// <remarks>Use this property to determine if the destination does not inherit permissions from
        /// its parent and has been assigned unique access control. This can be useful for auditing or managing
        /// permission inheritance in hierarchical systems.</remarks>
        public bool DestinationHasUniquePermissions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the document library contains the parent document.
        /// </summary>
        public bool IsParentDocumentLibrrary { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sharing relationship is inherited from a parent item.
        /// </summary>
        public bool IsInherited { get; set; }

        /// <summary>
        /// Gets or sets the list of SharePoint ACL items associated with this shared detail.
        /// </summary>
        /// <remarks>Use this property to access or modify the collection of ACL (Access Control List)
        /// entries for the current shared item. This can be useful for managing permissions or auditing sharing
        /// settings in SharePoint.</remarks>
        public List<SharePointAclItem> AclItems { get; set; } = new List<SharePointAclItem>();

        /// <summary>
        /// Gets or sets ACL items from the parent object.
        /// </summary>
        public List<SharePointAclItem> AclItemsParent { get; set; } = new List<SharePointAclItem>();

        /// <summary>
        /// Gets or sets the list of SharePoint access control list (ACL) items associated with this instance.
        /// </summary>
        /// <remarks>Use this property to retrieve or update the ACL items that define the permissions for
        /// this object. Modifying the list will reflect the changes in the object's access control settings.</remarks>
        public List<SharePointAclItem> AclItemsRemove { get; set; } = new List<SharePointAclItem>();

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Serializes every public property with Newtonsoft defaults, including all three ACL
            // lists, so the string grows with the number of entries. The three lists start empty
            // rather than null, so they serialize as empty arrays.
            return JsonConvert.SerializeObject(this);
        }

        #endregion Public Methods
    }
}
