namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Common.Database;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.Core.Interfaces;

    /// <summary>
    ///     This keeps a backup on disk of a dictionary in C# which keeps us from bloating up the heap and GC too much.
    /// </summary>
    public class GenericSqliteBackedDictionary<TDb, TValue> : IGenericSqliteBackedDictionary<TValue>
        where TDb : IInternalBinaryValue, new()
    {
        /// <summary>
        ///     The _cache.
        /// </summary>
        private readonly Dictionary<string, TValue> _cache;

        /// <summary>
        ///     The _user id.
        /// </summary>
        protected readonly string _userId;

        /// <summary>
        ///     The _db access.
        /// </summary>
        protected readonly IDbAccess _dbAccess;

        /// <summary>
        ///     The _forced no cache.
        /// </summary>
        private readonly bool _forcedNoCache;

        /// <summary>
        ///     The lock.
        /// </summary>
        private readonly object @lock = new object();

        /// <summary>
        ///     The _should cache.
        /// </summary>
        private bool _shouldCache = true;

        /// <summary>
        ///     The cache max size.
        /// </summary>
        private int _cacheMaxSize = 100;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GenericSqliteBackedDictionary{TDb,TValue}" /> class.
        /// </summary>
        /// <param name="config">
        ///     The config.
        /// </param>
        /// <param name="userId">
        ///     The user id. Can be a unique namespace.
        /// </param>
        /// <param name="name">
        ///     The name.
        /// </param>
        /// <param name="caseInsensitive">
        ///     Setting this to true will force the dictionary to be not case sensitive for keys.
        /// </param>
        /// <param name="dbAccessCreator">
        ///     The db Access Creator.
        /// </param>
        public GenericSqliteBackedDictionary(
            Configuration config,
            string userId,
            string name,
            bool caseInsensitive = false,
            IDbAccessCreator dbAccessCreator = null)
            : this(GetDBAccess(config, userId, name, caseInsensitive, dbAccessCreator), StringUtil.SHA1(userId + name), caseInsensitive, string.IsNullOrEmpty(userId))
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GenericSqliteBackedDictionary{TDb,TValue}" /> class.
        /// </summary>
        /// <param name="config">
        ///     The config.
        /// </param>
        /// <param name="name">
        ///     The name.
        /// </param>
        /// <param name="caseInsensitive">
        ///     The case insensitive.
        /// </param>
        public GenericSqliteBackedDictionary(
                Configuration config,
                string name,
                bool caseInsensitive = false)
            : this(config, null, name, caseInsensitive)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GenericSqliteBackedDictionary{TDb,TValue}" /> class.
        /// </summary>
        /// <param name="dbAccess">
        ///     The db Access.
        /// </param>
        /// <param name="cacheKeyId">
        ///     The cache Key Id.
        /// </param>
        /// <param name="caseInsensitive">
        ///     The case Insensitive.
        /// </param>
        /// <param name="forceNoCache">
        ///     The force No Cache.
        /// </param>
        protected GenericSqliteBackedDictionary(IDbAccess dbAccess, string cacheKeyId, bool caseInsensitive, bool forceNoCache = false)
        {
            // The store is mandatory; every path that misses the cache or runs uncached goes
            // straight to it.
            ThrowIf.Argument.IsNull(dbAccess, "dbAccess");

            // The comparer chosen here governs cache lookups only; the store gets its own case
            // setting when it is built.
            this._cache = caseInsensitive
                             ? new Dictionary<string, TValue>(StringComparer.OrdinalIgnoreCase)
                             : new Dictionary<string, TValue>();
            // Set through CacheSize first so the cache is turned off, then pin the flag; the order
            // matters because the setter throws once the flag is true.
            if (forceNoCache)
            {
                this.CacheSize = 0;
                this._forcedNoCache = true;
            }

            // Stored as the user id on every entry written, so all rows of this dictionary carry
            // the same hashed namespace.
            this._userId = cacheKeyId;
            this._dbAccess = dbAccess;
        }

        /// <summary>
        ///     Gets or sets the value in the dictionary with the associated key.
        /// </summary>
        /// <param name="key">
        ///     The key of the value to get or set.
        /// </param>
        /// <returns>
        ///     The value of the key.
        /// </returns>
        public TValue this[string key]
        {
            // A missing key throws KeyNotFoundException rather than returning a default value.
            get => this.GetValue(key);
            // Indexer assignment is an upsert: an existing key in the cache is overwritten, and
            // uncached writes are saved with overwrite on.
            set => this.Add(key, value);
        }

        /// <summary>
        ///     The get value.
        /// </summary>
        /// <param name="key">
        ///     The key.
        /// </param>
        /// <returns>
        ///     The value of the key.
        /// </returns>
        /// <exception cref="KeyNotFoundException">
        ///     Value by key was not found.
        /// </exception>
        private TValue GetValue(string key)
        {
            if (this.TryGetValue(key, out TValue value))
            {
                return value;
            }

            throw new KeyNotFoundException();
        }

        /// <summary>
        ///     Gets a collection of keys in the dictionary.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                HashSet<string> keys = new HashSet<string>();
                // Stored keys are gathered first; a HashSet folds in any key that is both in the
                // store and still in the cache.
                foreach (string key in this._dbAccess.GetAllEntries().Select(entry => entry.Id))
                {
                    keys.Add(key);
                }

                // Each call reads the whole store, so Count and Keys cost a full scan when caching
                // is on.
                if (this._shouldCache)
                {
                    lock (this.@lock)
                    {
                        foreach (string key in this._cache.Keys)
                        {
                            keys.Add(key);
                        }
                    }
                }
                return keys;
            }
        }

        /// <summary>
        ///     Gets a collection of values in the dictionary.
        /// </summary>
        public ICollection<TValue> Values => new List<TValue>(this.ValuesEnumerable);

        /// <summary>
        ///     Gets a read-only collection of the values in the dictionary.
        /// </summary>
        public IEnumerable<TValue> ValuesEnumerable
        {
            get
            {
                // Cached values come first, then stored ones, skipping stored ids still in the
                // cache so the newer cached value wins.
                if (this._shouldCache)
                {
                    lock (this.@lock)
                    {
                        foreach (KeyValuePair<string, TValue> pair in this._cache)
                        {
                            // The lock is held across yield, so a caller that stops midway in this
                            // loop keeps other threads waiting until the enumerator is disposed.
                            yield return pair.Value;
                        }
                    }
                }

                foreach (TDb entry in this._dbAccess.GetObjectsDeferred<TDb>())
                {
                    // This check runs outside the lock.
                    if (this._shouldCache && this._cache.ContainsKey(entry.Id))
                    {
                        continue;
                    }

                    yield return ToValue(entry.Value);
                }
            }
        }

        /// <summary>
        ///     Gets the number of entries in the dictionary.
        /// </summary>
        public int Count
        {
            get
            {
                // With caching on, a key in both cache and store must be counted once, so the
                // merged key set is used instead of the store's own count.
                return this._shouldCache ? this.Keys.Count : this._dbAccess.Count(null);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the dictionary is read-only.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        ///     Gets or sets the cache size.
        /// </summary>
        public int CacheSize
        {
            get
            {
                return this._cacheMaxSize;
            }

            set
            {
                // A dictionary built without a user id can never get a cache back.
                if (this._forcedNoCache)
                {
                    throw new ArgumentException("Attempting to use a cache size on a cache that has been forced to not store data in RAM.");
                }

                lock (this.@lock)
                {
                    this._cacheMaxSize = value;
                    // Zero or a negative size turns caching off; entries still in RAM are written
                    // to the store and later writes then go straight to the store.
                    if (this._cacheMaxSize <= 0 && this._cache.Count > 0)
                    {
                        this.CheckCacheSpillover();
                    }

                    this._shouldCache = this._cacheMaxSize > 0;
                }
            }
        }

        /// <summary>
        ///     The get d b.
        /// </summary>
        /// <param name="config">
        ///     The config.
        /// </param>
        /// <param name="userId">
        ///     The user id.
        /// </param>
        /// <param name="name">
        ///     The name.
        /// </param>
        /// <param name="caseInsensitive">
        ///     The case insensitive.
        /// </param>
        /// <param name="dbAccessCreator">
        ///     The db access creator.
        /// </param>
        /// <returns>
        ///     The <see cref="IDbAccess" />.
        /// </returns>
        private static IDbAccess GetDBAccess(Configuration config, string userId, string name, bool caseInsensitive, IDbAccessCreator dbAccessCreator)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));
            ThrowIf.Argument.IsEmpty(name, nameof(name));

            // Hashing keeps the store name fixed-length and free of path characters whatever
            // userId and name hold; a null userId concatenates as empty.
            string cacheKeyId = StringUtil.SHA1(userId + name);

            return dbAccessCreator == null
                           ? DbAccessFactory.Create(config, typeof(TDb), cacheKeyId, true, false, caseInsensitive)
                           : dbAccessCreator.Create(config, typeof(TDb), cacheKeyId, true, false, caseInsensitive);
        }

        /// <summary>
        ///     Adds the value with the key.
        /// </summary>
        /// <param name="key">
        ///     The key of the value to add.
        /// </param>
        /// <param name="value">
        ///     The value of the key to add.
        /// </param>
        public void Add(string key, TValue value)
        {
            ThrowIf.Argument.IsNull(key, "key");

            if (this._shouldCache)
            {
                lock (this.@lock)
                {
                    // Spill before inserting, so the cache never grows past the maximum; with max
                    // 100 the 100th entry stays in RAM and the 101st write flushes all 100 first.
                    this.CheckCacheSpillover();
                    // If the key was just flushed, the new value sits in the cache and shadows the
                    // stored row until the next spill.
                    this._cache[key] = value;
                }
            }
            else
            {
                TDb entry = new TDb { UserId = this._userId, Id = key, Value = value };
                this._dbAccess.Save(entry, true);
            }
        }

        /// <summary>
        ///     Adds the value with the key from the kvp.
        /// </summary>
        /// <param name="item">
        ///     The kvp.
        /// </param>
        public void Add(KeyValuePair<string, TValue> item)
        {
            ThrowIf.Argument.IsNull(item, "item");

            this.Add(item.Key, item.Value);
        }

        /// <summary>
        ///     The add.
        /// </summary>
        /// <param name="key">
        ///     The key.
        /// </param>
        public void Add(string key)
        {
            this.Add(key, default(TValue));
        }

        /// <summary>
        ///     The check cache spillover.
        /// </summary>
        private void CheckCacheSpillover()
        {
            // Everything is flushed at once, not just the oldest entry, which trades one big bulk
            // write for fewer writes.
            if (this._cache.Count >= this._cacheMaxSize)
            {
                List<Dictionary<string, object>> dbObjects = new List<Dictionary<string, object>>(this._cache.Count);
                foreach (KeyValuePair<string, TValue> pair in this._cache)
                {
                    TDb entry = new TDb { UserId = this._userId, Id = pair.Key, Value = pair.Value };
                    dbObjects.Add(entry.AsDictionary());
                }

                // The cache is cleared only after the bulk insert returns, so a failing insert
                // leaves the entries in memory.
                this._dbAccess.BulkInsert(dbObjects);
                this._cache.Clear();
            }
        }

        /// <summary>
        ///     Clears the dictionary from any and all data.
        /// </summary>
        public void Clear()
        {
            if (this._shouldCache)
            {
                lock (this.@lock)
                {
                    this._cache.Clear();
                }
            }

            // The store is rebuilt rather than emptied row by row.
            this._dbAccess.Recreate();
        }

        /// <summary>
        ///     Checks to see if kvp is in the dictionary.
        /// </summary>
        /// <param name="item">
        ///     The kvp to check for.
        /// </param>
        /// <returns>
        ///     True if entry exists.
        /// </returns>
        public bool Contains(KeyValuePair<string, TValue> item)
        {
            ThrowIf.Argument.IsNull(item, "item");

            return this.ContainsKey(item.Key);
        }

        /// <summary>
        ///     Checks to see if key exists in the dictionary.
        /// </summary>
        /// <param name="key">
        ///     The key to check for.
        /// </param>
        /// <returns>
        ///     True if key exists.
        /// </returns>
        public bool ContainsKey(string key)
        {
            ThrowIf.Argument.IsNull(key, "key");

            lock (this.@lock)
            {
                // A cache hit skips the store; a miss costs a store lookup even when caching is
                // on.
                if (this._shouldCache && this._cache.ContainsKey(key))
                {
                    return true;
                }
            }

            TDb entry = new TDb { UserId = this._userId, Id = key };
            return this._dbAccess.Exists(entry);
        }

        /// <summary>
        ///     Removes a key from the dictionary.
        /// </summary>
        /// <param name="key">
        ///     The key to remove.
        /// </param>
        /// <returns>
        ///     True if remove completed.
        /// </returns>
        public bool Remove(string key)
        {
            ThrowIf.Argument.IsNull(key, "key");

            bool removed = false;

            if (this._shouldCache)
            {
                lock (this.@lock)
                {
                    if (this._cache.Remove(key))
                    {
                        removed = true;
                    }
                }
            }

            // Non-short-circuit OR so the stored copy is deleted even when the cache already held
            // the key; the result is true if either held it.
            return removed | this._dbAccess.Delete(key);
        }

        /// <summary>
        ///     Removes a key from the dictionary.
        /// </summary>
        /// <param name="item">
        ///     The kvp to remove.
        /// </param>
        /// <returns>
        ///     True if remove completed.
        /// </returns>
        public bool Remove(KeyValuePair<string, TValue> item)
        {
            ThrowIf.Argument.IsNull(item, "item");

            return this.Remove(item.Key);
        }

        /// <summary>
        ///     A stored value as TValue: the store keeps values as JSON, which reads back untyped (a JSON
        ///     array or object) where TValue is not a plain value.
        /// </summary>
        private static TValue ToValue(object stored) =>
            stored is Newtonsoft.Json.Linq.JToken token ? token.ToObject<TValue>() : (TValue)stored;

        /// <summary>
        ///     Gets a value from a key.
        /// </summary>
        /// <param name="key">
        ///     The key to retrieve value for.
        /// </param>
        /// <param name="value">
        ///     The value as out param.
        /// </param>
        /// <returns>
        ///     True if key entry was found.
        /// </returns>
        public bool TryGetValue(string key, out TValue value)
        {
            ThrowIf.Argument.IsNull(key, "key");

            lock (this.@lock)
            {
                // The cache is checked first because it may hold a newer value than a spilled row
                // with the same key.
                if (this._shouldCache && this._cache.TryGetValue(key, out value))
                {
                    return true;
                }
            }

            TDb entry = new TDb { UserId = this._userId };
            if (this._dbAccess.Load(entry, key))
            {
                value = ToValue(entry.Value);
                return true;
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        ///     The get enumerator.
        /// </summary>
        /// <returns>
        ///     The <see cref="IEnumerator" />.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.EnumeratePairs().GetEnumerator();
        }

        /// <summary>
        ///     The get enumerator.
        /// </summary>
        /// <returns>
        ///     The <see cref="IEnumerator" />.
        /// </returns>
        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
        {
            return this.EnumeratePairs().GetEnumerator();
        }

        /// <summary>
        ///     The enumerate pairs.
        /// </summary>
        /// <returns>
        ///     The <see cref="IEnumerable" />.
        /// </returns>
        private IEnumerable<KeyValuePair<string, TValue>> EnumeratePairs()
        {
            if (this._shouldCache)
            {
                lock (this.@lock)
                {
                    foreach (KeyValuePair<string, TValue> pair in this._cache)
                    {
                        yield return pair;
                    }
                }
            }

            foreach (TDb entry in this._dbAccess.GetObjectsDeferred<TDb>())
            {
                // Skip stored ids already yielded from the cache so each key appears once.
                if (this._shouldCache && this._cache.ContainsKey(entry.Id))
                {
                    ////Has already been yielded.
                    continue;
                }

                yield return new KeyValuePair<string, TValue>(entry.Id, ToValue(entry.Value));
            }
        }

        /// <summary>
        ///     The copy to.
        /// </summary>
        /// <param name="array">
        ///     The array.
        /// </param>
        /// <param name="arrayIndex">
        ///     The array index.
        /// </param>
        public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex)
        {
            ThrowIf.Argument.IsNull(array, "array");
            // An empty array always fails this range check, even for an empty dictionary.
            ThrowIf.Argument.IsOutOfRange(arrayIndex, 0, array.Length - 1, "arrayIndex");

            // Count and the later enumeration are separate reads, so the size check only holds if
            // nothing writes in between.
            if (this.Count > array.Length - arrayIndex)
            {
                throw new ArgumentException("arrayTooBigForDictionary");
            }

            foreach (KeyValuePair<string, TValue> keyValuePair in this)
            {
                array[arrayIndex] = keyValuePair;
                ++arrayIndex;
            }
        }

        /// <summary>
        ///     Deletes the backing file.
        /// </summary>
        public void Dispose()
        {
            // Disposing discards all data on disk; anything meant to survive must be read out
            // beforehand.
            this._dbAccess.DeleteBackingFile();
        }
    }
}
