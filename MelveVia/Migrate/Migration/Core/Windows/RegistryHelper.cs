using Microsoft.Win32;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Windows;

/// <summary>
/// The values the installed product keeps in the Windows registry: where the installer put the
/// migration worker and the results generator, whether a migration is in process, and whether
/// Windows' setup has finished generalizing the machine. A value that is missing, or cannot be
/// read, reads as null; off Windows the two folders come from environment variables.
/// </summary>
public static class RegistryHelper
{
    public const string ProductKey = @"SOFTWARE\MelveVia\Migrate";
    public const string SysprepStatusKey = @"SYSTEM\Setup\Status\SysprepStatus";

    private const string MigrationWorkerPathValue = "MigrationWorkerPath";
    private const string ResultsGeneratorPathValue = "ResultsGeneratorPath";
    private const string MigrationInProcessValue = "MigrationInProcess";
    private const string GeneralizationStateValue = "GeneralizationState";
    private const string CheckUpdatesValue = "CheckUpdates";

    private static readonly Logger Logger = LogManager.GetLogger(nameof(RegistryHelper));

    /// <summary>
    /// Windows setup's generalization state; 7 when it is complete.
    /// </summary>
    public static int? GetGeneralizationState() => ReadValue(SysprepStatusKey, GeneralizationStateValue) is int state ? state : null;

    /// <summary>
    /// The folder of the migration worker's executable (off Windows, MELVEVIA_MIGRATION_WORKER_PATH).
    /// </summary>
    public static string GetMigrationWorkerInstallationPath() => Environment.OSVersion.Platform == PlatformID.Win32NT ? ReadValue(ProductKey, MigrationWorkerPathValue) as string : Environment.GetEnvironmentVariable("MELVEVIA_MIGRATION_WORKER_PATH");

    /// <summary>
    /// The folder of the results generator's executable (off Windows, MELVEVIA_RESULTS_GENERATOR_PATH).
    /// </summary>
    public static string GetResultsGeneratorInstallationPath() => Environment.OSVersion.Platform == PlatformID.Win32NT ? ReadValue(ProductKey, ResultsGeneratorPathValue) as string : Environment.GetEnvironmentVariable("MELVEVIA_RESULTS_GENERATOR_PATH");

    /// <summary>
    /// Records the migration in process (empty when none is).
    /// </summary>
    public static void WriteMigrationInProcessFlag(string migrationId)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = baseKey.CreateSubKey(ProductKey);
            key?.SetValue(MigrationInProcessValue, migrationId ?? string.Empty);
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Failed to write {0}", MigrationInProcessValue);
        }
    }

    /// <summary>
    /// The user's answer in the console's update window (true once it was closed with OK), kept
    /// under the current user's key.
    /// </summary>
    public static bool GetCheckUpdatesFlag()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(ProductKey, false);
            return key?.GetValue(CheckUpdatesValue) is int flag && flag != 0;
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Failed to read {0}", CheckUpdatesValue);
            return false;
        }
    }

    public static void MarkCheckUpdatesFlag(bool value)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(ProductKey);
            key?.SetValue(CheckUpdatesValue, value ? 1 : 0, RegistryValueKind.DWord);
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Failed to write {0}", CheckUpdatesValue);
        }
    }

    private static object ReadValue(string keyName, string valueName)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = baseKey.OpenSubKey(keyName, false);
            return key?.GetValue(valueName);
        }
        catch (Exception ex)
        {
            Logger.Trace(ex, "Failed to read {0}\\{1}", keyName, valueName);
            return null;
        }
    }
}
