/*
 * Classifies, compares and reconciles Google Drive permissions while items are migrated. Role
 * checks compare role strings to "owner" and "organizer". Role comparisons rank roles through
 * GoogleDriveAclReader.RolePriorityMap or by DriveAclEnum values. Raw Drive Permission objects
 * become StringValueHolder entries (first slot identity, second role, third type, fourth id),
 * which the matching methods read back. Other helpers choose where shared-drive permissions go,
 * merge ACL maps and rewrite public ACLs in place. The only shared state is the logger.
 */
using Google.Apis.Drive.v2.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Google;

public static class GoogleDrivePermissionsHelper
{
    private static readonly NLog.Logger logger = NLog.LogManager.GetLogger(nameof(GoogleDrivePermissionsHelper));

    /// <summary>
    /// Only the "owner" and "organizer" roles count; the comparison is ordinal and case-sensitive,
    /// and a null Role gives false.
    /// </summary>
    public static bool IsOwnerPermission(Permission permission)
    {
        return "owner".Equals(permission.Role) || "organizer".Equals(permission.Role);
    }

    public static bool IsOwnerPermission(AclItem permission)
    {
        return "owner".Equals(permission.Role) || "organizer".Equals(permission.Role);
    }

    /// <summary>
    /// Determine if the acl item is owner or organizer and it is not present at destination domain
    /// </summary>
    public static bool IsBlockedOwnerOrOrganizer(AclItem acl, Dictionary<string, string> allUsers, HashSet<string>? allGroups)
    {
        ArgumentNullException.ThrowIfNull(acl);

        ArgumentNullException.ThrowIfNull(allUsers);

        // Non-owner ACLs are never blocked. An owner is blocked only when the destination knows
        // neither the user nor the group; for example, an owner "a@x" with scope "user" that is
        // missing from allUsers returns true.
        if (!IsOwnerPermission(acl))
            return false;

        if (allUsers.ContainsKey(acl.User))
            return false;

        // The group rescue applies only to scope exactly "group"; a null allGroups means no group
        // owner can be found at the destination.
        if ("group".Equals(acl.Scope) && allGroups != null && allGroups.Contains(acl.User))
            return false;

        return true;
    }

    /// <summary>
    /// Owners and organizers are allowed on any non-root item, while "fileOrganizer" is allowed
    /// only on files.
    /// </summary>
    public static bool IsNonRootFileOrFolderPermissionAllowed(AclItem permission, bool isFolder)
    {
        return IsOwnerPermission(permission) || (!isFolder && "fileOrganizer".Equals(permission.Role));
    }

    /// <summary>
    /// Unknown roles on either side are not treated as a downgrade, and equal priorities give false
    /// as well.
    /// </summary>
    public static bool IsRoleDowngrade(string currentRole, string targetRole)
    {
        if (!GoogleDriveAclReader.RolePriorityMap.TryGetValue(currentRole, out var currentPriority) ||
            !GoogleDriveAclReader.RolePriorityMap.TryGetValue(targetRole, out var targetPriority))
            return false;

        return targetPriority < currentPriority;
    }

    /// <summary>
    /// Outcome for a user who already holds a role on an item; the SharingLink variants mark an
    /// incoming domain or anyone link.
    /// </summary>
    public enum DuplicateAclRoleResolution
    {
        Incomparable,
        KeepExisting,
        KeepExistingSharingLink,
        KeepLower,
        KeepLowerSharingLink
    }

