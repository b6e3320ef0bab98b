/*
 * Declares the calendar exporter, whose Process returns a list of string IDs.
 */
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreCalendarExporter
{
    List<string> Process();
}
