/*
 * Data holder for a backed-up appointment, tied to its calendar by CalendarId, with no validation.
 */
namespace MelveVia.Migrate.Migration.Backup.Models;

public class BackupAppointmentItem
{
    public string Id { get; set; }
    public string RestoreId { get; set; }
    public string CalendarId { get; set; }
    public string CalendarEventId { get; set; }
    public string MetadataReference { get; set; }

}
