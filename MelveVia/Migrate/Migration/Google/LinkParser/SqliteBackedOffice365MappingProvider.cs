using System.Diagnostics;
using System.Threading.Channels;
 using MelveVia.Migrate.Migration.Core;
 using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Sqlite-backed Office 365 link mapping provider. On first use per domain, populates the sqlite
/// tables from the document mapping repository. Subsequent runs reuse the populated cache.
/// </summary>
public sealed partial class SqliteBackedOffice365MappingProvider : ILinkMappingProvider
{
    private static readonly Logger log = LogManager.GetLogger("SqliteBackedOffice365MappingProvider");

    private readonly SqliteBulkBackedDictionary<DocumentMappingEntry> forwardSqlite;
    private readonly SqliteBulkBackedDictionary<DocumentMappingEntry> reverseSqlite;
    private readonly SqliteBulkBackedDictionary<bool> destinationSqlite;
    private readonly BloomFilter<string> destinationBloom;
    private readonly BoundedLru<string, DocumentMappingEntry> lookupCache;
    private readonly int forwardCount;

    /// <summary>Initializes a new instance of the <see cref="SqliteBackedOffice365MappingProvider"/> class.</summary>
    public SqliteBackedOffice365MappingProvider(
        Configuration config,
        string domain,
        Func<IInternalDocumentMappingRepository>? repositoryFactory = null)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        ThrowIf.Argument.IsEmpty(domain, nameof(domain));

        this.forwardSqlite = new SqliteBulkBackedDictionary<DocumentMappingEntry>(
            config,
            LinkMapNames.GetOffice365ByPathLinkMapName(domain),
            false);
        this.reverseSqlite = new SqliteBulkBackedDictionary<DocumentMappingEntry>(
            config,
            LinkMapNames.GetOffice365ByGuidLinkMapName(domain),
            false);
        this.destinationSqlite = new SqliteBulkBackedDictionary<bool>(
            config,
            LinkMapNames.GetOffice365ReverseLinkMapName(domain),
            false);

        // The stopwatch covers only the wait for the cross-process mutex, so the warning reports
        // contention rather than population time.
        var sw = Stopwatch.StartNew();
        MutexLocker.LockAndExecute(
            () =>
            {
                sw.Stop();
                if (sw.ElapsedMilliseconds > 1000)
                {
                    log.Warn("O365 link mapping cache mutex wait {Ms}ms for domain {Domain}", sw.ElapsedMilliseconds, domain);
                }

                // All three tables must be populated to reuse the cache; if any one is missing,
                // all three are rebuilt so they stay consistent with each other.
                if (this.forwardSqlite.IsPopulated
                    && this.reverseSqlite.IsPopulated
                    && this.destinationSqlite.IsPopulated)
                {
                    log.Info("O365 link mapping cache reused for domain {Domain}; {Count} mappings", domain, this.forwardSqlite.Count);
                    return;
                }

                log.Info("Populating O365 link mapping cache for domain {Domain}", domain);
                // Invalidating before repopulating discards partial data left by a run that
                // stopped midway.
                this.forwardSqlite.Invalidate();
                this.reverseSqlite.Invalidate();
                this.destinationSqlite.Invalidate();
                this.PopulateStreamingPipelined(config, repositoryFactory, domain);
            },
            $"Global\\Fabrikam-Office365LinkMappingCacheMutex-{config.ApplicationName}-{domain}",
            -1);

        // The count is read once after population, so Count never touches sqlite.
        this.forwardCount = this.forwardSqlite.Count;

        // Build the destination-id Bloom filter from the persisted set, sized for ~1.5x destination count.
        var bloomCapacity = Math.Max((long)(this.destinationSqlite.Count * 1.5), 1000);
        this.destinationBloom = BloomFilter<string>.ForStrings(bloomCapacity, 0.01);
        foreach (var entry in this.destinationSqlite)
        {
            // Every persisted destination id goes into the filter, so a negative from MightContain
            // is final and only positives need a sqlite lookup.
            this.destinationBloom.Add(entry.Key);
        }

