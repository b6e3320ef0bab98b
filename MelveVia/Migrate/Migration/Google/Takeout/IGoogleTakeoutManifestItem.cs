/*
 * Describes a node in a tree of Takeout manifest entries, linked upward through Parent and
 * downward through ChildItems, with a height and a full path.
 */
namespace MelveVia.Migrate.Migration.Google.Takeout;

public interface IGoogleTakeoutManifestItem
{
    IGoogleTakeoutManifestItem Parent { get; set; }
    int Height { get; }
    GoogleTakeoutManifestItemType Type { get; set; }
    string Name { get; set; }
    /// <summary>
    /// Children are typed as the concrete GoogleTakeoutManifestItem, while Parent uses the
    /// interface.
    /// </summary>
    List<GoogleTakeoutManifestItem> ChildItems { get; set; }
    IEnumerable<IGoogleTakeoutManifestItem> LongestPathNodes();
    IEnumerable<IGoogleTakeoutManifestItem> AllDirectories();

    string FullPath { get; }
}