    public static DuplicateAclRoleResolution ResolveDuplicateAclRole(AclItem incoming, string existingRole, string incomingRole)
    {
        // If either role is missing from RolePriorityMap, no ranking is possible.
        if (!GoogleDriveAclReader.RolePriorityMap.TryGetValue(incomingRole, out var incomingPriority)
            || !GoogleDriveAclReader.RolePriorityMap.TryGetValue(existingRole, out var existingPriority))
            return DuplicateAclRoleResolution.Incomparable;

        // A link flag with a "user" or "group" scope is handled as an ordinary permission.
        bool isLink = incoming.IsSharingLinkPermission
                      && (string.Equals(incoming.Scope, "domain", StringComparison.OrdinalIgnoreCase)
                          || string.Equals(incoming.Scope, "anyone", StringComparison.OrdinalIgnoreCase));

        // An equal or higher incoming priority keeps the existing role. For example, if the map
        // ranks "reader" below "writer", then an existing "writer" with an incoming "reader" gives
        // KeepLower.
        if (incomingPriority >= existingPriority)
            return isLink ? DuplicateAclRoleResolution.KeepExistingSharingLink : DuplicateAclRoleResolution.KeepExisting;

        return isLink ? DuplicateAclRoleResolution.KeepLowerSharingLink : DuplicateAclRoleResolution.KeepLower;
    }

    public static bool WasSharingLinkAclApplied(AclItem acl, ICollection<string> appliedUserKeys, ICollection<string> appliedScopes)
    {
        // Domain and anyone links are matched by scope alone, because their user value is not a
        // real account; links with other scopes fall through to the user key check.
        if (acl.IsSharingLinkPermission)
        {
            if (string.Equals(acl.Scope, "domain", StringComparison.OrdinalIgnoreCase))
                return appliedScopes.Any(scope => string.Equals(scope, "domain", StringComparison.OrdinalIgnoreCase));

            if (string.Equals(acl.Scope, "anyone", StringComparison.OrdinalIgnoreCase))
                return appliedScopes.Any(scope => string.Equals(scope, "anyone", StringComparison.OrdinalIgnoreCase));
        }

        // A null user can never count as applied.
        return acl.User != null && appliedUserKeys.Contains(acl.User);
    }

    /// <summary>
    /// Returns the EmailAddress of the first permission that is of type "user", has the given role,
    /// is known in allUsers and is not in ignoreUsers. It returns null for a null or empty list, or
    /// when nothing matches.
    /// </summary>
    public static string? GetUserWithRoleFromPermissionList(PermissionList permissions, string role, Dictionary<string, string> allUsers, Dictionary<string, string>? ignoreUsers = null)
    {
        ArgumentNullException.ThrowIfNull(allUsers);
        ignoreUsers ??= new Dictionary<string, string>();

        if (permissions?.Items == null || !permissions.Items.Any())
            return null;

        return permissions.Items.FirstOrDefault(permission => IsMatchingPermission(permission, role, allUsers, ignoreUsers))?.EmailAddress;
    }

    internal static bool IsMatchingPermission(Permission permission, string role, Dictionary<string, string> allUsers, Dictionary<string, string> ignoreUsers)
    {
        if (permission is null) throw new ArgumentNullException(nameof(permission));
        // -1 marks a permission that did not come from a batch result; the value appears only in
        // the debug log.
        return IsMatchingAcl(ToAclEntry(permission, -1), role, allUsers, ignoreUsers);
    }

    internal static bool IsMatchingAcl(StringValueHolder acl, string role, Dictionary<string, string> allUsers, Dictionary<string, string> ignoreUsers)
    {
        if (acl is null) throw new ArgumentNullException(nameof(acl));
        if (string.IsNullOrEmpty(role)) throw new ArgumentNullException(nameof(role));
        if (allUsers is null) throw new ArgumentNullException(nameof(allUsers));
        // The slots are read as ToAclEntry fills them: first identity, second role, third type.
        // The type and role comparisons are case-sensitive.
        ignoreUsers ??= [];

        // The role is compared after the commenter mapping in ToAclEntry, so a reader with the
        // additional role "commenter" matches only "commenter".
        return "user".Equals(acl.GetThirdValue())
               && role.Equals(acl.GetSecondValue())
               && allUsers.ContainsKey(acl.GetFirstValue())
               && !ignoreUsers.ContainsKey(acl.GetFirstValue());
    }

