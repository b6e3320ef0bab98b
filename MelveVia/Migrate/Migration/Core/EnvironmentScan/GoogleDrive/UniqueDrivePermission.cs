/*
 * A user id paired with one Drive access level and an external-sharing flag that starts false.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public class UniqueDrivePermission
    {
        public UniqueDrivePermission()
        {
        }
        public string UserId { get; set; }
        public DriveAclEnum Level { get; set; }
        public bool ExternallyShared { get; set; } = false;
    }
}
