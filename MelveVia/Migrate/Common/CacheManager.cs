using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Cache manager that allows to Get or Add a value to cache
    /// </summary>
    public class CacheManager : ICacheManager
    {
        private readonly ICacheProvider cacheProvider;

        public CacheManager(ICacheProvider cacheProvider)
        {
            this.cacheProvider = cacheProvider ?? throw new ArgumentNullException("cacheProvider");
        }

        /// <summary>
        /// Gets a reference type value from the cache, or creates and adds it when missing
        /// </summary>
        /// <param name="key">key generated for the value to cache</param>
        /// <param name="valueFactory">func to retrieve the value that needs to be cached if it does not exist in the cache</param>
        /// <param name="expires">expiration for the value needed to be cached</param>
        public T GetOrAddClass<T>(string key, Func<T> valueFactory, DateTime expires) where T : class
        {
            // Arguments are checked before the cache is read, so a bad expiry fails even when the
            // key is cached.
            ThrowIf.Argument.IsEmpty(key, "key");
            ThrowIf.Argument.IsNull(valueFactory, "valueFactory");
            ThrowIf.Argument.IsInPast(expires, "expires");

            var value = cacheProvider.Get<T>(key);
            // A stored null is treated as missing, so the factory is called again.
            if (value == null)
            {
                // Lookup and add are separate calls, so two callers missing at once may both call
                // valueFactory and both add.
                value = valueFactory();
                cacheProvider.Add(key, value, expires);
            }

            return value;
        }

        /// <summary>
        /// Gets a value type value from the cache, or creates and adds it when missing
        /// </summary>
        /// <param name="key">key generated for the value to cache</param>
        /// <param name="valueFactory">func to retrieve the value that needs to be cached if it does not exist in the cache</param>
        /// <param name="expires">expiration for the value needed to be cached</param>
        public T GetOrAddStruct<T>(string key, Func<T> valueFactory, DateTime expires) where T : struct
        {
            ThrowIf.Argument.IsEmpty(key, "key");
            ThrowIf.Argument.IsNull(valueFactory, "valueFactory");
            ThrowIf.Argument.IsInPast(expires, "expires");

            // GetOrNull yields a nullable, so a miss is told apart by null rather than by
            // default(T).
            var value = cacheProvider.GetOrNull<T>(key);
            if (value == null)
            {
                T newValue = valueFactory();
                cacheProvider.Add(key, newValue, expires);
                return newValue;
            }

            return value.Value;
        }
    }
}
