/*
 * Google Drive permission roles, from Reader through Owner and Organizer.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    public enum DriveAclEnum
    {
        Reader,
        Commenter,
        Writer,
        FileOrganizer,
        Owner,
        Organizer
    }
}
