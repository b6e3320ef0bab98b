/*
 * Holds one permission entry with a principal login, scope, role definitions and group details,
 * and defines when two entries match. Equals and the nested Comparer both call Objcompare, and
 * ToString serializes the entry to JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class SharePointAclItem
    {
        /// <summary>
        /// Gets or sets the RoleDef value.
        /// </summary>
        public List<RoleDefId> RoleDef { get; set; } = new List<RoleDefId>();

        /// <summary>
        /// Gets or sets the PrincipalLogin value.
        /// </summary>
        public string PrincipalLogin { get; set; }

        /// <summary>
        /// Gets or sets the Scope value.
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Gets or sets the UserGroupDetailed value.
        /// </summary>
        public UserGroupDetailed UserGroupDetailed { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override bool Equals(object obj)
        {
            // Null or any other type is unequal.
            if (!(obj is SharePointAclItem o))
            {
                return false;
            }

            return Objcompare(this, o);

        }

        private static bool Objcompare(SharePointAclItem o, SharePointAclItem t)
        {
            // Null on either side fails both tests, so comparing null with null yields false.
            var match = (t != null && o != null)
              && string.Equals(o.PrincipalLogin, t.PrincipalLogin, StringComparison.OrdinalIgnoreCase)
              && string.Equals(o.Scope, t.Scope, StringComparison.OrdinalIgnoreCase);

            // Role definition comparison
            var roleMach = o != null && t != null
              && !o.RoleDef.Union(t.RoleDef).Except(o.RoleDef.Intersect(t.RoleDef)).Any();

            // Login and scope must match ignoring case, and the role sets match when nothing lies
            // outside their intersection. For example, {A,B} against {B,A,A} matches, but {A}
            // against {A,B} does not.
            return match & roleMach;
        }

        /// <summary>
        /// Every entry gets the same hash, so hashed lookups always fall through to Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 1;
        }

        public class Comparer : IEqualityComparer<SharePointAclItem>
        {
            public bool Equals(SharePointAclItem x, SharePointAclItem y)
            {
                return Objcompare(x, y);
            }

            public int GetHashCode(SharePointAclItem sharePointAclItem)
            {
                return 1;
            }
        }
    }
}
