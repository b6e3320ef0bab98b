namespace MelveVia.Migrate.Migration.SharePoint.EnvironmentScan;

/// <summary>
/// The export types (by name, as a scan item carries them) whose files and permissions the
/// SharePoint scan reads.
/// </summary>
public enum PermissionScanExportType
{
    TeamDrive,
    OneDriveLight,
    TeamDriveLight,
    Sharepoint
}

/// <summary>
/// Texts of the SharePoint scan's report.
/// </summary>
public static class UiStrings
{
    public const string GlobalExceptionOccurred = "The scan stopped with an error for";
}

/// <summary>
/// A scan item that cannot be scanned as given, such as a team whose site is not found.
/// </summary>
public class EnvironmentScanException : System.Exception
{
    public EnvironmentScanException(string message) : base(message)
    {
    }
}
