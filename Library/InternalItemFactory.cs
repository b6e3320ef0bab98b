/*
 * Maps a loaded CSOM ListItem, together with its role assignments and sharing settings, onto one
 * InternalSharePointItem for the given configuration and user. Some fields are read the same way
 * for files and folders. Name, URL, size and checkout type come from File for files, and from
 * Folder or fixed defaults for everything else. Folder depth is worked out last, from the URL
 * chosen before it.
 */
using Microsoft.SharePoint.Client;

#nullable disable
#pragma warning disable CS0618
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.Common;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Provides helper methods for OneDrive export operations, mapping SharePoint items to internal models.
/// </summary>
internal static class InternalItemFactory
{
    /// <summary>
    /// Builds an <see cref="InternalSharePointItem"/> from SharePoint client object properties.
    /// </summary>
public static InternalSharePointItem BuildInternalItem(Configuration configuration, string userId, List<RoleAssignment > roleAssignments, ListItem listItem, bool hasUniqueRoleAssignments, Microsoft.SharePoint.Client.ObjectSharingSettings objectSharingSettings)
    {
        // Every ListItem property read here, including File, Folder and FieldValuesAsText, must
        // already be loaded by the caller, or CSOM throws when it is accessed; Created and
        // Modified are converted to UTC.
        var result = new InternalSharePointItem(configuration, userId)
        {
            HasUniqueRoleAssignments = hasUniqueRoleAssignments,
            ItemId = listItem.Id,
            SharePointRoleAssignment = OneDriveHelper.RoleAssignments(roleAssignments),
            IsFolder = listItem.FileSystemObjectType == FileSystemObjectType.Folder,
            Created = Convert.ToDateTime(listItem["Created"]).ToUniversalTime(),
            LastModified = Convert.ToDateTime(listItem["Modified"]).ToUniversalTime(),
            UniqueId = listItem["UniqueId"].ToString()
        };

        // Anything that is not a file gets CheckOutType.None instead of a file checkout type.
        result.CheckOutType = listItem.FileSystemObjectType == FileSystemObjectType.File ? (int)listItem.File.CheckOutType : (int)CheckOutType.None;
        result.ObjectSharingSettings = new MelveVia.Migrate.Migration.Core.ObjectSharingSettings() { ObjectSharingInformation = OneDriveHelper.BuildObjectSharingInformation(objectSharingSettings) };

        result.Name = listItem.FileSystemObjectType == FileSystemObjectType.File ? listItem.File.Name : listItem.Folder.Name;
        result.ServerRelativeUrl = listItem.FileSystemObjectType == FileSystemObjectType.File ? listItem.File.ServerRelativeUrl : listItem.Folder.ServerRelativeUrl;
        // Items that are not files report a size of 0 and never read File.
        result.FileSize = listItem.FileSystemObjectType == FileSystemObjectType.File ? listItem.File.Length : 0;

        // ParentId is set only when the platform is not SharePointOnlineCsomToSharePointCsom: the
        // FileDirRef text is lowercased and stripped of outer braces, so "/personal/Docs" becomes
        // "/personal/docs", and a null value becomes empty.
        if (configuration.MigrationPlatform != MigrationPlatformExport.SharePointOnlineCsomToSharePointCsom)
            result.ParentId = listItem.FieldValuesAsText["FileDirRef"]?.ToLower().Trim('{', '}') ?? string.Empty;

        // Must come after the ServerRelativeUrl assignment, because the depth is computed from it.
        result.FolderDepth = PathHelper.GetFolderDepth(result.ServerRelativeUrl);

        return result;
    }
}
#pragma warning restore CS0618
