using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Npgsql;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Caches thread-safe <see cref="NpgsqlDataSource"/> instances keyed by the connection string.
    /// Prefer <see cref="NpgsqlDataSource"/>s over direct <see cref="NpgsqlConnection"/>
    /// usage — the <c>NpgsqlDataSource</c> creates the expensive <see cref="NpgsqlConnector"/>
    /// objects and manages their pooling centrally.
    /// </summary>
    public static class NpgsqlDataSourceCache
    {
        /// <summary>
        /// Lazy makes sure each data source is built at most once per key, even when GetOrAdd runs
        /// its factory twice under a race.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<NpgsqlDataSource>> cache =
            new ConcurrentDictionary<string, Lazy<NpgsqlDataSource>>();

        /// <summary>
        /// Returns a thread-safe <see cref="NpgsqlDataSource"/> for the supplied connection string.
        /// This is the preferred way to obtain connections. The returned data source should
        /// NOT be disposed by callers — it is managed by the cache.
        /// </summary>
        public static NpgsqlDataSource GetDataSource(string connectionString)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            string normalizedConnectionString = NormalizeConnectionString(connectionString);
            // The normalized string serves as both the cache key and the connection string.
            return GetOrCreateDataSource(normalizedConnectionString, normalizedConnectionString, null);
        }

        /// <summary>
        /// Returns a data source for the connection string that maps <typeparamref name="T"/> onto
        /// the PostgreSQL composite type named after it (snake case, e.g. FailedItemRetryPostge is
        /// failed_item_retry_postge), so arrays of it can be sent as parameters. It is cached apart
        /// from the plain one, under the bucket and the type.
        /// </summary>
        public static NpgsqlDataSource GetDataSource<T>(string connectionString, string bucket)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(bucket, nameof(bucket));
            string normalizedConnectionString = NormalizeConnectionString(connectionString);
            return GetOrCreateDataSource(normalizedConnectionString + "|" + bucket + "|" + typeof(T).FullName,
                normalizedConnectionString, builder => builder.MapComposite<T>());
        }

        /// <summary>
        /// Disposes every cached pool for the given database so the next call builds a fresh one.
        /// </summary>
        public static void InvalidateDatabase(string connectionString, string database)
        {
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(database, nameof(database));

            // Swapping in the database and normalizing yields the same key form that GetDataSource
            // stores.
            string normalizedConnectionString = NormalizeConnectionString(new NpgsqlConnectionStringBuilder(connectionString) { Database = database }.ConnectionString);

            // Iterate over a snapshot of keys so concurrent writes from other threads
            // don't throw InvalidOperationException during enumeration.
            foreach (string key in new List<string>(cache.Keys))
            {
                // Match the standalone key, or any bucketed variant created via MapComposite<T>.
                if (key.Equals(normalizedConnectionString, StringComparison.Ordinal) ||
                    key.StartsWith(normalizedConnectionString + "|", StringComparison.Ordinal))
                {
                    // Remove and Dispose — a concurrent caller may re-add a fresh entry once we remove here.
                    DisposeAndRemove(key);
                }
            }
        }

        private static void DisposeAndRemove(string key)
        {
            // A pool that was never created has nothing to dispose.
            if (!cache.TryRemove(key, out Lazy<NpgsqlDataSource>? lazy)) return;
            if (!lazy.IsValueCreated) return;
            try
            {
                lazy.Value.Dispose();
            }
            catch (Exception)
            {
                // Swallow: we're disposing a shared pool, subsequent callers will rebuild a new one.
            }
        }

        /// <summary>
        /// Also validates the string, since the builder throws on unknown keywords.
        /// </summary>
        private static string NormalizeConnectionString(string connectionString)
        {
            // Re-serialize through the builder so keywords get canonicalized, case-normalized,
            // and default values surface — this avoids cache misses for semantically equal
            // but literally different connection strings (e.g. "User ID=foo" vs "Username=foo").
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            return builder.ConnectionString;
        }

        private static NpgsqlDataSource GetOrCreateDataSource(
            string cacheKey,
            string normalizedConnectionString,
            Action<NpgsqlDataSourceBuilder>? configureBuilder)
        {
            Lazy<NpgsqlDataSource> lazyDataSource = cache.GetOrAdd(
                cacheKey,
                _ => new Lazy<NpgsqlDataSource>(() =>
                {
                    var builder = new NpgsqlDataSourceBuilder(normalizedConnectionString);
                    // A configuring callback changes the pool, so such pools need a distinct cache
                    // key. GetDataSource passes none.
                    configureBuilder?.Invoke(builder);
                    return builder.Build();
                }, LazyThreadSafetyMode.ExecutionAndPublication));

            // If Build throws, the Lazy caches that exception and every later call for this key
            // rethrows it until the entry is removed.
            return lazyDataSource.Value;
        }
    }
}
