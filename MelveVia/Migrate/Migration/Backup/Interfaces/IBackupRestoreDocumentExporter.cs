/*
 * Declares the document exporter, run through one parameterless Process call.
 */
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreDocumentExporter
{
    void Process();
}
