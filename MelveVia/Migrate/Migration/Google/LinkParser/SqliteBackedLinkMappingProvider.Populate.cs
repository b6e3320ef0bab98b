using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

namespace MelveVia.Migrate.Migration.Google.LinkParser {

    // The filling half of the Drive link mapping cache. The constructor calls it under the cache
    // mutex.
    public sealed partial class SqliteBackedLinkMappingProvider {
        private const int ChannelCapacity = 10_000;

        /// <summary>
        /// Streams the domain's document mappings from the mapping repository (the factory's, or
        /// the PostgreSQL one of the configuration) into the two caches at once: source id to
        /// mapping, and the set of destination ids. Each cache is written by its own task from a
        /// bounded channel; a writer that fails cancels the reading. Repeated ids keep the first
        /// mapping.
        /// </summary>
        private void PopulateCacheTables(Configuration config, Func<IInternalDocumentMappingRepository>? repositoryFactory, string domain) {
            var repository = repositoryFactory != null
                ? repositoryFactory()
                : new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(config.SqlConnectionString, domain);

            var options = new BoundedChannelOptions(ChannelCapacity) { SingleReader = true, SingleWriter = true };
            var sources = System.Threading.Channels.Channel.CreateBounded<DocumentMappingEntry>(options);
            var destinations = System.Threading.Channels.Channel.CreateBounded<DocumentMappingEntry>(options);
            using var cts = new CancellationTokenSource();

            var sourcesTask = StartBackgroundFlushTask(() => m_sourcesCache.PopulateOnce(
                StreamChannelPairs(sources.Reader, entry => new KeyValuePair<string, DocumentMappingEntry>(entry.SourceId, entry))), cts);
            var destinationsTask = StartBackgroundFlushTask(() => m_destinationsCache.PopulateOnce(
                StreamChannelPairs(destinations.Reader, entry => new KeyValuePair<string, bool>(entry.DestinationId, true))), cts);

            var seenSources = new HashSet<string>(StringComparer.Ordinal);
            var seenDestinations = new HashSet<string>(StringComparer.Ordinal);
            var count = 0;
            try {
                foreach (var mapping in repository.GetDocumentMappingsStreamed()) {
                    cts.Token.ThrowIfCancellationRequested();
                    if (mapping == null) {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(mapping.SourceId) && seenSources.Add(mapping.SourceId)) {
                        sources.Writer.WriteAsync(mapping, cts.Token).AsTask().GetAwaiter().GetResult();
                        count++;
                    }
                    if (!string.IsNullOrEmpty(mapping.DestinationId) && seenDestinations.Add(mapping.DestinationId)) {
                        destinations.Writer.WriteAsync(mapping, cts.Token).AsTask().GetAwaiter().GetResult();
                    }
                }
            } catch (OperationCanceledException) {
                // A writer failed; its exception is rethrown by the wait below.
            } finally {
                sources.Writer.TryComplete();
                destinations.Writer.TryComplete();
            }

            Task.WaitAll(sourcesTask, destinationsTask);
            s_logger.Info("Link mapping cache populated for domain {Domain}; {Count} mappings", domain, count);
        }
    }
}
