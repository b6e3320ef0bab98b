using System.Collections.Concurrent;

namespace MelveVia.Migrate.Common.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>
    /// Adds every item to the bag.
    /// </summary>
    public static void AddRange<T>(this ConcurrentBag<T> bag, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            bag.Add(item);
        }
    }
}
