namespace MelveVia.Migrate.Migration.Box.Models;

/// <summary>
/// Kinds of item the service returns; names are lowercase to match the service's own type strings.
/// </summary>
public enum BoxType
{
    // /!\ VERY IMPORTANT /!\
    // /!\ Binary serialization depends on Enum values order /!\
    file,
    /// <summary>
    /// Values are positional, so new members must go at the end to keep serialized data readable.
    /// </summary>
    comment,
    folder,
    user,
    group,
    web_link,
    collection
}
