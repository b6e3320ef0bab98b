/*
 * Collects user and group principals, each with an Id, Address and PrincipalType, from the current
 * domain or from the local machine. The domain path searches users and then groups with the
 * account management API, logging and skipping any principal that fails, then removes duplicate
 * Ids with PrincipalIdComparer. The local paths run WMI queries through GetPrincipals, which
 * builds each Id from two properties and a separator. Each public method returns a new list sorted
 * by Id.
 */
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Security.Principal;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Windows;

public class ActiveDirectoryUtils
{
    private static readonly NLog.Logger Logger = LogManager.GetLogger(ResourceStrings.GetString(191439670));

    public static List<ActiveDirectoryPrincipal> GetActiveDirectoryUsers()
    {
        UserPrincipal? principal;
        GroupPrincipal? groupPrincipal;

        var adPrincipals = new List<ActiveDirectoryPrincipal>();

        Logger.Debug(ResourceStrings.GetString(191439661));

        // One context serves both searches and is disposed when the method returns.
        using var ctx = new PrincipalContext(ContextType.Domain);

        // A nonzero page size on the underlying searcher makes results come back in pages, so a
        // large directory is not cut off at the server's size limit.
        using (var insUser = new UserPrincipal(ctx))
        using (var ins = new PrincipalSearcher(insUser))
        {
            ((DirectorySearcher)ins.GetUnderlyingSearcher()).PageSize = 500;
            Logger.Debug(ResourceStrings.GetString(191439734));

            foreach (var user in ins.FindAll())
            {
                principal = user as UserPrincipal;

                if (principal == null) continue;

                // Translating the SID gives the account as DOMAIN\name and can throw for a SID
                // that does not map; such a user is logged and skipped instead of failing the
                // whole list.
                try
                {
                    adPrincipals.Add(new ActiveDirectoryPrincipal()
                    {
                        Id = principal.Sid.Translate(typeof(NTAccount)).ToString(),
                        Address = principal.EmailAddress,
                        PrincipalType = PrincipalType.User
                    });
                }
                catch (Exception ex)
                {
                    Logger.Warn(ResourceStrings.GetString(191439686), principal.SamAccountName, ex.Message);
                }
            }
        }

        using var groupQuery = new GroupPrincipal(ctx);

        using (var ins = new PrincipalSearcher(groupQuery))
        {
            ((DirectorySearcher)ins.GetUnderlyingSearcher()).PageSize = 500;
            Logger.Debug(ResourceStrings.GetString(191439856));

            foreach (var groupResult in ins.FindAll())
            {
                groupPrincipal = groupResult as GroupPrincipal;

                if (groupPrincipal == null) continue;

                try
                {
                    // The address comes from a directory property; when it is missing or empty,
                    // the Id is used instead, so every group has an Address.
                    var address = ((DirectoryEntry)groupPrincipal.GetUnderlyingObject())?.Properties[ResourceStrings.GetString(191439814)]?.Value?.ToString();
                    var id = groupPrincipal.Sid.Translate(typeof(NTAccount)).ToString();

                    adPrincipals.Add(new ActiveDirectoryPrincipal()
                    {
                        Id = id,
                        Address = string.IsNullOrEmpty(address) ? id : address,
                        PrincipalType = PrincipalType.Group
                    });
                }
                catch (Exception ex)
                {
                    Logger.Warn(ResourceStrings.GetString(191439821), groupPrincipal.SamAccountName, ex.Message);
                }
            }
        }

        // Distinct keeps the first principal for each Id, and users are added before groups, so a
        // user wins over a group with the same Id; OrderBy uses the default string comparison.
        return adPrincipals.Distinct(new PrincipalIdComparer())
            .OrderBy(x => x.Id)
            .ToList();
    }

    /// <summary>
    /// Combines three WMI queries, two tagged as users and one as groups, plus one fixed user
    /// entry; duplicates are not removed here.
    /// </summary>
    public static List<ActiveDirectoryPrincipal> GetLocalUsers()
    {
        List<ActiveDirectoryPrincipal> principals = new List<ActiveDirectoryPrincipal>();

        GetPrincipals(new SelectQuery(ResourceStrings.GetString(191439484)),
            principals,
            PrincipalType.User);

        GetPrincipals(new SelectQuery(ResourceStrings.GetString(191439444)),
            principals,
            PrincipalType.Group);

        GetPrincipals(new SelectQuery(ResourceStrings.GetString(191439434)),
            principals,
            PrincipalType.User);

        // This fixed entry uses the same text for Id and Address.
        principals.Add(new ActiveDirectoryPrincipal()
        {
            Id = ResourceStrings.GetString(191439520),
            Address = ResourceStrings.GetString(191439520),
            PrincipalType = PrincipalType.User
        });

        return principals
            .OrderBy(x => x.Id)
            .ToList();
    }

    public static List<ActiveDirectoryPrincipal> GetLocalGroups()
    {
        List<ActiveDirectoryPrincipal> principals = new List<ActiveDirectoryPrincipal>();

        GetPrincipals(new SelectQuery(ResourceStrings.GetString(191439444)),
            principals,
            PrincipalType.Group);
        
        return principals
            .OrderBy(x => x.Id)
            .ToList();
    }

    /// <summary>
    /// Appends one principal per WMI result, tagged with principalType; Id and Address are
    /// identical, formed as first property, separator, second property, with a missing property
    /// giving empty text.
    /// </summary>
    private static void GetPrincipals(ObjectQuery query, ICollection<ActiveDirectoryPrincipal> users, PrincipalType principalType)
    {
        var searcher = new ManagementObjectSearcher(query);
            
        using (searcher)
        {
            foreach (var record in searcher.Get().Cast<ManagementObject>())
            {
                users.Add(new ActiveDirectoryPrincipal()
                {
                    Id = $"{record[ResourceStrings.GetString(191439518)]}{ResourceStrings.GetString(191439499)}{record[ResourceStrings.GetString(191439603)]}",
                    Address = $"{record[ResourceStrings.GetString(191439518)]}{ResourceStrings.GetString(191439499)}{record[ResourceStrings.GetString(191439603)]}",
                    PrincipalType = principalType
                });
            }
        }
    }
}
