/*
 * Reads the access rules, owner and group of a path into a FileSecurity object for the scanner's
 * permission reporting.
 */
using System.Security.AccessControl;

namespace MelveVia.Migrate.Migration.FileSystem;

/// <summary>
/// check utils
/// </summary>
public class FileSystemFileUtils
{
    public static FileSecurity GetAccessControl(string fileName)
    {
        return new(
            fileName,
            AccessControlSections.Access
            |
            AccessControlSections.Owner
            |
            AccessControlSections.Group);
    }
}
