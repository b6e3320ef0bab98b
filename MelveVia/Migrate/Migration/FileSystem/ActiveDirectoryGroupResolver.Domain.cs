using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace MelveVia.Migrate.Migration.FileSystem;

public partial class ActiveDirectoryGroupResolver
{
    /// <summary>
    /// The email addresses of the members (nested ones included) of the domain group of that name;
    /// a member with no mail attribute is looked up in the AD users snapshot. Empty when the domain
    /// can't be reached or has no such group.
    /// </summary>
    private List<string> GetReadyAdGroupMembers(string adGroupIdentity)
    {
        var result = new List<string>();
        try
        {
            using var context = new PrincipalContext(ContextType.Domain);
            using var group = GroupPrincipal.FindByIdentity(context, IdentityType.SamAccountName, adGroupIdentity);
            if (group == null)
            {
                _logger.Debug($"Group '{adGroupIdentity}' not found in the domain");
                return result;
            }

            foreach (var member in group.GetMembers(recursive: true))
            {
                using (member)
                {
                    if (member is UserPrincipal user)
                    {
                        var email = GetUserEmailAddress(user) ?? LookupAdUserAddress(user.SamAccountName);
                        if (!string.IsNullOrEmpty(email) && !result.Any(e => string.Equals(e, email, StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(email);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, $"Error reading members of domain group '{adGroupIdentity}'");
        }
        return result;
    }

    /// <summary>
    /// The SAM account names of the domain groups (nested ones included) of the domain user of that
    /// name. Empty when the domain can't be reached or has no such user.
    /// </summary>
    private List<string> GetReadyAdUserGroups(string adIdentity)
    {
        var result = new List<string>();
        try
        {
            using var context = new PrincipalContext(ContextType.Domain);
            using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, adIdentity);
            if (user == null)
            {
                _logger.Debug($"User '{adIdentity}' not found in the domain");
                return result;
            }

            foreach (var group in user.GetAuthorizationGroups())
            {
                using (group)
                {
                    if (!string.IsNullOrWhiteSpace(group.SamAccountName) && !result.Contains(group.SamAccountName, StringComparer.OrdinalIgnoreCase))
                    {
                        result.Add(group.SamAccountName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, $"Error reading groups of domain user '{adIdentity}'");
        }
        return result;
    }
}
