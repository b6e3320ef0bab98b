using System.Threading.Channels;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

// The filling half of the Office 365 link mapping cache. The constructor calls it under the cache
// mutex; it fills what the lookups in TryGetMappingCore read: by the lower-case GUID of the source
// document, then by the SHA-256 of its original location.
public sealed partial class SqliteBackedOffice365MappingProvider
{
    private const int ChannelCapacity = 10_000;

    /// <summary>
    /// Streams the domain's Office 365 mapping rows into the three caches at once, each written by
    /// its own task from a bounded channel: GUID to mapping, hashed path to mapping, and the set of
    /// destination ids. A writer that fails cancels the reading. Repeated keys keep the first row.
    /// </summary>
    private void PopulateStreamingPipelined(Configuration config, Func<IInternalDocumentMappingRepository>? repositoryFactory, string domain)
    {
        var repository = repositoryFactory != null
            ? repositoryFactory()
            : new RepositoryFactoryPostgre().BuildIInternalDocumentMappingRepository(config.SqlConnectionString, domain);

        var options = new BoundedChannelOptions(ChannelCapacity) { SingleReader = true, SingleWriter = true };
        var byGuid = System.Threading.Channels.Channel.CreateBounded<KeyValuePair<string, DocumentMappingEntry>>(options);
        var byPath = System.Threading.Channels.Channel.CreateBounded<KeyValuePair<string, DocumentMappingEntry>>(options);
        var destinations = System.Threading.Channels.Channel.CreateBounded<KeyValuePair<string, bool>>(options);
        using var cts = new CancellationTokenSource();

        var tasks = new[]
        {
            StartSqliteWriteTask(() => this.reverseSqlite.PopulateOnce(DrainChannel(byGuid.Reader)), cts),
            StartSqliteWriteTask(() => this.forwardSqlite.PopulateOnce(DrainChannel(byPath.Reader)), cts),
            StartSqliteWriteTask(() => this.destinationSqlite.PopulateOnce(DrainChannel(destinations.Reader)), cts),
        };

        var seenGuids = new HashSet<string>(StringComparer.Ordinal);
        var seenPaths = new HashSet<string>(StringComparer.Ordinal);
        var seenDestinations = new HashSet<string>(StringComparer.Ordinal);
        var rows = 0;
        try
        {
            foreach (var row in repository.GetOffice365MappingRowsStreamed())
            {
                cts.Token.ThrowIfCancellationRequested();
                if (row == null || string.IsNullOrEmpty(row.DestinationId))
                {
                    continue;
                }

                var entry = new DocumentMappingEntry
                {
                    SourceId = row.SourceId ?? string.Empty,
                    DestinationId = row.DestinationId,
                    MimeType = row.MimeType ?? string.Empty
                };
                if (TryLowerCanonicalGuid(row.SourceId, out var guid) && seenGuids.Add(guid!))
                {
                    Write(byGuid.Writer, new KeyValuePair<string, DocumentMappingEntry>(guid!, entry), cts.Token);
                }

                if (!string.IsNullOrEmpty(row.OriginalLocation))
                {
                    var pathKey = Sha256Hex(row.OriginalLocation);
                    if (seenPaths.Add(pathKey))
                    {
                        Write(byPath.Writer, new KeyValuePair<string, DocumentMappingEntry>(pathKey, entry), cts.Token);
                    }
                }

                if (seenDestinations.Add(row.DestinationId))
                {
                    Write(destinations.Writer, new KeyValuePair<string, bool>(row.DestinationId, true), cts.Token);
                }

                rows++;
            }
        }
        catch (OperationCanceledException)
        {
            // A writer failed; its exception is rethrown by the wait below.
        }
        finally
        {
            byGuid.Writer.TryComplete();
            byPath.Writer.TryComplete();
            destinations.Writer.TryComplete();
        }

        Task.WaitAll(tasks);
        log.Info("O365 link mapping cache populated for domain {Domain}; {Rows} rows", domain, rows);
    }

    private static void Write<T>(ChannelWriter<T> writer, T item, CancellationToken token) =>
        writer.WriteAsync(item, token).AsTask().GetAwaiter().GetResult();
}
