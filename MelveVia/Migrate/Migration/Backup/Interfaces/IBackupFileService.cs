/*
 * Declares a service that returns a stream for a document, given a temporary file path.
 */
using MelveVia.Migrate.Migration.Core;
namespace MelveVia.Migrate.Migration.Backup.Interfaces;

public interface IBackupFileService
{
    Stream GetFileStream(InternalDocument document, string tempFile);
}
