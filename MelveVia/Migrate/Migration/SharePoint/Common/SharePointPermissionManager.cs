/*
 * Passes through a caller's request to resolve or patch SharePoint document permissions, and holds
 * the dependencies those operations use. PatchPermission forwards to ApplyPatchPermission, and
 * ResolvePermissions forwards to ResolveDocumentPermissions. The constructor guards every
 * dependency and opens a SQLite-backed dictionary of ACL item lists scoped by the user id and this
 * class's name. It empties that dictionary at once, and Clear empties it again. Small helpers
 * filter sharing-link ACL items by scope, swap parent permissions for destination items whose
 * roles differ, and compare a people-picker key with the user id.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using NLog;
using static MelveVia.Migrate.Common.ThrowIf.Argument;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public partial class SharePointPermissionManager : ISharePointPermissionManager
{
    private readonly ILogger _logger = LogManager.GetLogger(nameof(SharePointPermissionManager));
    private readonly IConfigurationResolver _configurationResolver;
    private List<SharePointAclItem> _aclItemsForMigration;
    private readonly SqliteBackedDictionary<List<SharePointAclItem>> _cache;
    private readonly IOneDriveConfig _oneDriveConfig;
    private readonly IOneDriveCsom _oneDriveCsom;
    private readonly IOneDriveRest _oneDriveRest;
    private readonly ISharePointUserGroupManager _sharePointUserGroupManager;
    private readonly string _userId;

    public SharePointPermissionManager(
        IConfigurationResolver configurationResolver,
        IOneDriveConfig oneDriveConfig,
        IOneDriveCsom oneDriveCsom,
        ISharePointUserGroupManager sharePointUserGroupManager,
        IOneDriveRest oneDriveRest,
        string userId)
    {
        // All five dependencies and the user id are guarded before any field is assigned; the user
        // id must be non-empty because it scopes the cache and is matched in ISGroupLogin.
        IsNull(configurationResolver);
        IsNull(oneDriveConfig);
        IsNull(oneDriveCsom);
        IsNull(sharePointUserGroupManager);
        IsNull(oneDriveRest);
        IsEmpty(userId);
        
        _oneDriveConfig = oneDriveConfig;
        _configurationResolver = configurationResolver;
        _oneDriveCsom = oneDriveCsom;
        _userId = userId;
        _sharePointUserGroupManager = sharePointUserGroupManager;
        _oneDriveRest = oneDriveRest;

        _cache = new SqliteBackedDictionary<List<SharePointAclItem>>(_configurationResolver.Configuration, _userId,
            nameof(SharePointPermissionManager), true);
        // Setting CacheSize to zero and then clearing means every manager starts with no stored
        // ACL lists under this user and class name.
        _cache.CacheSize = 0;
        _cache.Clear();

        // When sharing is disabled the constructor only writes a debug message; no state changes.
        if (!_configurationResolver.Configuration.IsSharePointSharingEnabled())
        {
            _logger.Debug($"Disable sharing capability");
        }
    }

    public void Clear()
    {
        _cache?.Clear();
    }

    public void PatchPermission(SharedWithDetail sharedWithDetail, InternalDocument document, string path)
    {
        ApplyPatchPermission(sharedWithDetail, document, path);
    }

    public SharedWithDetail ResolvePermissions(InternalDocument document, Guid documentListUniqueId, string path, bool checkDestinationPermissions, bool isPeoplePickerRequired, List<AclItem> listAclItems)
    {
        return ResolveDocumentPermissions(document, documentListUniqueId, path, checkDestinationPermissions, isPeoplePickerRequired, listAclItems);
    }

    /// <summary>
    /// Items that are not sharing links always pass; a sharing-link item passes only when its Scope
    /// equals one of the four on-premises scope constants, compared case-sensitively.
    /// </summary>
    private static bool IsValidSharingLinkPermissionForMigration(AclItem aclItem)
    {
        var isValid = !aclItem.IsSharingLinkPermission
                      || Constants.OnPremiseSharingLink.SCOPE_ANONOUSE.Equals(aclItem.Scope)
                      || Constants.OnPremiseSharingLink.SCOPE_USERS.Equals(aclItem.Scope)
                      || Constants.OnPremiseSharingLink.SCOPE_EXTERNAL_USERS.Equals(aclItem.Scope)
                      || Constants.OnPremiseSharingLink.SCOPE_ORGANIZATION.Equals(aclItem.Scope);

        return isValid;
    }
    /// <summary>
    /// For each parent ACL item, looks for a destination item with the same login and, when the
    /// role definitions differ, replaces the parent item in validPermissions with the destination
    /// item.
    /// </summary>
    private static void EnsureSharingPermissions(SharedWithDetail sharedWithDetail, List<SharePointAclItem> getDestObjectAclItems, List<SharePointAclItem> validPermissions)
    {
            // ToList snapshots the parent items, so the loop still runs correctly if
            // validPermissions is that same list.
            foreach(SharePointAclItem permission in sharedWithDetail.AclItemsParent.ToList())
            {
                // Logins are compared ignoring case; a destination item with a null login never
                // matches, and when several share a login the first one wins.
                SharePointAclItem match = getDestObjectAclItems.FirstOrDefault(val=> val.PrincipalLogin?.Equals(permission?.PrincipalLogin, StringComparison.OrdinalIgnoreCase) ?? false);
                // Role definitions are compared in order, so the same roles in a different order
                // also count as different and trigger the swap.
                if(match is not null && !match.RoleDef.SequenceEqual(permission.RoleDef))
                {
                    // If permission is not in validPermissions, Remove changes nothing, but match
                    // is still added.
                    validPermissions.Remove(permission);
                    validPermissions.Add(match);
                    
                }
            }
    }
    /// <summary>
    /// Replace strips the claim prefix wherever it occurs in the key, not only at the start, before
    /// the case-insensitive comparison with the user id.
    /// </summary>
    private bool ISGroupLogin(PeoplePicker peoplePicker) => peoplePicker.Key.Replace(Constants.SHAREPOINT_CLAIM_IDENTITY_I_PREFIX, string.Empty).Equals(_userId, StringComparison.OrdinalIgnoreCase);
    
}
