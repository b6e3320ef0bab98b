/*
 * Lists the user migration kinds: online, on-premise, archive, restore, backup and backup-restore.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.LicenseV2
{
    internal enum UserMigrationType
    {
        Online,
        OnPremise,
        Archive,
        Restore,
        Backup,
        BackupRestore
    }
}
