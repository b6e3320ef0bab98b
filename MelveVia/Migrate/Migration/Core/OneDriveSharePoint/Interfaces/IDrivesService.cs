/*
 * Declares lookups of a drive item's metadata, either by separate drive and item ids or by one
 * combined id string.
 */
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IDrivesService
    {
        DriveItem GetFileInformation(string driveId, string id);
        DriveItem GetFileInformation(string driveIdItemId);
    }
}
