/*
 * Represents one access entry: a principal login, a scope string, a list of role definitions and
 * detailed user or group data. Equality ignores case on login and scope and treats the role
 * definitions as a set, comparing them through RoleDefId's own equality. The Comparer class and
 * the Equals override share one helper. Both hash methods return a constant, so items that compare
 * equal always hash alike, whatever their role order or letter case.
 */
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using Newtonsoft.Json;
using RoleDefId = MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom.RoleDefId;

namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint
{
    public class SharePointAclItem
    {
        public SharePointAclItem()
        {
        }

        #region properties
        /// <summary>
        /// Starts as an empty list, so AreEqual can run Union and Intersect on it; a null here
        /// would make those LINQ calls throw.
        /// </summary>
        public List<RoleDefId> RoleDef { get; set; } = new List<RoleDefId>();

        public string PrincipalLogin { get; set; }
        public string Scope { get; set; }
        public UserGroupDetailed UserGroupDetailed { get; set; }
        #endregion

        public override string ToString()
        {
            // Returns the object's JSON form through Newtonsoft.Json, so printed output shows
            // every public property.
            return JsonConvert.SerializeObject(this);
        }

        #region Comparer
        private static bool AreEqual(SharePointAclItem x, SharePointAclItem y)
        {
            // A null on either side yields false, even when both are null; login and scope must
            // each match, ignoring case.
            bool principalEquals = y != null
                                   && x != null
                                   && string.Equals(x.PrincipalLogin, y.PrincipalLogin,
                                       System.StringComparison.OrdinalIgnoreCase)
                                   && string.Equals(x.Scope, y.Scope, System.StringComparison.OrdinalIgnoreCase);

            // Takes the union minus the intersection, which is the symmetric difference, and an
            // empty result means both lists hold the same distinct roles. For example, [A, B] and
            // [B, A, A] give union {A, B}, intersection {A, B} and an empty difference, so they
            // are equal; [A] and [A, B] leave {B}, so they differ.
            bool roleDefEquals = x != null && y != null &&
                                 !x.RoleDef.Union(y.RoleDef).Except(x.RoleDef.Intersect(y.RoleDef)).Any();

            return principalEquals && roleDefEquals;
        }

        public class Comparer : IEqualityComparer<SharePointAclItem>
        {
            public bool Equals(SharePointAclItem x, SharePointAclItem y)
            {
                return SharePointAclItem.AreEqual(x, y);
            }

            /// <summary>
            /// A constant hash stays consistent with Equals, which ignores role order, duplicates
            /// and letter case.
            /// </summary>
            public int GetHashCode(SharePointAclItem sharePointAclItem)
            {
                return 1;
            }
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a SharePointAclItem, including null, compares as not equal.
            if (!(obj is SharePointAclItem objAsSharePointAclItem)) return false;
            return AreEqual(this, objAsSharePointAclItem);
        }

        public override int GetHashCode()
        {
            return 1;
        }
        #endregion
    }
}
