/*
 * Builds forward and reverse lookups of a domain's document mapping in two SQLite-backed
 * dictionaries, filling them under a named mutex unless both already report populated. After the
 * mutex section, the constructor seeds a Bloom filter from every destination key and creates a
 * 25,000-entry LRU for source lookups. TryGetMapping checks the LRU, then the forward dictionary,
 * and stores misses as null so a repeated miss skips the dictionary. IsDestinationId rejects keys
 * the Bloom filter rules out and confirms the rest in the reverse dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;

namespace MelveVia.Migrate.Migration.Google.LinkParser {

    /// <summary>
    /// Holds the source → destination document mapping of a domain in two SQLite-backed
    /// caches: one keyed by source id and one keyed by destination id.
    /// <para>
    /// The caches are populated once from the document mapping repository under a
    /// cross-process mutex and reused when they are already populated.
    /// </para>
    /// <para>
    /// A <see cref="BloomFilter{T}"/> answers negative destination-ID queries without
    /// hitting the cache, and a bounded LRU keeps recent source-ID lookups, including misses.
    /// </para>
    /// </summary>
    public sealed partial class SqliteBackedLinkMappingProvider : ILinkMappingProvider {
        private readonly SqliteBulkBackedDictionary<DocumentMappingEntry> m_sourcesCache;
        private readonly SqliteBulkBackedDictionary<bool> m_destinationsCache;
        private readonly BloomFilter<string> m_destinationBloom;
        private readonly BoundedLru<string, DocumentMappingEntry> m_recentLookupCache;
        /// <summary>
        /// Read once after population or reuse, so Count returns it without querying the forward
        /// dictionary again.
        /// </summary>
        private readonly int m_totalCount;

        public SqliteBackedLinkMappingProvider(Configuration config, string domain,
            Func<IInternalDocumentMappingRepository>? repositoryFactory = null)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));
            ThrowIf.Argument.IsEmpty(domain, nameof(domain));

            m_sourcesCache = new SqliteBulkBackedDictionary<DocumentMappingEntry>(
                config, LinkMapNames.GetForwardLinkMapName(domain));
            m_destinationsCache = new SqliteBulkBackedDictionary<bool>(
                config, LinkMapNames.GetReverseLinkMapName(domain));

            // Started before the lock call, so the elapsed time covers the wait for the mutex up
            // to the moment the callback runs.
            var sw = Stopwatch.StartNew();
            MutexLocker.LockAndExecute(() =>
            {
                sw.Stop();
                if (sw.ElapsedMilliseconds > 1000)
                {
                    s_logger.Warn("Link mapping cache mutex wait {Ms}ms for domain {Domain}", sw.ElapsedMilliseconds, domain);
                }

                // Reuse needs both tables populated; if only one is, both are invalidated and
                // rebuilt so the forward and reverse maps cannot disagree.
                if (m_sourcesCache.IsPopulated && m_destinationsCache.IsPopulated)
                {
                    s_logger.Info("Link mapping cache reused for domain {Domain}; {Count} mappings",
                        domain, m_sourcesCache.Count);
                    return;
                }

                s_logger.Info("Populating link mapping cache for domain {Domain}", domain);
                m_sourcesCache.Invalidate();
                m_destinationsCache.Invalidate();
                PopulateCacheTables(config, repositoryFactory, domain);
            }, $"{"Global\\Contoso-GoogleLinkMappingCacheMutex"}-{config.ApplicationName}-{domain}", -1);
            m_totalCount = m_sourcesCache.Count;

            // Sized at one and a half times the destination count, with a floor of 1,000 and a 1%
            // false-positive target; for example, 10,000 destinations give 15,000, while 400 give
            // 600, which is raised to 1,000.
            long bloomExpected = Math.Max((long)(m_destinationsCache.Count * 1.5), 1000);
            m_destinationBloom = BloomFilter<string>.ForStrings(bloomExpected, 0.01);
            // Seeded after the mutex section, so the filter covers whatever the reverse table
            // holds, whether freshly populated or reused.
            foreach (var kvp in m_destinationsCache) {
                m_destinationBloom.Add(kvp.Key);
            }

            m_recentLookupCache = new BoundedLru<string, DocumentMappingEntry>(25000);
        }

        /// <summary>
        /// Runs the action on the thread pool and cancels the given token source
        /// if the action fails, before rethrowing.
        /// </summary>
        private static Task StartBackgroundFlushTask(Action flushAction, CancellationTokenSource cts) {
            return Task.Run(() => {
                try {
                    flushAction();
                } catch {
                    // Cancelling the shared source lets other work watching its token stop, while
                    // the rethrow leaves the returned task faulted.
                    cts.Cancel();
                    throw;
                }
            });
        }

        #region Internal Functions

        private static IEnumerable<KeyValuePair<string, TValue>> StreamChannelPairs<TValue>(
            ChannelReader<DocumentMappingEntry> reader,
            Func<DocumentMappingEntry, KeyValuePair<string, TValue>> keySelector)
        {
            // Blocks the calling thread until an item arrives or the channel completes; the outer
            // loop ends once the writer has completed and every buffered item has been read.
            while (reader.WaitToReadAsync().AsTask().GetAwaiter().GetResult()) {
                // Drains everything already buffered before waiting again, and because this is an
                // iterator, reading only happens as the consumer pulls.
                while (reader.TryRead(out DocumentMappingEntry? mapping)) {
                    yield return keySelector(mapping);
                }
            }
        }

        #endregion Internal Functions

        #region ILinkMappingProvider

        private static readonly NLog.Logger s_logger = NLog.LogManager.GetLogger("SqliteBackedLinkMappingProvider");

        public int Count => m_totalCount;

        /// <inheritdoc/>
        public bool TryGetMapping(string sourceFileId, out DocumentMappingEntry mapping) {
            return TryGetMappingCore(sourceFileId, out mapping);
        }

        private bool TryGetMappingCore(string sourceFileId, out DocumentMappingEntry mapping) {
            // Null or empty ids return false without touching the LRU or the dictionary.
            if (string.IsNullOrEmpty(sourceFileId)) {
                mapping = null!;
                return false;
            }
            // A cached null records an earlier miss, so this returns false with a null mapping.
            if (m_recentLookupCache.TryGet(sourceFileId, out DocumentMappingEntry? cached)) {
                mapping = cached!;
                return cached != null;
            }
            if (m_sourcesCache.TryGetValue(sourceFileId, out DocumentMappingEntry value)) {
                m_recentLookupCache.Set(sourceFileId, value);
                mapping = value;
                return true;
            }
            // Caches the miss as null so a repeated lookup of an unknown id stops at the LRU.
            m_recentLookupCache.Set(sourceFileId, null);
            mapping = null!;
            return false;
        }

        /// <inheritdoc/>
        public bool IsDestinationId(string fileId) {
            if (string.IsNullOrEmpty(fileId)) {
                return false;
            }
            // A Bloom filter has no false negatives, so a false result here is final; a true
            // result may be a false positive and is confirmed in the reverse dictionary.
            if (!m_destinationBloom.MightContain(fileId)) {
                return false;
            }
            return m_destinationsCache.TryGetValue(fileId, out _);
        }

        #endregion ILinkMappingProvider

    }

}
