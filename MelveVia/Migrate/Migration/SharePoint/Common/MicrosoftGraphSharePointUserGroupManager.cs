using System;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Resolves the people and groups of the source into principals of the destination site: a
/// site's own group by its name, a person or a directory group through Microsoft Graph. Each
/// result is kept under its internal id, so an identity is resolved once per user import.
/// </summary>
public class MicrosoftGraphSharePointUserGroupManager : SharePointUserGroupManager, ISharePointUserGroupManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(MicrosoftGraphSharePointUserGroupManager));
    private readonly IGraphService _graphService;
    private readonly IUserStatistics _userStatistics;

    public MicrosoftGraphSharePointUserGroupManager(IGraphService graphService, IConfigurationResolver configurationResolver,
        IOneDriveCsom oneDriveCsom, IUserStatistics userStatistics, string userId)
        : base(configurationResolver, oneDriveCsom, userId)
    {
        MelveVia.Migrate.Common.ThrowIf.Argument.IsNull(graphService, nameof(graphService));
        _graphService = graphService;
        _userStatistics = userStatistics;
    }

    /// <summary>
    /// An address without a domain is taken within the given scope. The site's groups are looked up
    /// by name, anything else in the directory; with isPeoplePickerRequired a person must also be
    /// known to the site's people picker.
    /// </summary>
    public bool TryGetAddUserGroup(string userGroupIdEmail, string scope, out UserGroupDetailed userGroupDetailed,
        bool isPeoplePickerRequired = true)
    {
        userGroupDetailed = null;
        var (internalId, domain, name) = InternalId(userGroupIdEmail, scope);

        lock (UserGroup)
        {
            if (UserGroupDetailed.TryGetValue(internalId, out var known))
            {
                userGroupDetailed = known;
                return true;
            }

            if (FailedResolvedUsers.Contains(internalId))
            {
                return false;
            }

            userGroupDetailed = ResolveSiteGroup(name, internalId) ?? ResolveDirectoryPrincipal(internalId, domain, isPeoplePickerRequired);
            if (userGroupDetailed == null)
            {
                Logger.Debug("Could not resolve {0} to a SharePoint principal", internalId);
                FailedResolvedUsers.Add(internalId);
                return false;
            }

            UserGroupDetailed[internalId] = userGroupDetailed;
            return true;
        }
    }

    private UserGroupDetailed ResolveSiteGroup(string name, string internalId)
    {
        var siteGroup = UsersGroups.FirstOrDefault(pair =>
            pair.Key.LastIndexOf('@') > 0 &&
            pair.Key.Substring(0, pair.Key.LastIndexOf('@')).Equals(name, StringComparison.OrdinalIgnoreCase));

        return siteGroup.Key == null
            ? null
            : ResolveUserGroup(ApiConstant.ScopeSiteCollection, siteGroup.Value.ToString(), null, name, siteGroup.Value, internalId, null);
    }

    private UserGroupDetailed ResolveDirectoryPrincipal(string email, string domain, bool isPeoplePickerRequired)
    {
        var user = _graphService.Users.GetUser(email);
        if (user != null)
        {
            if (isPeoplePickerRequired && !TryResolvePeoplePickerValueForEmail(email))
            {
                return null;
            }

            var login = OneDriveHelper.SharePointOnlineUserId(user.UserPrincipalName);
            var principalId = GetPrincipalId(ConfigurationResolver.IsSharePointMigrationApi, login);
            return ResolveUserGroup(Constant.ScopeAzureAd, user.Id, user.Mail ?? email, user.DisplayName, principalId, email, user.UserPrincipalName);
        }

        var group = _graphService.Groups.GetInternalGroupByEmail(email, domain);
        if (group == null)
        {
            return null;
        }

        var isUnified = !string.IsNullOrEmpty(group.SharePointUrl) || group.ExportUserType == UserType.SharePointUnifiedGroup;
        var groupScope = isUnified ? "o365" : SharePointLoginPrefix.Sp;
        var groupLogin = isUnified
            ? $"c:0o.c|federateddirectoryclaimprovider|{group.GroupId}"
            : $"c:0t.c|tenant|{group.GroupId}";
        var groupPrincipalId = GetPrincipalId(ConfigurationResolver.IsSharePointMigrationApi, groupLogin);
        return ResolveUserGroup(groupScope, group.GroupId.ToString(), group.Email ?? email, group.Name, groupPrincipalId, email, null);
    }
}
