/*
 * Declares the mail exporter, run through one parameterless Process call.
 */
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreMailsExporter
{
    void Process();
}
