/*
 * Holds the file names and path patterns for the environment scan report, and turns SharePoint
 * deployment manifest objects into the report's internal list and item records. The two
 * GetReportItem overloads fill the same fields for a folder or a file. A folder's size is zero,
 * and a file's size comes from its manifest ContentLength attribute. Both get a folder depth from
 * the server-relative URL and, outside OneDrive migrations, a normalized parent id.
 */
using System.Xml;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.EnvironmentScan
{
    public static class EnvironmentScanHelper
    {
        public const string TRACE_FILENAME = @"EnvironmentScan.Trace.txt";
        public const string ENV_SCAN_ZIP_FILENAME = @"EnvironmentReportScan.zip";
        /// <summary>
        /// The {0} placeholder takes a history suffix, so a value of 3 gives
        /// EnvironmentReportScan.3.zip.
        /// </summary>
        public const string ENV_SCAN_ZIP_HISTORY_FILENAME = @"EnvironmentReportScan.{0}.zip";
        /// <summary>
        /// The {0} placeholder takes the report directory, joined to History with a Windows
        /// backslash.
        /// </summary>
        public const string ENV_SCAN_HISTORY_PATH = @"{0}\History";
        public const short MAX_HISTORY_ITEMS = 10;

        public static string GetEnvScanZipFullPathname(string reportDirectory)
        {
            // For example, C:\Reports gives C:\Reports\EnvironmentReportScan.zip. Path.Combine
            // throws on a null directory.
            return Path.Combine(reportDirectory, MigrationApi.EnvironmentScan.EnvironmentScanHelper.ENV_SCAN_ZIP_FILENAME);
        }

        public static InternalSharePointList GetReportLibrary(SPDocumentLibrary documentLibrary)
        {
            // Guid.Parse throws FormatException when the manifest Id is not a GUID. The library's
            // root folder URL serves as its server-relative URL, and the base type is stored as
            // text.
            return new InternalSharePointList
            {
                Id = Guid.Parse(documentLibrary.Id),
                Title = documentLibrary.Title,
                ServerRelativeUrl = documentLibrary.RootFolderUrl,
                BaseType = documentLibrary.BaseType.ToString(),
                EnableVersioning = documentLibrary.EnableVersioning,
                Created = documentLibrary.Created,
                Modified = documentLibrary.Modified
            };
        }

        /// <summary>
        /// Get Item Report
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="roleAssignments"></param>
        /// <param name="folder"></param>
        /// <param name="hasUniqueRoleAssignments"></param>
        /// <param name="objectSharingSettings"></param>
        /// <returns></returns>
        public static InternalSharePointItem GetReportItem(
            Configuration configuration,
            List<SharePointRoleAssignment> roleAssignments,
            SPFolder folder,
            bool hasUniqueRoleAssignments,
            ObjectSharingSettings objectSharingSettings)
        {
            // Folders have no content, so FileSize is 0. CheckOutType is fixed at 2 for every item
            // built in this helper, files included.
            var internalSharePointItem = new InternalSharePointItem(configuration, null)
            {
                HasUniqueRoleAssignments = hasUniqueRoleAssignments,
                ItemId = folder.ListItemIntId,
                SharePointRoleAssignment = roleAssignments,
                IsFolder = true,
                Created = folder.TimeCreated,
                LastModified = folder.TimeLastModified,
                UniqueId = folder.Id,
                CheckOutType = 2,
                ObjectSharingSettings = objectSharingSettings,
                Name = folder.Name,
                ServerRelativeUrl = folder.Url,
                FileSize = 0
            };

            if (configuration.MigrationPlatform != MigrationPlatformExport.O365_ONEDRIVE)
            {
                // The id is lower-cased with surrounding braces stripped, so
                // {A1B2C3D4-0000-0000-0000-000000000000} becomes
                // a1b2c3d4-0000-0000-0000-000000000000. A missing id becomes an empty string, and
                // OneDrive migrations leave ParentId unset.
                internalSharePointItem.ParentId = folder.ParentFolderId != null ? folder.ParentFolderId.ToLower().Trim('{', '}') : string.Empty;
            }

            // Depth is derived from folder.Url, which was just copied into ServerRelativeUrl.
            internalSharePointItem.FolderDepth = Core.PathHelper.GetFolderDepth(internalSharePointItem.ServerRelativeUrl);

            return internalSharePointItem;
        }

        /// <summary>
        /// Get Item Report
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="roleAssignments"></param>
        /// <param name="file"></param>
        /// <param name="hasUniqueRoleAssignments"></param>
        /// <param name="objectSharingSettings"></param>
        /// <returns></returns>
        public static InternalSharePointItem GetReportItem(
            Configuration configuration,
            List<SharePointRoleAssignment> roleAssignments,
            SPFile file,
            bool hasUniqueRoleAssignments,
            ObjectSharingSettings objectSharingSettings)
        {
            // Fills the same fields as the folder overload, except that IsFolder is false and the
            // size is read from the manifest. Here depth is set before the parent id; neither step
            // reads the other, so the order has no effect.
            var internalSharePointItem = new InternalSharePointItem(configuration, null)
            {
                HasUniqueRoleAssignments = hasUniqueRoleAssignments,
                ItemId = file.ListItemIntId,
                SharePointRoleAssignment = roleAssignments,
                IsFolder = false,
                Created = file.TimeCreated,
                LastModified = file.TimeLastModified,
                UniqueId = file.Id,
                CheckOutType = 2,
                ObjectSharingSettings = objectSharingSettings,
                Name = file.Name,
                ServerRelativeUrl = file.Url,
                FileSize = GetContentLengthFromManifest(file)
            };

            internalSharePointItem.FolderDepth = Core.PathHelper.GetFolderDepth(internalSharePointItem.ServerRelativeUrl);

            if (configuration.MigrationPlatform != MigrationPlatformExport.O365_ONEDRIVE)
            {
                internalSharePointItem.ParentId = file.ParentId != null ? file.ParentId.ToLower().Trim('{', '}') : string.Empty;
            }

            return internalSharePointItem;
        }

        /// <summary>
        /// Get Content Length from Manifest
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static long GetContentLengthFromManifest(SPFile file)
        {
            // Takes the first extra attribute whose name matches ContentLength exactly. A null
            // file, no extra attributes or no such attribute all yield null.
            var value = file?.AnyAttr?.FirstOrDefault(id => id.Name == "ContentLength")?.Value;

            // A null, empty or non-numeric value, or one beyond long's range, falls back to 0. For
            // example, "1024" gives 1024 but "1,024" gives 0.
            if (!long.TryParse(value, out var size))
            {
                return 0;
            }
            return size;
        }
    }
}
