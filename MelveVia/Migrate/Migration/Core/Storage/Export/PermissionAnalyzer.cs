using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Models;

namespace MelveVia.Migrate.Migration.Core.Storage.Export
{
    /// <summary>
    /// Maintains a cache of folder permissions
    /// </summary>
    public partial class PermissionAnalyzer : IDisposable
    {
        private readonly SqliteBackedDictionary<ExportFolderPermissionSummary> _folderCache;
        private readonly object _cacheLock = new object();
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(StringCipher.Decipher("HvZRa2yHoLhqsZQRgg+64g=="));
        
        public PermissionAnalyzer(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, StringCipher.Decipher("PM1Eva96aNoylNanH64jr5l0veJvg5DpGrnIc3b0d9E="));
            ThrowIf.Argument.IsEmpty(userId, StringCipher.Decipher("GURz2HKbqzF5bi5m0IIZ77N0+Dzb+e+PUNHsN2wirjA="));
            
            // Create a unique cache instance for this user's permission analysis
            string cacheInstanceName = StringCipher.Decipher("3YYoukHqMSpFd4gZfvPHtdb2OvG2kwdgDjUD7L8gJyw=") + userId;
            _folderCache = new SqliteBackedDictionary<ExportFolderPermissionSummary>(configuration, userId, cacheInstanceName, true) { CacheSize = 0 };
            
            Logger.Debug( StringCipher.Decipher("q+n0yA1m/tOcoEK3g0KPkuqa+SS4Nd1W1ZuxnoDLqW3u24qemHgMIvExBeoHbTAU"), userId);
        }
        
        /// <summary>
        /// Caches the initial permissions of a folder
        /// </summary>
        /// <param name="item">Folder being processed</param>
        private void CachePermissions(InternalDocument item)
        {
            // Create permission summary
            var currentPermissions = new ExportFolderPermissionSummary
            {
                Id = item.Id,
                MemberEmails = BuildEmailList(item.AclList),
                MemberRoles = BuildRoleMapping(item.AclList)
            };

            // Cache initial folder permissions
            string cacheId = item.OriginalLocation ?? item.Id;
            if (!_folderCache.ContainsKey(cacheId))
            {
                _folderCache.Add(cacheId, currentPermissions);
                Logger.Trace( StringCipher.Decipher("aoMTtXqQh70m9wDpxGIKMZuhqy5v7rP8aXQKjjKSiu6Ve7qSmdqqtGqyNI3t2CDN"), cacheId, currentPermissions.MemberEmails.Count);
            }
        }

        /// <summary>
        /// Builds a distinct list of email addresses from ACL items
        /// </summary>
        /// <param name="aclList">ACL items to process</param>
        /// <returns>A list of unique email addresses</returns>
        private List<string> BuildEmailList(List<AclItem> aclList)
        {
            if (aclList == null || !aclList.Any())
            {
                return new List<string>();
            }
                
            return aclList
                .Where(o => !string.IsNullOrEmpty(o.User) && !IsOwnerRole(o.Role))
                .Select(o => o.User)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Builds a mapping of email addresses to their permission roles,
        /// ensuring that email addresses appear only once with their highest privileged role
        /// </summary>
        /// <param name="aclList">ACL items containing user permissions</param>
        /// <returns>Dictionary mapping email addresses to roles with highest privilege</returns>
        private Dictionary<string, string> BuildRoleMapping(List<AclItem> aclList)
        {
            var roleMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            if (aclList == null || !aclList.Any())
            {
                return roleMapping;
            }
            
            foreach (var acl in aclList)
            {
                // Entries with an empty user or role, or an owner-type role, are skipped. Users
                // are compared case-insensitively.
                if (!string.IsNullOrEmpty(acl.User) && !string.IsNullOrEmpty(acl.Role) && !IsOwnerRole(acl.Role))
                {
                    // Check if this user already exists in the mapping
                    if (roleMapping.TryGetValue(acl.User, out string existingRole))
                    {
                        // Only update if this role has higher privilege
                        int existingPrivilege = GetRolePrivilegeLevel(existingRole);
                        int newPrivilege = GetRolePrivilegeLevel(acl.Role);
                        
                        // On a tie or an unknown role (-1), the role already stored is kept. For
                        // example, levels 1 then 0 keep 1, and 0 then 2 give 2.
                        if (newPrivilege > existingPrivilege)
                        {
                            roleMapping[acl.User] = acl.Role;
                        }
                    }
                    else
                    {
                        // Add new user with their role
                        roleMapping[acl.User] = acl.Role;
                    }
                }
            }
            
            return roleMapping;
        }
        
        /// <summary>
        /// Determines if role1 has higher privileges than role2
        /// </summary>
        private bool IsRoleMoreRestrictive(string role1, string role2)
        {
            int privilege1 = GetRolePrivilegeLevel(role1);
            int privilege2 = GetRolePrivilegeLevel(role2);
            
            // Handle invalid roles
            if (privilege1 < 0 || privilege2 < 0)
            {
                return false;
            }
            
            // Lower privilege value = more restrictive role
            return privilege2 < privilege1;
        }
        
        /// <summary>
        /// Determines if a role should be excluded from analysis and mapping
        /// </summary>
        /// <param name="role">The role to check</param>
        /// <returns>True if the role should be excluded (owner or organizer)</returns>
        private static bool IsOwnerRole(string role)
        {
            return string.Equals(role, StringCipher.Decipher("1/tSQ2AqQlukIA10QqHuDW0iHGIegUm5+k+0JkgLn3A="), StringComparison.OrdinalIgnoreCase) || 
                   string.Equals(role, StringCipher.Decipher("E2D5nqjEzNs5HBEJW/emKw=="), StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Gets numeric privilege level for a role (for comparison purposes)
        /// </summary>
        private int GetRolePrivilegeLevel(string role)
        {
            if (string.IsNullOrEmpty(role))
                return -1;
                
            string lowerRole = role.ToLowerInvariant();
            if (lowerRole == StringCipher.Decipher("8GDX9s/Ev4NE15RQ6xQU8Q=="))
                return 0;
            if (lowerRole == StringCipher.Decipher("RtzGHIU0cHn8kfjIBnE/8Q=="))
                return 1;
            if (lowerRole == StringCipher.Decipher("NuuaQfFdVue8pP5UfM+cGg==") ||
                lowerRole == StringCipher.Decipher("XoLKolOlk4LuKW0SZttUgQ=="))
                return 2;
            return -1; // Unknown role
        }

        public void CacheFolder(InternalDocument item)
        {
            // Only folders with at least one ACL entry are cached. The lock serializes the
            // check-then-add against the shared cache.
            if (item?.IsFolder == true && item?.AclList?.Any() == true)
            {
                lock (_cacheLock)
                {
                    CachePermissions(item);
                }
            }
        }
        
        public void Dispose()
        {
            _folderCache?.Dispose();
        }
    }
}
