using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Google.Takeout;

/// <summary>
/// A directory or file of the Drive section of a Takeout archive_browser.html index.
/// </summary>
public class GoogleTakeoutManifestItem : IGoogleTakeoutManifestItem
{
    public IGoogleTakeoutManifestItem Parent { get; set; }

    public GoogleTakeoutManifestItemType Type { get; set; }

    public string Name { get; set; }

    public List<GoogleTakeoutManifestItem> ChildItems { get; set; }

    /// <summary>The number of levels from this item down to its deepest descendant, itself included.</summary>
    public int Height => 1 + (ChildItems == null || ChildItems.Count == 0 ? 0 : ChildItems.Max(c => c.Height));

    /// <summary>The path from the root, segments joined by '/'; the unnamed root adds no segment.</summary>
    public string FullPath
    {
        get
        {
            string parentPath = Parent?.FullPath;
            return string.IsNullOrEmpty(parentPath) ? Name ?? string.Empty : parentPath + "/" + Name;
        }
    }

    /// <summary>This item and, level by level, the child with the deepest subtree (the first of equals).</summary>
    public IEnumerable<IGoogleTakeoutManifestItem> LongestPathNodes()
    {
        IGoogleTakeoutManifestItem node = this;
        while (node != null)
        {
            yield return node;
            var children = node.ChildItems;
            node = children == null || children.Count == 0
                ? null
                : children.Aggregate((deepest, next) => next.Height > deepest.Height ? next : deepest);
        }
    }

    /// <summary>This item, when it is a directory, and every directory below it, parents first.</summary>
    public IEnumerable<IGoogleTakeoutManifestItem> AllDirectories()
    {
        if (Type == GoogleTakeoutManifestItemType.Directory)
        {
            yield return this;
        }

        foreach (var child in ChildItems ?? Enumerable.Empty<GoogleTakeoutManifestItem>())
        {
            foreach (var directory in child.AllDirectories())
            {
                yield return directory;
            }
        }
    }
}
