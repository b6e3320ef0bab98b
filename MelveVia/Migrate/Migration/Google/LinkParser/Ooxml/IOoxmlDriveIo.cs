/*
 * Downloads a Drive file into a stream and uploads a stream back with a MIME type, both acting as
 * a service email.
 */
using System.IO;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

public interface IOoxmlDriveIo
{
    void Download(string fileId, string serviceEmail, Stream destination);

    void Upload(string fileId, string serviceEmail, Stream source, string mimeType);
}
