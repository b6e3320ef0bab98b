/*
 * Declares one lookup that takes a sharing URL string and returns a Graph DriveItem.
 */
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface ISharesService
    {
        DriveItem GetSharedDriveItem(string sharingUrl);
    }
}
