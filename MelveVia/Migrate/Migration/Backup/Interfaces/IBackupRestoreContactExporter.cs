/*
 * Declares the contact exporter, run through one parameterless Process call.
 */
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreContactExporter
{
    void Process();
}
