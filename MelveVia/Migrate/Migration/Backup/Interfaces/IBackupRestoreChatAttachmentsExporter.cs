/*
 * Declares the chat attachments exporter, run through one parameterless Process call.
 */
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupRestoreChatAttachmentsExporter
{
    void Process();
}
