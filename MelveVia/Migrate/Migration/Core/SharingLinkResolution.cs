namespace MelveVia.Migrate.Migration.Core;

public sealed class SharingLinkResolution
{
    /// <summary>
    ///     Unique ID of the shared item (Drive item ID).
    /// </summary>
    public string? ListItemUniqueId { get; init; }

    /// <summary>
    ///     Web URL of the resolved item.
    /// </summary>
    public string? WebUrl { get; init; }
}
