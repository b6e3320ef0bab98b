/*
 * Describes one access-control entry: who it applies to, its role, its scope, and details such as
 * expiry, link-based sharing and inheritance flags. Static helpers merge two entries by raising or
 * lowering the existing entry's role, and CompareTo sorts entries by a scope rank. Equality
 * compares user, role and scope exactly through IEquatable, or ignoring case through
 * AclItemComparer. In both cases, two sharing-link entries also need the same set of link users.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    public class AclItem : IComparable<AclItem>, IEquatable<AclItem>
    {
        public AclItem()
        {

        }
        
        /// <summary>
        /// The higher the number, the higher the role priority. A role missing from this map makes
        /// the priority helpers throw KeyNotFoundException.
        /// </summary>
        /// <summary>
        /// The scopes of a person, a group and a directory security group.
        /// </summary>
        public const string TypeUser = "user", TypeGroup = "group", TypeSecurityGroup = "securityGroup";

        public static readonly Dictionary<string, int> RolePriorityMap = new Dictionary<string, int>
        {
            {el.azs(266285606),0 },
            {el.azs(266285598),1  },
            {el.azs(266285579),2 }
        };
        
        // The roles of RolePriorityMap by rising priority: reading, writing, owning.
        public static readonly string ACE_ROLE_READ = el.azs(266285606);
        public static readonly string ACE_ROLE_CAN_WRITE = el.azs(266285598);
        public static readonly string ACE_ROLE_OWNER = el.azs(266285579);

        /// <summary>
        /// The default role is built from the same argument as the priority-0 map entry and
        /// ACE_ROLE_READ.
        /// </summary>
        private string _role = el.azs(266285606).ToString();
        
        private string _scope = el.azs(266285587).ToString();
        
        /// <summary>
        /// Starts empty, but the setter accepts null; Equals and AclItemComparer treat null as an
        /// empty list.
        /// </summary>
        private List<string> _sharingLinkUsers = new List<string>();

        public string User
        {
            get { return this._user; }
            set { this._user = value; }
        }

        public string UserDisplayName { get { return this._userDisplayName; } set { this._userDisplayName = value; } }

        public DateTime? ExpiryDate { get { return this._expiryDate; } set { this._expiryDate = value; } }

        public string Role { get { return this._role; } set { this._role = value; } }

        public string Scope { get { return this._scope; } set { this._scope = value; } }

        public string PermissionId { get { return this._permissionId; } set { this._permissionId = value; } }

        public bool? WithLink { get; set; }

        /// <summary>
        /// Formats User, Scope and Role, in that order.
        /// </summary>
        public override string ToString()
        {
            return string.Format(el.azs(266285559), this.User, this.Scope, this.Role);
        }

        /// <summary>
        /// Only the two scopes ranked 1 and 2 by GetScopePriority count as global. For those,
        /// WithLink true selects their link variant, while false or null keeps the plain name.
        /// Every other scope returns null.
        /// </summary>
        public string GetGlobalScopeString()
        {
            if (this.Scope == el.azs(266285541))
            {
                if (this.WithLink != null && (bool)this.WithLink)
                {
                    return el.azs(266285507);
                }
                return el.azs(266285541);
            }
            if (this.Scope == el.azs(266285526))
            {
                if (this.WithLink != null && (bool)this.WithLink)
                {
                    return el.azs(266285492);
                }
                return el.azs(266285526);
            }
            return null;
        }

        /// <summary>
        /// Mutates and returns existingItem, raising its role only when newItem's priority is
        /// strictly higher. An existing priority of 0 and a new one of 1 takes the new role, while
        /// a tie keeps the existing role.
        /// </summary>
        public static AclItem GetAclRolePriority(AclItem existingItem, AclItem newItem)
        {
            if (RolePriorityMap[newItem.Role] > RolePriorityMap[existingItem.Role])
            {
                existingItem.Role = newItem.Role;
            }
            return existingItem;
        }

        /// <summary>
        /// Mirror image: lowers existingItem's role when newItem's priority is strictly lower. For
        /// example, existing 2 and new 0 leaves the existing item with the new role.
        /// </summary>
        public static AclItem GetAclRoleLowPriority(AclItem existingItem, AclItem newItem)
        {
            if (RolePriorityMap[existingItem.Role] > RolePriorityMap[newItem.Role])
            {
                existingItem.Role = newItem.Role;
            }
            return existingItem;
        }

        /// <summary>
        /// Ranks scopes for sorting. Each global scope shares its rank (1 or 2) with its link
        /// variant, one further scope gets 3, and anything else, null included, gets 4.
        /// </summary>
        private int GetScopePriority()
        {
            string scope = this.Scope;
            if (scope == el.azs(266285526) || scope == el.azs(266285492))
            {
                return 1;
            }
            if (scope == el.azs(266285541) || scope == el.azs(266285507))
            {
                return 2;
            }
            if (scope == el.azs(266285481))
            {
                return 3;
            }
            return 4;
        }

        /// <summary>
        /// Sorts by scope rank alone, so entries with different users or roles but the same rank
        /// compare as 0.
        /// </summary>
        public int CompareTo(AclItem other)
        {
            return this.GetScopePriority().CompareTo(other.GetScopePriority());
        }

        public bool IsSharingLinkPermission { get { return this._isSharingLinkPermission; } set { this._isSharingLinkPermission = value; } }

        public List<string> SharingLinkUsers { get { return this._sharingLinkUsers; } set { this._sharingLinkUsers = value; } }

        public bool? InheritedPermissionsDisabled { get; set; }

        public bool? HasFolderContentAccess { get; set; }

        public bool IsInheritedFromParent { get; set; }

        public bool IsInheritedFromSharedDriveRoot { get; set; }
        
        private bool _isSharingLinkPermission = false;
        private string _user;
        private string _userDisplayName;
        private DateTime? _expiryDate;
        private string _permissionId;

        /// <summary>
        /// Compares User, Role and Scope with ordinal ==, and a null User, Role or Scope on the
        /// other side never matches. When both are sharing-link entries, the link users must form
        /// the same set: {a, b} and {b, a} match, but {a} and {a, b} do not, since b is left in the
        /// union minus the intersection. If only one side is a sharing-link entry, the lists are
        /// ignored.
        /// </summary>
        public bool Equals(AclItem other)
        {
            bool basic = other.User != null && other.User == this.User &&
                          other.Role != null && other.Role == this.Role &&
                          other.Scope != null && other.Scope == this.Scope;

            if (this.IsSharingLinkPermission && other.IsSharingLinkPermission)
            {
                List<string> thisUsers = this.SharingLinkUsers ?? new List<string>();
                List<string> otherUsers = other.SharingLinkUsers ?? new List<string>();

                basic &= !thisUsers.Union(otherUsers).Except(thisUsers.Intersect(otherUsers)).Any();
            }

            return basic;
        }
    }

    /// <summary>
    /// Case-insensitive equality for AclItem collections, with the same link-user set rule as
    /// AclItem.Equals.
    /// </summary>
    public class AclItemComparer : IEqualityComparer<AclItem>
    {
        public bool Equals(AclItem x, AclItem y)
        {
            // Two nulls are equal; one null against an item is not.
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            // User, Role and Scope must be non-null on both sides and match ignoring case. The
            // link-user set check below still compares names with default, case-sensitive string
            // equality.
            bool basic = x.User != null && y.User != null && x.User.Equals(y.User, StringComparison.OrdinalIgnoreCase) &&
                x.Role != null && y.Role != null && x.Role.Equals(y.Role, StringComparison.OrdinalIgnoreCase) &&
                x.Scope != null && y.Scope != null && x.Scope.Equals(y.Scope, StringComparison.OrdinalIgnoreCase);

            if (y.IsSharingLinkPermission && x.IsSharingLinkPermission)
            {
                List<string> thisUsers = y.SharingLinkUsers ?? new List<string>();
                List<string> otherUsers = x.SharingLinkUsers ?? new List<string>();


                IEnumerable<string> unionUsers = thisUsers.Union(otherUsers);
                IEnumerable<string> intersectedUser = thisUsers.Intersect(otherUsers);
                IEnumerable<string> differenceUsers = unionUsers.Except(intersectedUser);

                basic &= !differenceUsers.Any();
            }
            return basic;
        }

        /// <summary>
        /// Every item hashes to 1, so hash-based collections using this comparer put all items in
        /// one bucket and decide matches through Equals alone.
        /// </summary>
        public int GetHashCode(AclItem obj)
        {
            return 1;
        }
    }
}