    internal static StringValueHolder ToAclEntry(Permission permission, int currentBatchResultPosition)
    {
        var user = GetPermissionIdentity(permission);

        var role = permission.Role;
        // A "reader" whose AdditionalRoles contains "commenter" is recorded as "commenter"; any
        // other role is copied unchanged.
        if (string.Equals(role, "reader", StringComparison.Ordinal) && permission.AdditionalRoles != null && permission.AdditionalRoles.Contains("commenter"))
        {
            role = "commenter";
        }

        // The whole permission is serialized on every call, even when debug logging is off.
        logger.Debug("Permission: {0} (batch position: {1}, content: {2}) successfully processed", user, currentBatchResultPosition, JsonConvert.SerializeObject(permission));

        var entry = new StringValueHolder();
        // The slot assignment matters, because IsMatchingAcl reads identity, role and type from
        // these positions; the order of the setter calls does not.
        entry.SetFirstValue(user);
        entry.SetThirdValue(permission.Type);
        entry.SetSecondValue(role);
        entry.SetFourthValue(permission.Id);
        return entry;
    }

    internal static string? GetPermissionIdentity(Permission permission)
    {
        // The identity is the email by default, the domain name for "domain" type and the literal
        // "anyone" for "anyone" type. It can be null when EmailAddress is null.
        string? user = permission.EmailAddress;
        if (string.Equals("domain", permission.Type, StringComparison.Ordinal))
        {
            user = permission.Domain;
        }
        else if (string.Equals("anyone", permission.Type, StringComparison.Ordinal))
        {
            user = "anyone";
        }

        return user;
    }

    /// <summary>
    /// Checks if the user is allowed to share files and folders externally.
    /// If not, as long as we set the permissions through API as "domain" instead of existing e-mail address,
    /// Google Workspace will not give an error, therefore there is no need to go one-by-one through the permissions
    /// </summary>
    public static void DowngradePublicPermissionsIfNotAllowedAtDestination(string userEmail, List<AclItem> aclList, IUserDriveChecker driveChecker)
    {
        // aclList is changed in place. A null or empty list returns at once.
        if (aclList is null || !aclList.Any())
            return;

        // Public means User "anyone" with scope "anyone" or "default", compared
        // case-insensitively. ToList keeps references to the same objects so they can be rewritten
        // below.
        var anyoneOrDefaultPublicPermissions = aclList.Where(a => a.User.Equals("anyone", StringComparison.OrdinalIgnoreCase) && (a.Scope.Equals("anyone", StringComparison.OrdinalIgnoreCase) || a.Scope.Equals("default", StringComparison.OrdinalIgnoreCase))).ToList();
        if (!anyoneOrDefaultPublicPermissions.Any())
            return;

        // The external-sharing check runs only when there are public entries to act on.
        var userIsAllowedToShareExternally = driveChecker.ValidateUserIsAllowedToShareExternally(userEmail);

        if (userIsAllowedToShareExternally)
            return;

        //Fetch the domain for the userEmail
        var userDomain = StringUtil.GetEmailDomainPart(userEmail);

        bool domainPermissionExists = aclList.Any(a => IEquals(userDomain, a));
        if (domainPermissionExists)
        {
            //If there is already a domain permission then simply remove the public permissions.
            aclList.RemoveAll(a => a.User.Equals("anyone", StringComparison.OrdinalIgnoreCase) && (a.Scope.Equals("anyone", StringComparison.OrdinalIgnoreCase) || a.Scope.Equals("default", StringComparison.OrdinalIgnoreCase)));
            return;
        }

        // Convert it to domain-level permission
        foreach (var item in anyoneOrDefaultPublicPermissions)
        {
            // Otherwise the same objects are rewritten: {anyone, default} becomes {ex.com,
            // domain}, and the Role is left unchanged.
            item.User = userDomain;
            item.Scope = "domain";
        }
    }

