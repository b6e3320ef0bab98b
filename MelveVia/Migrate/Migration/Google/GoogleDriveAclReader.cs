using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Drive.v2;
using Google.GData.Extensions;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
  /// <summary>
  /// Reads a Drive file's sharing permissions and turns each into an AclItem, noting the owner and
  /// any deleted principals.
  /// </summary>
  public class GoogleDriveAclReader
  {
    private readonly Core.Configuration configuration;

    public const string DriveAclScopeUser = "user";
    public const string DriveAclScopeGroup = "group";
    public const string DriveAclScopeAnyone = "anyone";
    public const string DriveAclScopeDefault = "default";
    public const string DriveAclScopeDomain = "domain";

    public const string PermissionTypeFile = "file";
    public const string PermissionTypeMember = "member";

    private readonly bool isExport;

    public GoogleDriveAclReader(Configuration configuration, bool isExport)
    {
      this.configuration = configuration;
      this.isExport = isExport;
    }

    static readonly Logger log = LogManager.GetLogger("GoogleDriveAclReader");

    /// <summary>
    /// Higher numbers mean more access; writer and fileOrganizer share a level, as do owner and
    /// organizer.
    /// </summary>
    private static readonly Dictionary<string, int> rolePriority = new Dictionary<string, int>
    {
        { "commenter", 0 },
        { "reader", 1 },
        { "writer", 2 },
        { "fileOrganizer", 2 },
        { "owner", 3 },
        { "organizer", 3 }
    };

    /// <summary>
    /// Maps role identifiers to their numeric priority values for permission comparison and sorting.
    /// </summary>
    public static Dictionary<string, int> RolePriorityMap => rolePriority;

    /// <summary>
    /// Gets the list of ACL items for a file
    /// </summary>
    /// <param name="service"></param>
    /// <param name="fileId"></param>
    /// <param name="ownerEmail"></param>
    /// <param name="isFolder"></param>
    /// <param name="supportsAllDrives"></param>
    /// <returns></returns>
    internal List<AclItem> GetAcls(DriveService service, string fileId, ref string ownerEmail, bool isFolder, bool supportsAllDrives)
    {
      var deletedPrincipalIds = new List<string>();
      return GetAcls(service, fileId, ref ownerEmail, ref deletedPrincipalIds, isFolder, supportsAllDrives, false);
    }

    internal List<AclItem> GetAcls(DriveService service, string fileId, ref string ownerEmail, ref List<string> deletedPrincipalIds, bool isFolder, bool supportsAllDrives, bool filePermissionsOnly)
    {
      var fileAcls = new List<AclItem>();
      log.Debug("Getting Permissions from: {FileId}, as: {OwnerEmail}", fileId, ownerEmail);

      var permissionsListRequest = service.Permissions.List(fileId);
      permissionsListRequest.SupportsAllDrives = supportsAllDrives;
      // Only listed fields are returned; permissionDetails must stay, since inheritance and the
      // file-only filter depend on it.
      permissionsListRequest.Fields = "items(id,name,emailAddress,domain,type,role,additionalRoles,withLink,expirationDate,inheritedPermissionsDisabled,view,permissionDetails),nextPageToken";

      var pageToken = string.Empty;
      do
      {
        permissionsListRequest.PageToken = string.IsNullOrEmpty(pageToken) ? null : pageToken;

        // Not found and bad request are passed as ignored codes, so a missing or unreadable file
        // can give a null response, which is handled below as no permissions.
        var permissions = permissionsListRequest.ExecuteWithRetry(
          configuration: this.configuration, 
          behaviour: ReturnBehaviour.ThrowWithDetails, 
          fileId: fileId,
          isExport: this.isExport,
          statusCodes: new List<HttpStatusCode> { HttpStatusCode.NotFound, HttpStatusCode.BadRequest });
        if (permissions?.Items != null)
        {
          foreach (var permission in permissions.Items)
          {
            var (aclItem, shouldAdd) = CreateAclItemFromPermission(permission, filePermissionsOnly, deletedPrincipalIds, ref ownerEmail, isFolder);
            if (shouldAdd)
            {
              fileAcls.Add(aclItem);
            }
          }
        }
        pageToken = permissions != null ? permissions.NextPageToken : null;
      } while (!string.IsNullOrEmpty(pageToken));

      return fileAcls;
    }

    private (AclItem aclItem, bool shouldAdd) CreateAclItemFromPermission(global::Google.Apis.Drive.v2.Data.Permission permission, bool allowFilePermissions, List<string> deletedPrincipalIds, ref string ownerEmail, bool isFolder)
    {
      // With file-only filtering, a permission with details is kept only if one detail is of type
      // file; one without details is always kept.
      if (allowFilePermissions && permission.PermissionDetails != null)
      {
        if (!permission.PermissionDetails.Any(pd => pd.PermissionType == PermissionTypeFile))
        {
          return (null, false);
        }
      }

      var displayName = permission.Name;
      var email = permission.EmailAddress;
      var domain = permission.Domain;
      var type = permission.Type;
      var role = permission.Role;

      // Commenter is sent as an additional role on a reader, so it overrides the base role here.
      if (permission.AdditionalRoles != null && permission.AdditionalRoles.Contains("commenter"))
      {
        role = "commenter";
      }
      // Organizer is folded into owner, so the owner check below only ever sees "owner".
      if ("organizer".Equals(role))
      {
        role = "owner";
      }

      string scope, user;
      if (!string.IsNullOrEmpty(email))
      {
        // An all-digit address is a numeric id rather than a real address and cannot be mapped, so
        // it is dropped.
        if (long.TryParse(email, out _))
        {
          log.Debug("Scope is numeric ID, skipping: {EmailAddress}", email);
          return (null, false);
        }

        scope = email;
        if ("owner".Equals(role) || "organizer".Equals(role))
        {
          log.Debug("Owner email is: {EmailAddress}", email);
          // The last owner seen wins and is passed back to the caller through ownerEmail.
          ownerEmail = email;
        }
      }
      else
      {
        // A user or group with no address is a deleted principal; its id is recorded once and no
        // ACL is made.
        if (DriveAclScopeUser.Equals(type) || DriveAclScopeGroup.Equals(type))
        {
          log.Debug("Deleted user or group with ID: {PermissionId}", permission.Id);
          if (!deletedPrincipalIds.Contains(permission.Id))
          {
            deletedPrincipalIds.Add(permission.Id);
          }
          return (null, false);
        }

        // Non-user scopes become "anyone" or the domain name; other types without a domain leave
        // User null.
        scope = DriveAclScopeAnyone.Equals(type) ? DriveAclScopeAnyone : domain;
      }

      user = scope;

      var (inheritedFromParent, sharedDriveRootInherited) = ClassifyInheritance(permission);

      var result = new AclItem
      {
        UserDisplayName = displayName,
        Role = role,
        Scope = type,
        User = user,
        WithLink = permission.WithLink,
        PermissionId = permission.Id,
        ExpiryDate = permission.ExpirationDateDateTimeOffset?.UtcDateTime,
        InheritedPermissionsDisabled = permission.InheritedPermissionsDisabled,
        HasFolderContentAccess = HasFolderContentAccess(permission.InheritedPermissionsDisabled, permission.View, isFolder),
        IsInheritedFromParent = inheritedFromParent,
        IsInheritedFromSharedDriveRoot = sharedDriveRootInherited
      };

      log.Trace("Adding ACL for item as: {AclItem}", result);
      return (result, true);
    }

    /// <summary>
    /// Determines whether the permission is inherited from a parent and whether it originates from a shared drive root.
    /// </summary>
    /// <remarks>A permission is considered inherited if any entry in its PermissionDetails has Inherited == true.
    /// Shared-drive root inheritance is a subset of inherited permissions identified when the inheriting
    /// PermissionDetails entry has PermissionType equal to "member" (case-insensitive). If PermissionDetails is null,
    /// both values are false.</remarks>
    /// <param name="permission">The permission to classify.</param>
    /// <returns>A tuple where <c>IsInheritedFromParent</c> indicates any inherited detail exists, and
    /// <c>IsInheritedFromSharedDriveRoot</c> indicates an inherited permission of type "member".</returns>
    public static (bool IsInheritedFromParent, bool IsInheritedFromSharedDriveRoot) ClassifyInheritance(global::Google.Apis.Drive.v2.Data.Permission permission)
    {
      if (permission?.PermissionDetails == null)
      {
        return (false, false);
      }

      var inheritedFromParent = false;
      var isInheritedFromSharedDriveRoot = false;

      foreach (var detail in permission.PermissionDetails)
      {
        // Null details and those with Inherited false or null are skipped.
        if (detail?.Inherited != true)
        {
          continue;
        }

        inheritedFromParent = true;

        if (PermissionTypeMember.Equals(detail.PermissionType, StringComparison.OrdinalIgnoreCase))
        {
          isInheritedFromSharedDriveRoot = true;
        }
      }

      return (inheritedFromParent, isInheritedFromSharedDriveRoot);
    }

    /// <summary>
    /// Determines whether content access is granted for a folder based on the specified inheritance and view
    /// restrictions.
    /// </summary>
    /// <param name="inheritedPermissionsDisabled">A value indicating whether inherited permissions are disabled for the folder. Specify <see
    /// langword="true"/> to disable inherited permissions; otherwise, <see langword="false"/>.</param>
    /// <param name="view">The view mode to check for folder access. For example, use "metadata" to restrict access to folder
    /// metadata only.</param>
    /// <param name="isFolder">Indicates whether the target item is a folder. Set to <see langword="true"/> if checking access for a folder;
    /// otherwise, <see langword="false"/>.</param>
    /// <returns><see langword="true"/> if content access is allowed for the specified folder and view; otherwise, <see
    /// langword="false"/>.</returns>
    public static bool HasFolderContentAccess(bool? inheritedPermissionsDisabled, string view, bool isFolder)
    {
      // Only a folder with inheritance turned off and a metadata-only view loses content access; a
      // missing flag or view keeps access.
      if (isFolder && inheritedPermissionsDisabled == true && string.Equals(view, "metadata", StringComparison.OrdinalIgnoreCase))
      {
        return false;
      }
      return true;
    }

  }
}
