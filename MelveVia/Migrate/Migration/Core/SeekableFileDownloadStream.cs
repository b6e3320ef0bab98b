using System.IO;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// A download held in a local file, so that it can be read again from any position. Cloud
/// uploaders keep a resumable session only over such a stream.
/// </summary>
public class SeekableFileDownloadStream(string path)
    : FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read)
{
}
