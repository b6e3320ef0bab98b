namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Configuration marker for backup and restore settings.
/// </summary>
public class BackupRestoreAttribute : ConfigurationAttribute
{
}
