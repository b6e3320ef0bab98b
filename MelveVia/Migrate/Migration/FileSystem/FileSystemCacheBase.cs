using System.Collections.Concurrent;
using MelveVia.Migrate.Migration.Core.Models;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem;

/// <summary>
/// What the file system caches share: the analyses of items that need their sharing changed
/// (compromised items), kept by path so that an item is analysed once.
/// </summary>
public abstract class FileSystemCacheBase
{
    protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// One analysed item that requires a transformation.
    /// </summary>
    public sealed class CompromisedItem
    {
        public CompromisedItem(string path, TransformationAnalysis transformationAnalysis)
        {
            Path = path;
            TransformationAnalysis = transformationAnalysis;
        }

        public string Path { get; }
        public TransformationAnalysis TransformationAnalysis { get; }
    }

    protected ConcurrentDictionary<string, CompromisedItem> CompromisedItems { get; } = new(StringComparer.OrdinalIgnoreCase);
}
