using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// The resolving and applying half: maps a document's ACL items to destination principals and
/// roles, compares them with its parent's, and applies them (or the parent's) to the uploaded item.
/// </summary>
public partial class SharePointPermissionManager
{
    /// <summary>
    /// Null when sharing is disabled. Otherwise the document's own principals and roles, those of
    /// its parent folder (or, at the library's root, of the library), whether the two are the same
    /// (the document then inherits), and, when asked, what the destination item holds now.
    /// </summary>
    private SharedWithDetail ResolveDocumentPermissions(InternalDocument document, Guid documentListUniqueId, string path,
        bool checkDestinationPermissions, bool isPeoplePickerRequired, List<AclItem> listAclItems)
    {
        if (!_configurationResolver.Configuration.IsSharePointSharingEnabled())
        {
            return null;
        }

        var sharedWithDetail = new SharedWithDetail
        {
            AclItems = ResolveAclItems(document.AclList?.Where(acl => !acl.IsSharingLinkPermission), isPeoplePickerRequired)
        };

        PathHelper.GetParentPathTrimmed(path, out var parentPath);
        if (!string.IsNullOrEmpty(parentPath) && _cache.TryGetValue(CacheKey(documentListUniqueId, parentPath), out var parentAclItems))
        {
            sharedWithDetail.AclItemsParent = parentAclItems;
        }
        else
        {
            sharedWithDetail.IsParentDocumentLibrrary = string.IsNullOrEmpty(parentPath);
            sharedWithDetail.AclItemsParent = ResolveAclItems(listAclItems?.Where(acl => !acl.IsSharingLinkPermission), isPeoplePickerRequired);
        }

        sharedWithDetail.IsInherited = SameAclItems(sharedWithDetail.AclItems, sharedWithDetail.AclItemsParent);
        _aclItemsForMigration = sharedWithDetail.IsInherited ? sharedWithDetail.AclItemsParent : sharedWithDetail.AclItems;

        if (document.IsFolder)
        {
            _cache[CacheKey(documentListUniqueId, path)] = _aclItemsForMigration;
        }

        if (checkDestinationPermissions)
        {
            var existingItem = InternalSharePointItemImportHelper.GetByPath(_configurationResolver.Configuration, _userId, documentListUniqueId, path?.Trim('/'));
            if (existingItem != null)
            {
                var destination = _oneDriveCsom.GetCurrentAcls(_oneDriveConfig.AuthenticateUrl, documentListUniqueId, existingItem.ListItemId, document.IsFolder);
                if (destination != null)
                {
                    sharedWithDetail.DestinationHasUniquePermissions = destination.DestinationHasUniquePermissions;
                    sharedWithDetail.AclItemsRemove = destination.AclItems
                        .Where(dest => !_aclItemsForMigration.Any(acl => string.Equals(acl.PrincipalLogin, dest.PrincipalLogin, StringComparison.OrdinalIgnoreCase)))
                        .ToList();
                    EnsureSharingPermissions(sharedWithDetail, destination.AclItems, sharedWithDetail.AclItems);
                }
            }
        }

        return sharedWithDetail;
    }

    /// <summary>
    /// Writes the resolved permissions onto the item at the path: an inheriting item gets its
    /// inheritance back if it had unique permissions; otherwise the principals that no longer apply
    /// lose their access and each principal is granted its roles.
    /// </summary>
    private void ApplyPatchPermission(SharedWithDetail sharedWithDetail, InternalDocument document, string path)
    {
        if (sharedWithDetail == null)
        {
            return;
        }

        var serverRelativePath = $"{_oneDriveConfig.ServerRelativeUrl?.TrimEnd('/')}/{path?.Trim('/')}";
        if (sharedWithDetail.IsInherited)
        {
            if (sharedWithDetail.DestinationHasUniquePermissions)
            {
                _oneDriveCsom.ResetRoleInheritance(_oneDriveConfig.AuthenticateUrl, serverRelativePath, document.IsFolder);
            }

            return;
        }

        var documentUrl = new Uri(new Uri(_oneDriveConfig.AuthenticateUrl), serverRelativePath).ToString();
        if (sharedWithDetail.AclItemsRemove.Any())
        {
            _oneDriveCsom.UnShareObject(_oneDriveConfig.AuthenticateUrl, documentUrl);
        }

        foreach (var aclItem in sharedWithDetail.AclItems)
        {
            var isSiteGroup = ApiConstant.ScopeSiteCollection.Equals(aclItem.UserGroupDetailed?.Scope);
            int.TryParse(aclItem.UserGroupDetailed?.PrincipalId, out var groupId);
            var peoplePickerInput = !isSiteGroup && _sharePointUserGroupManager.TryGetPeoplePickerByLogin(aclItem.PrincipalLogin, out var peoplePicker)
                ? JsonConvert.SerializeObject(new[] { peoplePicker })
                : null;

            foreach (var role in aclItem.RoleDef)
            {
                _oneDriveCsom.ShareObject(_oneDriveConfig.AuthenticateUrl, $"role:{(int)role}", peoplePickerInput, documentUrl, isSiteGroup ? groupId : 0);
            }
        }
    }

