using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    internal static class EnumerableExtensions
    {
        /// <summary>
        /// The item as a sequence of one.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The values of those keys that the dictionary holds, read in one pass.
        /// </summary>
        public static Dictionary<string, TValue> GetBatchIfExists<TValue>(this IGenericSqliteBackedDictionary<TValue> dictionary, IEnumerable<string> keys)
        {
            var result = new Dictionary<string, TValue>();
            foreach (var key in keys)
            {
                if (dictionary.TryGetValue(key, out var value))
                {
                    result[key] = value;
                }
            }

            return result;
        }
    }
}
