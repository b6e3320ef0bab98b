using System.IO;
using MelveVia.Migrate.Migration.Core.Storage;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Compresses content on its way into cloud storage when the configuration asks for it, and
    /// expands it again on the way out.
    /// </summary>
    public interface ICloudStorageCompressor
    {
        CloudStorageContent CompressContentIfRequired(CloudStorageContentReference reference, Stream content);

        void DecompressContent(string objectName, Stream content, Stream destinationStream);
    }
}
