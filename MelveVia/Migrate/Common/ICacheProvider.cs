/*
 * Provides a keyed cache. The struct lookup returns a nullable value, and Add takes either an
 * absolute DateTime or a TimeSpan with an optional refresh-on-access flag.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public interface ICacheProvider
    {
        T Get<T>(string key) where T : class;
        T? GetOrNull<T>(string key) where T : struct;
        void Add(string key, object value, DateTime expires);
        void Add(string key, object value, TimeSpan expiresIn, bool refreshExpirationTimeOnAccess = false);
        void Remove(string key);
    }
}
