/*
 * Callback taking item ids, a completion flag, an all-items flag and an exit code.
 */
namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers
{
    public delegate void UpdateUserDelegate(List<string> ids, bool migrationComplete, bool all = false, int exitProcessCode = 0);
}
