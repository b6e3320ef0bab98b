/*
 * Describes a user or group with identifiers, names, email and proxy addresses, writes itself as
 * JSON in ToString, and compares by value. Equals matches two instances when Login, UniqueId,
 * DisplayName, Email, Scope, PrincipalId and InternalId all agree ignoring case;
 * UserPrincipalName, Description and ProxyAddresses take no part. GetHashCode returns a constant,
 * so hashed collections put every instance in one bucket and fall back on Equals for each lookup.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    [Serializable]
    public class UserGroupDetailed
    {
        public string Login { get; set; } = string.Empty;
        public string UniqueId { get; set; } = string.Empty;
        /// <summary>
        /// The only string that starts null; string.Equals treats two nulls as equal, so two unset
        /// values still match.
        /// </summary>
        public string PrincipalId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string UserPrincipalName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        /// <summary>
        /// Case-insensitive set, so addresses differing only in letter case count once.
        /// </summary>
        public HashSet<string> ProxyAddresses { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string Scope { get; set; } = string.Empty;
        public string InternalId { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is UserGroupDetailed c)) return false;

            return AreEqual(this, c);
        }

        private bool AreEqual(UserGroupDetailed c, UserGroupDetailed o)
        {
            return o is not null && c is not null &&
                   string.Equals(c.Login, o.Login, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(c.UniqueId, o.UniqueId, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(c.DisplayName, o.DisplayName, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(c.Email, o.Email, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(c.Scope, o.Scope, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(c.PrincipalId, o.PrincipalId, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(c.InternalId, o.InternalId, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return 1;
        }
    }
}