    /// <summary>
    /// Applies the document's sharing links that can be migrated (those of a scope the destination
    /// knows) to the uploaded item.
    /// </summary>
    public void ApplySharingLinkParameters(List<AclItem> aclList, Guid listItemId, Guid documentListUniqueId, string documentId)
    {
        var sharingLinks = aclList?.Where(acl => acl.IsSharingLinkPermission && IsValidSharingLinkPermissionForMigration(acl)).ToList();
        if (sharingLinks == null || !sharingLinks.Any() || !_configurationResolver.Configuration.IsSharePointSharingEnabled())
        {
            return;
        }

        _oneDriveCsom.ApplySharingLinks(new ApplySharingLinkParameters
        {
            SiteUrl = _oneDriveConfig.AuthenticateUrl,
            UserId = _userId,
            Request = _oneDriveRest,
            DocumentId = documentId,
            Acls = sharingLinks,
            ListId = documentListUniqueId,
            ListItemId = listItemId,
            SiteUsersGroups = new Dictionary<string, int>(_sharePointUserGroupManager.UsersGroups, StringComparer.InvariantCultureIgnoreCase)
        });
    }

    /// <summary>
    /// One entry per resolved principal, holding every role its ACL items give it; principals that
    /// cannot be resolved, the migrating account itself, and roles that map to nothing are left out.
    /// </summary>
    private List<SharePointAclItem> ResolveAclItems(IEnumerable<AclItem> aclItems, bool isPeoplePickerRequired)
    {
        var result = new List<SharePointAclItem>();
        foreach (var aclItem in aclItems ?? Enumerable.Empty<AclItem>())
        {
            var role = OneDriveAclHelper.GetRoleDef(aclItem.Role);
            if (role == RoleDefId.None || string.IsNullOrEmpty(aclItem.User) ||
                !_sharePointUserGroupManager.TryGetAddUserGroup(aclItem.User, SharePointConstants.OwnerSuffix, out var userGroupDetailed, isPeoplePickerRequired))
            {
                continue;
            }

            if (_sharePointUserGroupManager.TryGetPeoplePickerByLogin(userGroupDetailed.Login, out var peoplePicker) && ISGroupLogin(peoplePicker))
            {
                continue;
            }

            var existing = result.FirstOrDefault(item => string.Equals(item.PrincipalLogin, userGroupDetailed.Login, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                result.Add(new SharePointAclItem
                {
                    PrincipalLogin = userGroupDetailed.Login,
                    Scope = aclItem.Scope,
                    UserGroupDetailed = userGroupDetailed,
                    RoleDef = new List<RoleDefId> { role }
                });
            }
            else if (!existing.RoleDef.Contains(role))
            {
                existing.RoleDef.Add(role);
            }
        }

        return result;
    }

    /// <summary>
    /// Equal when both hold the same principals with the same roles, in any order.
    /// </summary>
    private static bool SameAclItems(List<SharePointAclItem> aclItems, List<SharePointAclItem> parentAclItems)
    {
        return aclItems.Count == parentAclItems.Count &&
               aclItems.All(item => parentAclItems.Any(parent =>
                   string.Equals(parent.PrincipalLogin, item.PrincipalLogin, StringComparison.OrdinalIgnoreCase) &&
                   parent.RoleDef.Count == item.RoleDef.Count && !parent.RoleDef.Except(item.RoleDef).Any()));
    }

    private static string CacheKey(Guid listUniqueId, string path) => $"{listUniqueId}:{path?.Trim('/')}";
}
