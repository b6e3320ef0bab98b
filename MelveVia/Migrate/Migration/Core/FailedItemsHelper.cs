/*
 * Keeps one process-wide set of item ids to retry, read from a user's tab-separated
 * "_Attempted.csv" file, and tells callers whether an item should be migrated. Until a load
 * succeeds, ShouldMigrateFile allows every item. After a load, it allows only ids in the set. Load
 * keeps rows whose detailed type equals the message type and whose user id matches
 * case-insensitively, and it throws if none match. The state is static and shared by all callers,
 * and Clear resets it.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Exceptions;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;

namespace MelveVia.Migrate.Migration.Core;

public static class FailedItemsHelper
{
    private static readonly Logger _logger = LogManager.GetLogger("FailedItemsHelper");

    /// <summary>
    /// _loaded switches ShouldMigrateFile from allow-all to set membership. It is set only after at
    /// least one id has been loaded.
    /// </summary>
    private static bool _loaded = false;
    private static readonly ConcurrentHashSet<string> _failedItems = new();

    public static void Load(string importUserId, MessageType messageType, Configuration configuration,
        string directoryPath = null)
    {
        ThrowIf.Argument.IsEmpty(importUserId, nameof(importUserId));

        if (string.IsNullOrEmpty(directoryPath))
        {
            // Find in the standard location
            directoryPath = configuration.StorageContext.GetDomainFailedItemFileFolder(configuration.ImportDomain);
        }

        // Load the failed items from the CSV
        var filePath = Path.Combine(directoryPath,
            $"{StringUtil.SanitiseUserId(importUserId)}_Attempted.csv");
        // A missing file leaves _loaded false, so every item stays allowed.
        if (!File.Exists(filePath))
        {
            _logger.Debug("Failed items file doesn't exist: {FilePath} for user {UserId}", filePath, importUserId);
            return;
        }

        MutexLocker.LockAndExecute(() =>
        {
            // The flag is tested inside the mutex. Once one load succeeds, later calls for any
            // user or type return without reading their file until Clear runs.
            if (_loaded)
            {
                return;
            }

            try
            {
                // Tab-delimited, with missing fields and header mismatches tolerated rather than
                // raising errors.
                var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = "\t", MissingFieldFound = null, HeaderValidated = null,
                };

                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                using var csv = new CsvReader(new StreamReader(stream), csvConfiguration);

                foreach (var record in csv.GetRecords<ItemResult>())
                {
                    if (ContainsFailedItem(importUserId, messageType, record))
                    {
                        _failedItems.Add(record.Id);
                    }
                }

                // When no row matches, FailedItemException is thrown, and the catch below logs and
                // rethrows it. _loaded then stays false.
                if (!_failedItems.Any())
                {
                    throw new FailedItemException(
                        $"Item retry attempted but no items match - check retry file '{filePath}' and retry MigrationType '{messageType}");
                }

                _loaded = true;
                _logger.Debug("Loaded {Count} {MessageType} failed items for user {UserId}",
                    _failedItems?.Count ?? 0, messageType, importUserId);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to setup failed items {Message}", ex.Message);
                throw;
            }
        }, nameof(FailedItemsHelper), -1);
    }

    private static bool ContainsFailedItem(string userId, MessageType messageType, ItemResult itemResult)
    {
        // Example: for messageType Attachment, a row with DetailedType "Attachment" and UserId
        // "ABC" matches importUserId "abc". A row with DetailedType "attachment" does not, because
        // the type comparison is case-sensitive.
        return itemResult != null && !string.IsNullOrEmpty(itemResult.Id) &&
               messageType.ToString().Equals(itemResult.DetailedType) && itemResult.UserId != null &&
               itemResult.UserId.Equals(userId, StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool ShouldMigrateFile(string itemId)
    {
        ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));

        // Example: before any load, "x" returns true. After loading {a, b}, "a" returns true and
        // "x" returns false.
        return !_loaded || _failedItems?.Contains(itemId) == true;
    }

    public static void Clear()
    {
        // Clearing returns the helper to allow-all until the next successful Load.
        _loaded = false;
        _failedItems.Clear();
    }

    public static int Count()
    {
        return _failedItems?.Count ?? 0;
    }
}
