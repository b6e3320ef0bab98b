/*
 * Declares the appointment exporter, whose Process takes a list of exported calendar IDs.
 */
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreAppointmentExporter
{
    void Process(List<string> successfullyExportedCalendarIds);
}
