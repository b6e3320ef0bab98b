/*
 * Pairs a source-stream delegate with a temporary file path. Dispose deletes that file if it
 * exists, and Stream returns the delegate unchanged.
 */
using System.IO;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core;

public class FileSourceStream : IDisposableSourceStream
{
    private readonly string _tempFile;
    private readonly GetSourceStreamDelegate _stream;

    public FileSourceStream(string tempFile, GetSourceStreamDelegate stream)
    {
        _tempFile = tempFile;
        _stream = stream;
    }

    public void Dispose()
    {
        // The existence check lets Dispose run more than once without error.
        if (File.Exists(_tempFile))
        {
            File.Delete(_tempFile);
        }
    }

    public GetSourceStreamDelegate Stream => _stream;
}
