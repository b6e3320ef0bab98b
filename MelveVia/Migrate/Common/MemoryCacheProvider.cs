/*
 * Implements ICacheProvider over an injected IMemoryCache. Reads are typed and return null on a
 * miss, and writes replace any earlier entry under the same key using either absolute or sliding
 * expiration.
 */
using Microsoft.Extensions.Caching.Memory;
using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Cache Provider Based upon MemoryCache.
    /// </summary>
    public class MemoryCacheProvider : ICacheProvider
    {
        private readonly IMemoryCache _memoryCache;

        public MemoryCacheProvider(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        }

        public T Get<T>(string key) where T : class
        {
            var res = _memoryCache.Get(key);

            if (res == null)
            {
                return null;
            }

            // A stored value of a different reference type makes this cast throw
            // InvalidCastException rather than return null.
            return (T)res;
        }

        public T? GetOrNull<T>(string key) where T : struct
        {
            // The cast unboxes a stored T, or passes a missing entry through as null. A stored
            // value of another type throws.
            var res = (T?)_memoryCache.Get(key);

            if (res == null)
            {
                return null;
            }

            return res;
        }

        public void Add(string key, object value, DateTime expires)
        {
            // The old entry is dropped first, so nothing of its expiration settings carries over.
            _memoryCache.Remove(key);
            // The DateTimeOffset constructor takes its offset from the DateTime Kind: Utc gives
            // zero, while Local or Unspecified gives the machine's local offset.
            _memoryCache.Set(key, value, new MemoryCacheEntryOptions { AbsoluteExpiration = new DateTimeOffset(expires) });
        }

        public void Add(string key, object value, TimeSpan expiresIn, bool refreshExpirationTimeOnAccess = false)
        {
            _memoryCache.Remove(key);

            // Sliding expiration restarts on each read. A 10-minute entry read every 5 minutes
            // never expires, whereas the absolute form drops it 10 minutes after this call.
            if (refreshExpirationTimeOnAccess)
            {
                _memoryCache.Set(key, value, new MemoryCacheEntryOptions { SlidingExpiration = expiresIn });
            }
            else
            {
                _memoryCache.Set(key, value, new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = expiresIn });
            }
        }

        public void Remove(string key)
        {
            _memoryCache.Remove(key);
        }
    }
}
