/*
 * Kinds of migration job, numbered 0 to 6 from Archive to CoopRestore.
 */
namespace MelveVia.Migrate.Migration.Core.MaaS.Models
{
    public enum MigrationJobType
    {
        Archive = 0,
        Restore = 1,
        ArchiveVault = 2,
        InitialBackup = 3,
        RestoreBackup = 4,
        CoopSync = 5,
        CoopRestore = 6,
    }
}
