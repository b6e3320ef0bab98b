using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.OneDriveOnline
{
    public sealed partial class Office365LinksParser
    {
        /// <summary>
        /// Hands every Office file of the user's drives to the monitor under the id its document
        /// migration recorded it by (the SharePoint unique id and the import name), so that the
        /// import side rewrites the sharing links and their permissions in the migrated copy; then
        /// has the stored ids processed. A drive that cannot be read is recorded as a failed
        /// permission export and the others go on.
        /// </summary>
        private void RewritePermissions()
        {
            this.statistics.UpdateStatus("Link Parser Scanning Drive Files", MigrationState.Starting);
            foreach (var driveId in this.driveIdProvider())
            {
                try
                {
                    foreach (var item in this.graphService.Drives.EnumerateOfficeFiles(driveId))
                    {
                        var uniqueId = item.SharepointIds?.ListItemUniqueId;
                        if (string.IsNullOrEmpty(uniqueId))
                        {
                            logger.Debug("Office file {0} of drive {1} has no SharePoint id", item.Id, driveId);
                            continue;
                        }

                        this.monitor.CheckImport(uniqueId + "_" + this.user.ImportName, item.Size ?? 0, this.statistics, MessageType.DriveFiles);
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Drive {0} could not be read", driveId);
                    this.LogPermissionExportError(driveId, ex);
                }
            }

            this.monitor.ProcessStoredIds(this.statistics, MessageType.DriveFiles);
        }
    }
}