        // BoundedLru prevents unbounded growth.
        this.lookupCache = new BoundedLru<string, DocumentMappingEntry>(25000);
    }

    /// <inheritdoc/>
    public int Count => this.forwardCount;

    /// <inheritdoc/>
    public bool TryGetMapping(string sourceKey, out DocumentMappingEntry? mapping) =>
        this.TryGetMappingCore(sourceKey, out mapping);

    /// <summary>
    /// Returns true only for ids present in the destination table; the Bloom filter only skips
    /// lookups that would miss anyway.
    /// </summary>
    public bool IsDestinationId(string fileId)
    {
        if (string.IsNullOrEmpty(fileId))
        {
            return false;
        }

        if (!this.destinationBloom.MightContain(fileId))
        {
            return false;
        }

        return this.destinationSqlite.TryGetValue(fileId, out _);
    }

    private bool TryGetMappingCore(string sourceKey, out DocumentMappingEntry? mapping)
    {
        if (string.IsNullOrEmpty(sourceKey))
        {
            mapping = null;
            return false;
        }

        // Misses are cached as null too, so a repeated unknown key returns false without querying
        // sqlite again.
        if (this.lookupCache.TryGet(sourceKey, out var cached))
        {
            mapping = cached;
            return cached is not null;
        }

        // The lookup by GUID runs first; path keys are stored hashed, so the forward table is
        // queried with the SHA-256 hex of the key.
        if (this.reverseSqlite.TryGetValue(sourceKey, out var byGuid))
        {
            this.lookupCache.Set(sourceKey, byGuid);
            mapping = byGuid;
            return true;
        }

        if (this.forwardSqlite.TryGetValue(Sha256Hex(sourceKey), out var byPath))
        {
            this.lookupCache.Set(sourceKey, byPath);
            mapping = byPath;
            return true;
        }

        // The miss is recorded only after both tables have been checked.
        this.lookupCache.Set(sourceKey, null);
        mapping = null;
        return false;
    }

    private static string Sha256Hex(string value) => StringUtil.SHA256Hex(value);

    /// <summary>
    /// Parses a value as a hyphenated GUID and returns its canonical lower-case form; empty GUIDs are rejected.
    /// </summary>
    private static bool TryLowerCanonicalGuid(string? value, out string? canonicalGuid)
    {
        canonicalGuid = null;
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        // Only the hyphenated "D" format is accepted, and Guid.Empty is rejected; the output is
        // lower-case, so differently cased inputs give the same key.
        if (!Guid.TryParseExact(value, "D", out var guid) || guid == Guid.Empty)
        {
            return false;
        }

        canonicalGuid = guid.ToString("D");
        return true;
    }

    /// <summary>
    /// Wraps a synchronous sqlite-bulk-write lambda in a <see cref="Task.Run()"/> that
    /// cancels the channel reader if the writer throws.
    /// </summary>
    private static Task StartSqliteWriteTask(Action writeAction, CancellationTokenSource cts) =>
        Task.Run(() =>
        {
            try
            {
                writeAction();
            }
            catch
            {
                // Cancelling lets the producer and channel reader stop instead of blocking on a
                // consumer that is gone; the rethrow keeps the original exception on the task.
                cts.Cancel();
                throw;
            }
        });

    /// <summary>
    /// Wraps a channel reader into a blocking <see cref="IEnumerable{T}"/> so it can be passed to
    /// the synchronous sqlite-bulk-write lambda. Each lambda iteration blocks on <see cref="ChannelReader{T}.WaitToReadAsync"/>
    /// and returns one item as it becomes available — preserving producer/consumer overlap.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, T>> DrainChannel<T>(ChannelReader<KeyValuePair<string, T>> reader)
    {
        // Blocks until data arrives or the channel is completed; it returns false only after
        // completion with nothing left, which ends the enumeration.
        while (reader.WaitToReadAsync().AsTask().GetAwaiter().GetResult())
        {
            while (reader.TryRead(out var item))
            {
                yield return item;
            }
        }
    }
}

/// <summary>
/// Represents a decomposed URL from a document link.
/// </summary>
/// <param name="RawMatch">The original matched URL text.</param>
/// <param name="TrimmedUrl">The URL with trailing directive characters stripped.</param>
/// <param name="SourceKey">The lookup key to check against the mapping provider.</param>
public readonly record struct UrlMatch(string RawMatch, string TrimmedUrl, string SourceKey);
