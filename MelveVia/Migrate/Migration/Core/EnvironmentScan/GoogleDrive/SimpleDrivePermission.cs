/*
 * Flattened Google Drive permission for reporting: who holds which role on which item, under what
 * scope and domain, and whether sharing or ownership is external; IsFile marks whether the item is
 * a file.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class SimpleDrivePermission : PermissionBase
    {
        public SimpleDrivePermission()
        {
           
        }
        public string Title { get; set; }
        public string PermissionId { get; set; }
        public string UserId { get; set; }
        public string Scope { get; set; }
        public DriveAclEnum Role { get; set; }
        public string Domain { get; set; }
        public bool ExternallyShared { get; set; }
        public bool ExternallyOwned { get; set; }

        public bool IsFile { get; set; }
    }
}
