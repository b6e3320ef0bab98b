using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// The counters of one link-update pass over a document, shared by every part and helper that
/// rewrites it. <see cref="LinkParserStatisticsRecorder"/> folds them into the user's statistics.
/// </summary>
public sealed class LinkUpdateResult
{
    private readonly HashSet<string> _counted = new(StringComparer.Ordinal);

    public bool Failed { get; set; }

    public string FailureReason { get; set; }

    public int TotalLinksScanned { get; set; }

    public int GoogleDriveLinksFound { get; set; }

    public int MappingsMatched { get; set; }

    public int LinksReplaced { get; set; }

    public int AlreadyReplaced { get; set; }

    /// <summary>Replacements per mime type of the linked destination file.</summary>
    public Dictionary<string, int> ReplacedByMimeType { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Source keys found with no mapping.</summary>
    public HashSet<string> UnmappedKeys { get; } = new(StringComparer.Ordinal);

    /// <summary>Source keys whose link could not be rewritten in place.</summary>
    public HashSet<string> ManualActionKeys { get; } = new(StringComparer.Ordinal);

    public bool WasAlreadyCounted(string sourceKey) => sourceKey != null && _counted.Contains(sourceKey);

    public void MarkCounted(string sourceKey)
    {
        if (sourceKey != null)
        {
            _counted.Add(sourceKey);
        }
    }

    public void RecordReplacement(string mimeType)
    {
        LinksReplaced++;
        string key = mimeType ?? string.Empty;
        ReplacedByMimeType[key] = ReplacedByMimeType.TryGetValue(key, out int count) ? count + 1 : 1;
    }

    public void RecordAlreadyReplaced(string sourceKey) => AlreadyReplaced++;

    public void RecordUnmapped(string sourceKey) => UnmappedKeys.Add(sourceKey);

    public void RecordManualActionRequired(string sourceKey) => ManualActionKeys.Add(sourceKey);
}