    private static bool IEquals(string userDomain, AclItem a)
    {
        return a.User.Equals(userDomain, StringComparison.OrdinalIgnoreCase) && a.Scope.Equals("domain", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true only with team-drive support and the RootOnly setting, unless the folder is
    /// detached and the destination is not a Google export. A null inheritedPermissionsDisabled
    /// counts as not detached.
    /// </summary>
    public static bool ShouldApplyFolderPermissionsToRoot(bool supportsTeamDrives, GoogleSharedDriveFolderPermissionsModel folderPermissionsSetting, bool? inheritedPermissionsDisabled, MigrationPlatformExport migrationPlatform)
    {
        if (!supportsTeamDrives || folderPermissionsSetting != GoogleSharedDriveFolderPermissionsModel.RootOnly)
            return false;

        var isDetachedFolder = inheritedPermissionsDisabled.HasValue && inheritedPermissionsDisabled.Value;
        var isDestinationSharedDrive =!PlatformHelper.IsGoogleExport(migrationPlatform);

        if (isDetachedFolder && isDestinationSharedDrive)
            return false;

        return true;
    }

    /// <summary>
    /// Files never need direct permissions. A folder needs them when it is detached and the
    /// destination is not a Google export, which is the same condition that blocks root application
    /// above.
    /// </summary>
    public static bool FolderNeedsDirectPermissions(bool isFolder, bool? inheritedPermissionsDisabled, MigrationPlatformExport migrationPlatform)
    {
        if (!isFolder)
            return false;

        var isDetachedFolder = inheritedPermissionsDisabled.HasValue && inheritedPermissionsDisabled.Value;
        var isDestinationSharedDrive = !PlatformHelper.IsGoogleExport(migrationPlatform);

        return isDetachedFolder && isDestinationSharedDrive;
    }

    /// <summary>
    /// Null counts as false on both sides. For example, destination null and source true give
    /// restrictsInheritance true and a return of true, while both null return false.
    /// </summary>
    public static bool ShouldWriteInheritanceRestriction(bool? destinationValue, bool? sourceValue, out bool restrictsInheritance)
    {
        restrictsInheritance = sourceValue.GetValueOrDefault();
        return destinationValue.GetValueOrDefault() != restrictsInheritance;
    }

    public static SharedDrivePermissionTarget ResolveSharedDrivePermissionTarget(
        bool isFolder,
        bool isSharePointLibrary,
        bool folderNeedsDirectPermissions,
        GoogleSharedDriveFolderPermissionsModel folderPermissionsSetting,
        GoogleSharedDriveFilePermissionsModel filePermissionsSetting,
        bool migrateLibraryPermissionsToSharedDriveRoot)
    {
        // SharePoint Library root must be treated as folder ("Shared with" permissions usually are set to library and not to root folder)
        var isSharePointLibraryRootFolder = isSharePointLibrary && folderPermissionsSetting == GoogleSharedDriveFolderPermissionsModel.AllFolders && migrateLibraryPermissionsToSharedDriveRoot;
        // The checks run in precedence order. Because of that, a library with
        // folderNeedsDirectPermissions gets ItemOnly even when the folder setting is not
        // AllFolders.
        if (isSharePointLibraryRootFolder)
        {
            return SharedDrivePermissionTarget.RootAndFolder;
        }

        if (folderNeedsDirectPermissions)
        {
            return SharedDrivePermissionTarget.ItemOnly;
        }

        if (isSharePointLibrary)
        {
            var applyFoldersOnlyToRoot = folderPermissionsSetting != GoogleSharedDriveFolderPermissionsModel.AllFolders;
            return applyFoldersOnlyToRoot ? SharedDrivePermissionTarget.RootOnly : SharedDrivePermissionTarget.ItemOnly;
        }

        if (isFolder)
        {
            // Any folder setting other than RootOnly and AllFolders, such as NoPermissions, gets
            // no target.
            return folderPermissionsSetting switch
            {
                GoogleSharedDriveFolderPermissionsModel.RootOnly => SharedDrivePermissionTarget.RootOnly,
                GoogleSharedDriveFolderPermissionsModel.AllFolders => SharedDrivePermissionTarget.ItemOnly,
                _ => SharedDrivePermissionTarget.None
            };
        }

        // Folder has no permission applied -> we need to apply file permissions to the shared drive root
        if (filePermissionsSetting == GoogleSharedDriveFilePermissionsModel.Folders)
        {
            return SharedDrivePermissionTarget.RootOnly;
        }

        // With the Files setting a file gets its own permissions; any other file setting applies
        // none.
        return filePermissionsSetting == GoogleSharedDriveFilePermissionsModel.Files
            ? SharedDrivePermissionTarget.ItemOnly
            : SharedDrivePermissionTarget.None;
    }

    /// <summary>
    /// As some of the exports are missing relevant permissions on the root folder, we merge permissions with inherited permissions (Effectively <I>OR</I>)
    /// </summary>
    public static Dictionary<string, T> MergeRootAndFolderAcls<T>(Dictionary<string, T>? rootAcls, Dictionary<string, T>? folderAcls)
    {
        // The copy keeps the root map's comparer; without root ACLs a case-insensitive invariant
        // comparer is used.
        var mergedAcls = rootAcls != null
            ? new Dictionary<string, T>(rootAcls, rootAcls.Comparer)
            : new Dictionary<string, T>(StringComparer.InvariantCultureIgnoreCase);

        if (folderAcls != null)
        {
            foreach (var acl in folderAcls)
            {
                // Folder entries overwrite root entries with the same key. For example, root {a:
                // reader} with folder {A: writer} under a case-insensitive comparer gives {a:
                // writer}.
                mergedAcls[acl.Key] = acl.Value;
            }
        }

        return mergedAcls;
    }

    public static bool ShouldSkipSharedDriveRootPermission(Dictionary<string, DriveAclEnum>? existingPermissions, string user, string requestedRole)
    {
        // Missing inputs never cause a skip.
        if (existingPermissions is null || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(requestedRole))
            return false;

        if (!existingPermissions.TryGetValue(user, out var existingRole))
            return false;

        // The requested role is parsed case-insensitively, so "Writer" and "writer" map to the
        // same value.
        var requestedRoleForm = MelveVia.Migrate.Common.Enum<DriveAclEnum>.Parse(requestedRole, true);

        // This compares the underlying enum values, so the declaration order of DriveAclEnum
        // decides which role counts as stronger.
        return existingRole >= requestedRoleForm;
    }

    public static bool ShouldSupressLimitedAccess(bool supportsTeamDrives, InternalDocument document, Configuration configuration)
    {
        var isDetachedDriveFolder = document.InheritedPermissionsDisabled.GetValueOrDefault();
        var isFolder = document.IsFolder;

        // Limited access is suppressed only when all four conditions hold.
        var skipLimitedAccess = supportsTeamDrives
                                && isDetachedDriveFolder
                                && isFolder
                                && configuration.TeamDriveFolderPermissions == GoogleSharedDriveFolderPermissionsModel.NoPermissions;
        return skipLimitedAccess;
    }


    public static IEnumerable<(string User, string PermissionType, string Role)> GetSharedDriveMembersToRestore(
        IReadOnlyDictionary<string, DriveAclEnum>? sharedDriveRootPermissions,
        IReadOnlyDictionary<string, AclItem> currentPermissionsByUser,
        IEnumerable<string>? alreadyRestoredUsers)
    {
        // This is an iterator, so these checks and all the filtering run only when the result is
        // enumerated.
        if (sharedDriveRootPermissions is null || sharedDriveRootPermissions.Count == 0
            || currentPermissionsByUser is null || currentPermissionsByUser.Count == 0)
            yield break;

        // The set is seeded with users already restored and compares case-insensitively. Add both
        // skips those users and yields root keys that differ only by case just once.
        var processed = new HashSet<string>(alreadyRestoredUsers ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);

        foreach (var kvp in sharedDriveRootPermissions)
        {
            var user = kvp.Key;
            if (string.IsNullOrEmpty(user) || !processed.Add(user))
                continue;

            if (!currentPermissionsByUser.TryGetValue(user, out var currentPermission))
                continue;

            // Only users whose current permission has inheritance explicitly disabled are
            // restored; false and null are skipped.
            if (currentPermission.InheritedPermissionsDisabled != true)
                continue;

            // Roles that GetRoleName cannot map to a name are skipped.
            var role = GetRoleName(kvp.Value);
            if (role is null)
                continue;

            // An empty scope defaults to "user".
            var permissionType = string.IsNullOrEmpty(currentPermission.Scope) ? "user" : currentPermission.Scope;

            yield return (user, permissionType, role);
        }
    }

    /// <summary>
    /// Builds a <c>user → role</c> map from a source ACL list; the first role seen for each user wins.
    /// </summary>
    public static IReadOnlyDictionary<string, string> BuildSourceUserRoleMap(IEnumerable<AclItem>? sourceAclsWithReplacements)
    {
        // The map is case-insensitive, and null input returns it empty.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (sourceAclsWithReplacements is null)
            return map;

        foreach (var entry in sourceAclsWithReplacements)
        {
            // Null entries and entries without a user or role are ignored.
            if (entry is null || string.IsNullOrEmpty(entry.User) || string.IsNullOrEmpty(entry.Role))
                continue;

            // First occurrence wins — de-dup source rows that resolved to the same destination user.
            if (!map.ContainsKey(entry.User))
                map.Add(entry.User, entry.Role);
        }

        return map;
    }

    public static bool IsUserPresentInSourceAcls(string user, IEnumerable<AclItem>? sourceAclsWithReplacements)
    {
        if (string.IsNullOrEmpty(user) || sourceAclsWithReplacements is null)
            return false;

        // Null entries are skipped through a?.User. The match is case-insensitive.
        return sourceAclsWithReplacements.Any(a => !string.IsNullOrEmpty(a?.User) && a.User.Equals(user, StringComparison.OrdinalIgnoreCase));
    }

    public static bool IsInheritedPermission(Permission permission)
    {
        if (permission == null)
            return false;

        // A permission counts as inherited when any detail in either list has Inherited set to
        // true; null lists count as having none.
        var hasInheritedPermissionDetails = permission.PermissionDetails?.Any(detail => detail.Inherited == true) == true;
        var hasInheritedTeamDrivePermissionDetails = permission.TeamDrivePermissionDetails?.Any(detail => detail.Inherited == true) == true;

        return hasInheritedPermissionDetails || hasInheritedTeamDrivePermissionDetails;
    }

    public static bool IsPermissionNotFound(Exception exception)
    {
        // The whole inner-exception chain is walked, so a wrapped API error is still found.
        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            // The check needs both HTTP 404 and the text "Permission not found", preferring
            // Error.Message over Message; any other 404 returns false.
            if (current is global::Google.GoogleApiException apiException
                && apiException.HttpStatusCode == System.Net.HttpStatusCode.NotFound
                && (apiException.Error?.Message ?? apiException.Message ?? string.Empty)
                    .IndexOf("Permission not found", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    internal static string? GetRoleName(DriveAclEnum role)
    {
        // Owner and Organizer are reduced to "fileOrganizer". Any unlisted value returns null,
        // which GetSharedDriveMembersToRestore skips.
        return role switch
        {
            DriveAclEnum.Owner or DriveAclEnum.Organizer or DriveAclEnum.FileOrganizer => "fileOrganizer",
            DriveAclEnum.Writer => "writer",
            DriveAclEnum.Commenter => "commenter",
            DriveAclEnum.Reader => "reader",
            _ => null
        };
    }
}
