namespace MelveVia.Migrate.Common.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>
    /// Whether the sequence is null or has no element.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
    {
        return items == null || !items.Any();
    }
}
