using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Groups exported files into import batches by size and count.
    /// </summary>
    public interface IExportBatchManager
    {
        void ProcessAllFileVersions(string id, long fileVersionsTotalSize, int fileVersionsTotalCount, bool isGoogleNativeFile = false);

        List<string> PartialBatches();

        List<string> CompletedBatches();
    }
}
