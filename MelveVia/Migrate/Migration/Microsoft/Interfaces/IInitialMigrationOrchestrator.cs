/*
 * Declares the steps of a first mail and calendar migration for one user: processing folders and
 * messages, publishing category mappings and per-item sync or failure state, and capturing delta
 * tokens.
 */
using System.Collections.Concurrent;
using MelveVia.Migrate.Migration.Core;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable enable

public interface IInitialMigrationOrchestrator
{
    Task ProcessFoldersAndMessagesAsync(string userId, string userEmail, IUserStatistics userStatistics, FolderMessageProcessor messageProcessor, CancellationToken cancellationToken = default);

    /// <summary>Create message delta tokens for incremental sync after migration.</summary>
    Task CaptureDeltaTokensAsync(string userId, CancellationToken cancellationToken = default);

    Task PublishCategoryMappingsAsync(string userId, string userEmail, Dictionary<string, string> categoryIdMap, IUserStatistics userStatistics, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike most calls here, it takes no CancellationToken; targetId and syncId are optional
    /// here, while the failure record below requires syncId.
    /// </summary>
    Task PublishItemSyncStateAsync(string userId, string importName, string internetMessageId, string sourceId, string? targetId = null, string? syncId = null);

    Task PublishFailedMessageStateAsync(string userId, string importName, string messageId, string sourceId, string syncId, string? displayName = null, DateTime? receivedDateTime = null, string? errorMessage = null);

    /// <summary>
    /// Calendar tokens are taken for the window from syncWindowStart to syncWindowEnd; calendars is
    /// a ConcurrentDictionary, so it can be shared with concurrent work.
    /// </summary>
    Task CaptureCalendarDeltaTokensAsync(
        string userId,
        ConcurrentDictionary<string, Calendar> calendars,
        DateTime syncWindowStart,
        DateTime syncWindowEnd,
        Dictionary<string, string>? calendarPermissions = null,
        CancellationToken cancellationToken = default);
}
