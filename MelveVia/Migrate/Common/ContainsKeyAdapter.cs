/*
 * Adapts any key-test delegate to IContains by forwarding each Contains call straight to that
 * delegate.
 */
using System;

namespace MelveVia.Migrate.Common;

public class ContainsKeyAdapter<TKey> : IContains<TKey>
{
    readonly Func<TKey, bool> contains;

    public ContainsKeyAdapter(Func<TKey, bool> contains)
    {
        this.contains = contains;
    }


    public bool Contains(TKey key)
    {
        return contains(key);
    }

   
}
