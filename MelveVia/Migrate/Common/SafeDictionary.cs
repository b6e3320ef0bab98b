using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// A dictionary whose indexer gives the default value (null for strings) for a missing key
    /// instead of throwing, so optional parts can be read directly.
    /// </summary>
    public class SafeDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get { return TryGetValue(key, out TValue value) ? value : default; }
            set { base[key] = value; }
        }
    }
}
