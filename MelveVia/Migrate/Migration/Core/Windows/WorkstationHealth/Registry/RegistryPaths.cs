namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Registry;

/// <summary>
/// Registry keys that list the installed applications, in the 64-bit and the 32-bit view.
/// </summary>
public static class RegistryPaths
{
    public const string UninstallAppsPath64 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    public const string UninstallAppsPath32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
}
