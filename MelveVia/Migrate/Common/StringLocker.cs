/*
 * Hands out one shared lock object per string, created on first request; callers locking the same
 * string serialize, and TryRemove makes the next request get a new object.
 */
using System.Collections.Concurrent;

namespace MelveVia.Migrate.Common;

public class StringLocker
{
    private readonly ConcurrentDictionary<string,object> dictionary = new ConcurrentDictionary<string, object>();

    public StringLocker()
    {

    }

    public object GetLockObject(string s)
    {
        return dictionary.GetOrAdd( s, (item) => new object() );
    }

    public bool TryRemove(string s)
    {
        return dictionary.TryRemove(s, out _);
    }
}
