using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.SharePoint.Common;
using System;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// The folder half of the CSOM import: a folder that is not there yet is made in the library.
/// </summary>
public partial class SharePointOnlineService
{
    /// <summary>
    /// Makes the folder through CSOM and caches it as an imported item, so that the files and the
    /// folders below it find it; its permissions are applied as for an existing folder, unless the
    /// migration is partial. A folder that fails is recorded with code 500 and the import goes on.
    /// </summary>
    private void CreateFolder(string folderPath, InternalDocument document)
    {
        try
        {
            var path = SharePointHelper.EnsureCorrectCsomPath(_oneDriveConfig.ServerRelativeUrl, folderPath);
            var folder = OneDriveCsom.CreateFolder(_oneDriveConfig.AuthenticateUrl, path, document);

            PathHelper.GetParentPathTrimmed(folderPath, out var parent);
            var parentFolder = InternalSharePointItemImportHelper.GetByPath(ConfigurationResolver.Configuration, UserConfiguration.ImportName, _documentListUniqueId, parent);

            InternalSharePointItemImportHelper.AddUpdateCache(new InternalSharePointItemImport(ConfigurationResolver.Configuration, UserConfiguration.ImportName)
            {
                Path = folderPath,
                DocumentOriginalLocation = document.OriginalLocation,
                Hash = document.Hash,
                IsOriginalLocation = true,
                Id = folder.UniqueId.ToString(),
                ListItemId = folder.Id,
                Size = 0,
                ListUniqueId = _documentListUniqueId,
                ParentId = parentFolder?.Id
            });

            if (_applyAcls && ShouldApplyAcls(document))
            {
                var sharedWithDetail = _sharePointPermissionManager.ResolvePermissions(document, _documentListUniqueId, folderPath,
                    ConfigurationResolver.Configuration.SharePointPatchPermissions, true, _listAclItems);
                if (sharedWithDetail != null)
                {
                    _sharePointPermissionManager.PatchPermission(sharedWithDetail, document, folderPath);
                }
            }

            ProcessResult(document.Id, StatusCodes.OldStatusImported, 0, 201, document.Hash, document.FailedItemRetry);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Create folder {0} failed", folderPath);
            ProcessResult(document.Id, e.GetBaseException().Message, 0, 500, null, document.FailedItemRetry);
        }
    }
}

/// <summary>
/// Result texts of the CSOM import that carry no message of their own.
/// </summary>
internal static class StatusCodes
{
    public const string OldStatusImported = "Imported";
    public const string OldStatusFailedServerError = "Failed: server error";
}
