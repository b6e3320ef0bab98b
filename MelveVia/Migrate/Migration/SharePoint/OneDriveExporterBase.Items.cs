using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint
{
    /// <summary>
    /// The per-library and per-item steps of the OneDrive/SharePoint exporter that its Process,
    /// ProcessOneDriveItem and ProcessFailedItems call.
    /// </summary>
    public abstract partial class OneDriveExporterBase
    {
        /// <summary>
        /// Failed-item key of the library id, the one O365FailedItemHelper.CreateFailedDocumentItem
        /// writes it under.
        /// </summary>
        private static readonly string ListIDKey = el.azs(266325179);

        /// <summary>
        /// Failed-item key of the site id. No writer of failed items in the repository sets it.
        /// </summary>
        private const string SiteIdKey = "SiteID";

        /// <summary>
        /// Sets up each library of the batch, caches its top-level folder (full runs into Google),
        /// its root and its metadata, runs the batch's library action, then exports the cached
        /// folders before the files, so that files find their folders at the destination.
        /// </summary>
        private void ProcessLibraryItems(Dictionary<string, object> keyValues, LibraryBatch libraryBatch)
        {
            SetupSiteDrives();
            foreach (var library in libraryBatch.GetLibraries() ?? new List<InternalSharePointList>())
            {
                SetupDocumentLibrariesAndProcess(library);
                if (libraryBatch.IsFullRun() && _isGoogle)
                {
                    SaveTopLevelFolderItemResult(library.Title, library.RootFolderUniqueId, library, _listDetail.IsDefault);
                }

                if (_configuration.SharePointDocumentMetadata)
                {
                    EnsureLibraryRootCachedForDocumentMetadata(_listDetail);
                    ProcessDocumentLibraryMetadata(library, _configuration, library.SiteId);
                }

                libraryBatch.GetOnLibrary()?.Invoke(library);
                ProcessItems(keyValues, true);
                ProcessItems(keyValues, false);
            }
        }

        /// <summary>
        /// A folder gets its hash; for a Google import its permission summary is kept for its
        /// children, and a folder whose access is narrower than its parent's is marked to be
        /// exported with inherited permissions disabled. Each folder is prepared once.
        /// </summary>
        private void PrepareItemForExport(InternalSharePointItem internalSharePointItem)
        {
            if (!internalSharePointItem.IsFolder || !_preprocessedFolderIds.Add(internalSharePointItem.UniqueId))
            {
                return;
            }

            SetFolderItemHashValue(internalSharePointItem);
            if (_permissionCache == null)
            {
                return;
            }

            var accessReduced = CheckIfParentFolderPermissionChanged(internalSharePointItem);
            _permissionCache.StoreFolderSummary(internalSharePointItem);
            if (accessReduced)
            {
                _permissionCache.MarkExportedWithInheritedPermissionsDisabled(internalSharePointItem.UniqueId);
            }

            internalSharePointItem.PermissionsProcessed = true;
        }

        /// <summary>
        /// Google Drive gives one role per member: where a member holds several, the highest is
        /// kept and the item is flagged so the conflict is reported.
        /// </summary>
        private void TransformAclRoleMembersForGoogleImport(InternalSharePointItem internalSharePointItem)
        {
            // A null result means no member holds two entries: the list stays as it is.
            internalSharePointItem.AclItems = DeduplicateConflictingAclItems(internalSharePointItem.AclItems, out var hadConflictingRoles, out var conflicts)
                ?? internalSharePointItem.AclItems;
            internalSharePointItem.HasConflictingAclRoles = hadConflictingRoles;
            foreach (var conflict in conflicts.Where(c => c.HasRoleConflict))
            {
                Logger.Debug("Conflicting roles for {User} on {Item}: {Roles}, kept {Role}", conflict.User, internalSharePointItem.ServerRelativeUrl, string.Join(", ", conflict.AllRoles ?? new List<string>()), conflict.SelectedRole);
            }
        }

        /// <summary>
        /// Stores each version of the file as a document of its own, keyed "versionId_userId"
        /// and pointing at the file. Returns the number of versions that could not be stored.
        /// </summary>
        private int ProcessVersions(InternalSharePointItem internalSharePointItem, OneDriveItemExporter item, string sourceStreamFileHash, bool isForceRemigration)
        {
            if (internalSharePointItem.IsFolder || internalSharePointItem.Versions == null)
            {
                return 0;
            }

            var missing = 0;
            foreach (var version in internalSharePointItem.Versions)
            {
                var versionId = GetVersionMigratedKeyById(version);
                var status = item.ProcessDocument(internalSharePointItem, versionId, _statistics, version.ContentHash ?? sourceStreamFileHash, isForceRemigration, version, null, null, false);
                if (!status.Status.Equals(MessageTagConstants.COMPLETE))
                {
                    Logger.Debug("Version {VersionId} of {Item} not stored: {Status}", versionId, internalSharePointItem.ServerRelativeUrl, status.Status);
                    missing++;
                }
            }

            return missing;
        }
    }
}
