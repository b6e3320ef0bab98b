using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// Reads the domain's accounts once per export, so that the identities in file ACLs can be
    /// turned into email addresses.
    /// </summary>
    public static class ADHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(ADHelper));

        /// <summary>
        /// The domain's users, and the groups named in groupsToLookup, keyed by their lower-cased
        /// "DOMAIN\name" and by their lower-cased name alone. A user's address is its mail
        /// attribute, or its user principal name when upnDiscovery is set and it has no mail. Empty
        /// when no domain can be reached (a machine outside a domain, or not Windows).
        /// </summary>
        public static Dictionary<string, ActiveDirectoryPrincipal> InitCache(List<string> groupsToLookup, bool upnDiscovery)
        {
            var cache = new Dictionary<string, ActiveDirectoryPrincipal>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using var context = new PrincipalContext(ContextType.Domain);
                var domain = context.Name?.Split('.')[0] ?? string.Empty;

                using (var searcher = new PrincipalSearcher(new UserPrincipal(context)))
                {
                    foreach (var found in searcher.FindAll())
                    {
                        using (found)
                        {
                            if (found is not UserPrincipal user || string.IsNullOrEmpty(user.SamAccountName))
                            {
                                continue;
                            }
                            var address = !string.IsNullOrEmpty(user.EmailAddress) ? user.EmailAddress
                                : upnDiscovery ? user.UserPrincipalName : null;
                            Add(cache, domain, user.SamAccountName, address, PrincipalType.User);
                        }
                    }
                }

                foreach (var groupName in groupsToLookup ?? new List<string>())
                {
                    using var group = GroupPrincipal.FindByIdentity(context, groupName);
                    if (group == null || string.IsNullOrEmpty(group.SamAccountName))
                    {
                        _logger.Warn("Group {0} not found in the domain", groupName);
                        continue;
                    }
                    Add(cache, domain, group.SamAccountName, group.SamAccountName, PrincipalType.Group);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "The domain could not be read; ACL identities are not resolved to addresses");
            }
            return cache;
        }

        private static void Add(Dictionary<string, ActiveDirectoryPrincipal> cache, string domain, string name, string address, PrincipalType type)
        {
            var principal = new ActiveDirectoryPrincipal { Id = name, Address = address?.ToLowerInvariant(), PrincipalType = type };
            cache[(domain + "\\" + name).ToLowerInvariant()] = principal;
            cache.TryAdd(name.ToLowerInvariant(), principal);
        }
    }
}
