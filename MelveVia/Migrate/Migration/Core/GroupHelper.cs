namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The addresses and result item ids of groups, their aliases and members, built the same way by
    /// the exporters and importers so that migration history matches across runs.
    /// </summary>
    public static class GroupHelper
    {
        /// <summary>A group name completed with the domain, unless it is already an address.</summary>
        public static string GetGroupId(this string groupName, string domain)
        {
            if (string.IsNullOrEmpty(groupName) || groupName.Contains('@') || string.IsNullOrEmpty(domain))
            {
                return groupName;
            }

            return groupName + "@" + domain;
        }

        public static string GetGroupItemId(string groupId, string objectType = "Group")
        {
            return $"{objectType}_{groupId}";
        }

        public static string GetGroupAliasId(string groupId, string alias)
        {
            return $"GroupAlias_{groupId}_{alias}";
        }

        public static string GetGroupMemberItemId(string groupId, string memberId, string memberType, string memberStatus, bool lowerCase = false)
        {
            var id = $"GroupMember_{groupId}_{memberId}_{memberType}_{memberStatus}";
            return lowerCase ? id.ToLowerInvariant() : id;
        }
    }
}
