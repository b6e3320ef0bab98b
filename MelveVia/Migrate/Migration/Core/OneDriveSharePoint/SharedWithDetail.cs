/*
 * Holds the permission state of one item: its own ACL entries, its parent's entries, entries to
 * remove, and flags for unique permissions, inheritance and a parent document library. ToString
 * renders the whole object as JSON.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class SharedWithDetail
    {
        /// <summary>
        /// All three lists start empty, so reads see null only if a caller assigns null through a
        /// setter.
        /// </summary>
        private List<SharePointAclItem> _aclItems = new List<SharePointAclItem>();
        private List<SharePointAclItem> _aclItemsParent = new List<SharePointAclItem>();

        private List<SharePointAclItem> _aclItemsRemove = new List<SharePointAclItem>();
        private bool _destinationHasUniquePermissions;

        private bool _isInherited;
        private bool _isParentDocumentLibrrary;
        public List<SharePointAclItem> AclItems { get => _aclItems; set => _aclItems = value; }
        public List<SharePointAclItem> AclItemsParent { get => _aclItemsParent; set => _aclItemsParent = value; }
        public List<SharePointAclItem> AclItemsRemove { get => _aclItemsRemove; set => _aclItemsRemove = value; }

        public bool DestinationHasUniquePermissions
        {
            get => _destinationHasUniquePermissions;
            set => _destinationHasUniquePermissions = value;
        }

        public bool IsParentDocumentLibrrary { get => _isParentDocumentLibrrary; set => _isParentDocumentLibrrary = value; }
        public bool IsInherited { get => _isInherited; set => _isInherited = value; }

        /// <summary>
        /// Newtonsoft writes public properties under their C# names, so renaming one,
        /// IsParentDocumentLibrrary included, changes the JSON text.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
