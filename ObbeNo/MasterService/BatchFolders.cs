using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.MasterService;

/// <summary>
/// The folders of a batch that its local stores (the engine's SQLite files) are in, made as the
/// engine's <see cref="FolderStructure"/> makes them when a worker starts, without its clearing of
/// the static folder, whose files a running worker of the batch may be using.
/// </summary>
internal static class BatchFolders
{
    public static void Create(Configuration configuration)
    {
        var storage = configuration.StorageContext;
        var name = configuration.ApplicationName;
        foreach (var folder in new[] { storage.GetApplicationFolder(name), storage.GetDataFolder(name), storage.GetStaticFolder(name), storage.GetHistoryFolder(name) })
        {
            Directory.CreateDirectory(folder);
        }
    }
}
