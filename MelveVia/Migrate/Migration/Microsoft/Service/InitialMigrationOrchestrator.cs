/*
 * Publishes the initial-migration sync state for one user through the injected
 * ISyncStatePublisher: category-to-label mappings with an optional label quota, mail folder and
 * message delta tokens, calendar view delta tokens, and per-item success or failure states.
 * Destination folders are created through IImportMonitor.ExecuteFolderOperation, and Graph delta
 * endpoints are walked page by page through GraphService until a delta link appears. Each bulk
 * method logs and skips failures for single entries, then calls publisher.FlushAsync once after
 * its loop. Static helpers further down filter, rank and name mail folders by path depth and by
 * well-known ancestry.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.Coop.Interfaces;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Kiota.Abstractions;
using NLog;
using System.Collections.Concurrent;
using System.Text.Json;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

public partial class InitialMigrationOrchestrator : GraphBaseService, IInitialMigrationOrchestrator
{
  private static readonly Logger Logger = LogManager.GetLogger("InitialMigrationOrchestrator");
  
  /// <summary>
  /// Count of categories that already exist, supplied by the caller and logged at construction next
  /// to the quota settings.
  /// </summary>
  private readonly int categoryCount;
  private readonly IImportMonitor importMonitor;
  private readonly ISyncStatePublisher publisher;
  /// <summary>
  /// Optional quota configuration; a null value is logged as unlimited.
  /// </summary>
  private readonly LabelQuotaSettings quotaSettings;
  /// <summary>
  /// Not readonly. While it is null, PublishCategoryMappingsAsync keeps the dictionary's own order
  /// and applies no quota check, so every valid category gets its own label.
  /// </summary>
  private LabelBudget labelBudget;

  public InitialMigrationOrchestrator(
    IGraphConfigurationResolver configurationResolver,
    GraphService graphService,
    ISyncStatePublisher publisher,
    IImportMonitor importMonitor,
    LabelQuotaSettings quotaSettings = null,
    int categoryCount = 0) : base(configurationResolver, graphService)
  {
    // Only the four required collaborators are checked; quotaSettings may be null and
    // categoryCount may be zero.
    ThrowIf.Argument.IsNull(configurationResolver);
    ThrowIf.Argument.IsNull(graphService);
    ThrowIf.Argument.IsNull(publisher);
    ThrowIf.Argument.IsNull(importMonitor);
    
    this.publisher = publisher;
    this.importMonitor = importMonitor;
    this.quotaSettings = quotaSettings;
    this.categoryCount = categoryCount;
    
    // Logs the quota configuration once per instance, which helps when a later redirect to Other
    // Class needs explaining.
    if (quotaSettings != null)
      Logger.Debug("Label quota configured: {Settings}, ExistingCategories={Count}", 
        quotaSettings.ToString(), categoryCount);
    else
      Logger.Debug("No label quota settings provided (unlimited)");
  }

  /// <summary>
  /// Publish category sync-state mappings for post-sync reconciliation.
  /// </summary>
  public async Task PublishCategoryMappingsAsync(
    string userId,
    string userEmail,
    Dictionary<string, string> categoryIdMap,
    IUserStatistics userStatistics,
    CancellationToken cancellationToken = default)
  {
    // Both identifiers must be non-empty before anything is created or published.
    ThrowIf.Argument.IsEmpty(userId);
    ThrowIf.Argument.IsEmpty(userEmail);
    
    // With no mappings the method returns before the Other Class container is ensured and before
    // any flush.
    if (categoryIdMap == null || categoryIdMap.Count == 0)
    {
      Logger.Debug("No category mappings provided for user {UserId}", userId);
      return;
    }

    // Any exception that escapes the per-mapping handling is logged and swallowed here, so callers
    // never see a failure from this method.
    try
    {
      Logger.Info("Publishing {Count} category mappings for user {UserId}", categoryIdMap.Count, userId);

      int publishedCount = 0;
      int otherClassCount = 0;
      int errorCount = 0;
      int consumedLabelCount = 0;
      // Every category label is created under this prefix; the validated category name is appended
      // to it.
      string categoryLabelPrefix = "Categories/";

      // One-time: ensure the Other Class parent container exists in the destination
      const string otherClassParentName = "Other Class";
      const string otherClassFolderId = "OtherClass";
      Logger.Debug("Ensuring destination folder exists: {Container}", otherClassParentName);
      // The container is ensured once per call, before the loop, so redirected categories have a
      // parent to land in.
      var otherClassOp = FolderOperation.Create(otherClassParentName, otherClassFolderId);
      var otherClassResult = importMonitor.ExecuteFolderOperation(otherClassOp, userStatistics);

      // A failure here only logs a warning; the category loop still runs.
      if (!otherClassResult.Success)
      {
        Logger.Warn("Failed to ensure '{Container}' folder: {Error}", otherClassParentName, otherClassResult.ErrorMessage);
      }
      else
      {
        Logger.Debug("Ensured '{Container}' folder in destination (ID: {Id})", otherClassParentName, otherClassResult.DestinationId);
        // A container that already existed is not recorded again; only a newly created one gets a
        // folder success entry.
        if (otherClassResult.Created)
        {
          ItemResult.SaveFolderSuccess(ConfigurationResolver.Configuration, userStatistics, 
            otherClassFolderId, importMonitor.User.ImportName, 
            otherClassParentName, "auto-generated container", "label:" + otherClassResult.DestinationId);
        }
      }

      // Order mappings by shallowest-first for label budget
      IEnumerable<KeyValuePair<string, string>> orderedMappings = categoryIdMap;
      // Sorting happens only when a budget exists, because the order decides which categories
      // receive the limited labels.
      if (labelBudget != null)
      {
        Logger.Info("Using shallowest-first ordering for label budget selection");
        // The default string ordering places a prefix before its longer forms, so "A/B" is sorted
        // before "A/B/C" and a parent tends to claim budget before its children.
        orderedMappings = categoryIdMap
          .OrderBy(m => m.Key); // e.g., "A/B" before "A/B/C"
      }

      // Process each category mapping individually
      foreach (var mapping in orderedMappings)
      {
        // Each mapping has its own try block, so one bad category is counted as an error and the
        // loop moves on to the next.
        try
        {
          var categoryName = mapping.Key;
          var categoryId = mapping.Value;

          // Validate and encode category name (return null if invalid)
          var safeCategory = CategoryNameValidator.ValidateAndEncode(categoryName, Logger);
          // A null or empty result from the validator means the name is rejected; it is recorded
          // as a 500 and never becomes a label.
          if (string.IsNullOrEmpty(safeCategory))
          {
            Logger.Warn("Skipping invalid category name: {CategoryName} (ID: {CategoryId})", categoryName, categoryId);
            // Passes a null target path, so RecordCategoryResult writes the "could not be
            // migrated" message.
            RecordCategoryResult(userStatistics, categoryId, categoryName, null, 500,
              new ArgumentException($"Invalid label name '{categoryName}'."));
            errorCount++;
            continue;
          }

          // For a validated name "Projects" the label becomes "Categories/Projects".
          var targetLabel = categoryLabelPrefix + safeCategory;
          
          // Check quota before adding label
          if (labelBudget != null && consumedLabelCount >= labelBudget.CategoryLabelQuota)
          {
            // Once the consumed count reaches the quota, every later category is redirected. With
            // a quota of 2, the first two mappings whose results consume budget get labels, and
            // the third and later ones are published with an empty target folder id and the
            // trailing true flag, and no folder is created for them.
            Logger.Info("Label quota reached ({Migrated}/{Limit}), redirecting category '{Category}' to Other Class",
              consumedLabelCount, labelBudget.CategoryLabelQuota, categoryName);
            
            // Over-quota: publish to Other Class without creating a folder
            await publisher.PublishCategoryMappingAsync(
              userId,
              userEmail,
              categoryName,
              categoryId,
              string.Empty, // TargetFolderId: empty for Other Class
              true);
            
            // Redirected categories are recorded as 200 with " (Other Class)" appended to the
            // label they would have had, and they do not count toward the budget.
            RecordCategoryResult(userStatistics, categoryId, categoryName, targetLabel + " (Other Class)", 200, null);
            
            otherClassCount++;
            continue;
          }

          Logger.Debug("Creating destination folder for category: {CategoryName} (ID: {CategoryId}) at path: {Path}", 
            categoryName, categoryId, targetLabel);

          // Create folder operation for this specific category
          var folderOperation = FolderOperation.Create(targetLabel, categoryId);

          // Runs synchronously. The result reports success, whether the folder was newly created,
          // its destination id and any auto-created parent path.
          var result = importMonitor.ExecuteFolderOperation(folderOperation, userStatistics);

          // On success the mapping is published to the destination id, whether that folder was
          // created or reused.
          if (result.Success)
          {
            // Use actual label path (may differ from targetLabel if auto-parent was created)
            var actualPath = result.ActualLabelPath ?? targetLabel;
            
            // A non-null ActualLabelPath means the folder operation created a missing parent, so
            // the real path differs from targetLabel.
            if (result.ActualLabelPath != null)
            {
              Logger.Info("Auto-created missing parent label for '{CategoryName}': {TargetLabel} → {ActualLabel}",
                categoryName, targetLabel, actualPath);
            }

            // No cancellation token reaches the publish calls; the token is used only by the final
            // flush.
            await publisher.PublishCategoryMappingAsync(
              userId,
              userEmail,
              categoryName,
              categoryId,
              result.DestinationId);

            // Count both Created and Reused against the label budget
            if (result.ConsumesLabelBudget())
              consumedLabelCount++;

            // Only log to ItemResult for newly created folders, not existing ones
            if (result.Created)
            {
              // For created folders the result is keyed by the destination id, while failure
              // results are keyed by the source category id.
              RecordCategoryResult(userStatistics, result.DestinationId, categoryName, actualPath, 200, null);
              ItemResult.SaveFolderSuccess(ConfigurationResolver.Configuration, userStatistics, 
                categoryId, importMonitor.User.ImportName, 
                categoryName, "destination folder created", "label:" + actualPath);
              // publishedCount counts only newly created folders. Reused folders are published and
              // consume budget but are not counted here.
              publishedCount++;
                  
              Logger.Debug("Created destination folder {DestinationId} for '{CategoryName}'", 
                result.DestinationId, categoryName);
            }
          }
          else
          {
            Logger.Warn("Failed to create destination folder for '{CategoryName}': {Error}", 
              categoryName, result.ErrorMessage);
            
            // Records a 500 with the folder operation's error text, or a generic message when that
            // text is null.
            RecordCategoryResult(userStatistics, categoryId, categoryName, null, 500,
              new Exception(result.ErrorMessage ?? "Folder creation failed"));

            // Publish failed folder state for status tracking
            try
            {
              // The sync id is read through null-conditional access, so a missing configuration or
              // MaasSettings yields a null correlation id rather than an exception.
              var syncId = ConfigurationResolver.Configuration?.MaasSettings?.SyncId;
              await publisher.PublishFailedFolderStateAsync(
                userId,
                userEmail,
                categoryId,
                categoryName,
                syncId,        // correlationId = sync ID
                result.ErrorMessage ?? "Folder creation failed");
            }
            catch (Exception pubEx)
            {
              // Failing to publish the failed state is only logged, so errorCount is incremented
              // once for this category, not twice.
              Logger.Warn(pubEx, "Failed to publish failed folder state for category '{CategoryName}'", categoryName);
            }

            errorCount++;
          }
        }
        catch (Exception ex)
        {
          // Exceptions from validation, publishing or folder operations all end here. The mapping
          // is recorded by its source id as a 500 and counted as an error.
          Logger.Warn(ex, "Error processing category mapping {CategoryName}", mapping.Key);
          RecordCategoryResult(userStatistics, mapping.Value, mapping.Key, null, 500, ex);
          errorCount++;
        }
      }

      // Flush all category mappings
      await publisher.FlushAsync(cancellationToken);
      
      // Runs after the single flush that follows the loop, so the counts cover every mapping in
      // this call.
      Logger.Info("Successfully published {PublishedCount} category mappings, {OtherClassCount} redirected to Other Class, {ErrorCount} errors", 
        publishedCount, otherClassCount, errorCount);
      // Reused is derived rather than counted: with 5 labels consumed and 3 created, the log
      // reports 2 reused.
      Logger.Info("Label budget usage: {Consumed} labels consumed, {Created} created, {Reused} reused", 
        consumedLabelCount, publishedCount, consumedLabelCount - publishedCount);
    }
    catch (Exception ex)
    {
      // Unlike the delta token methods, this catch does not rethrow.
      Logger.Error(ex, "Error publishing category mappings for user {UserId}", userId);
    }
  }

  /// <summary>
  /// Publishes the root mail folder delta token first, then one message delta token for each cached
  /// folder that passes IsUnwantedFolder, then flushes once.
  /// </summary>
  public async Task CaptureDeltaTokensAsync(
    string userId,
    CancellationToken cancellationToken = default)
  {
    ThrowIf.Argument.IsEmpty(userId);

    try
    {
      Logger.Info("Capturing well-known folder delta tokens for user {UserId}", userId);
      Logger.Debug("Capturing root mail folder delta token for user {UserId}", userId);

      // An exception from the root capture skips the whole folder loop and is rethrown by the
      // outer catch; an empty token only logs a warning.
      var rootDeltaToken = await CaptureRootMailFolderDeltaTokenAsync(userId, cancellationToken);
      if (!string.IsNullOrEmpty(rootDeltaToken))
      {
        // The root token is stored under the fixed key "MailFolders:Root:Global", and the same
        // delta link is passed for both token arguments.
        await publisher.PublishDeltaTokenAsync(
          userId,
          importMonitor.User.ImportName,
          "MailFolders:Root:Global",
          rootDeltaToken,
          DeltaTokenType.MailFolders,
          rootDeltaToken);
        Logger.Trace("Published root mail folders delta token for user {UserId}", userId);
      }
      else
      {
        Logger.Warn("Could not capture root mail folder delta token for user {UserId}", userId);
      }

      // Taking a list snapshot of the cached folders gives the log an exact count and a stable set
      // to iterate over.
      var cachedFolders = GraphService.MailFolders.GetCachedFolders().ToList();
      Logger.Info("Capturing message delta tokens for {FolderCount} cached folders", cachedFolders.Count);

      int publishedCount = 0;
      foreach (var folder in cachedFolders)
      {
        try
        {
          // Hidden, non-exported well-known folders and RSS hierarchy folders get no message delta
          // token.
          if (IsUnwantedFolder(folder))
            continue;

          Logger.Debug("Capturing message delta token for folder {FolderId} ({FolderName})", folder.Id, folder.Name);
          // Walks every message page of the folder to reach its delta link, so large folders cost
          // several requests.
          var folderDeltaToken = await CaptureFolderContentDeltaTokenAsync(userId, folder.Id, cancellationToken);
          if (!string.IsNullOrEmpty(folderDeltaToken))
          {
            await publisher.PublishDeltaTokenAsync(
              userId,
              importMonitor.User.ImportName,
              folder.Id,
              folderDeltaToken,
              DeltaTokenType.Messages,
              folderDeltaToken);
            publishedCount++;
          }
          else
          {
            Logger.Debug("No message delta token captured for folder {FolderId} ({FolderName})", folder.Id, folder.Name);
          }
        }
        catch (Exception ex)
        {
          // A failure on one folder is logged and the remaining folders are still processed.
          Logger.Warn(ex, "Error capturing message delta token for folder {FolderId}", folder.Id);
        }
      }

      Logger.Info("Published {Count} folder message delta tokens for user {UserId}", publishedCount, userId);

      // Flush all delta tokens
      await publisher.FlushAsync(cancellationToken);
      // Reached only after the flush completes without throwing.
      Logger.Trace("Successfully captured and published delta tokens for user {UserId}", userId);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "Error capturing delta tokens for user {UserId}", userId);
      // Rethrows after logging so the caller sees that token capture failed.
      throw;
    }
  }

  /// <summary>
  /// Publish the sync state of a migrated item.
  /// </summary>
  public Task PublishItemSyncStateAsync(
    string userId,
    string importName,
    string internetMessageId,
    string sourceId,
    string targetId = null,
    string syncId = null)
  {
    // The method is not async, so these checks throw straight to the caller instead of through the
    // returned task.
    ThrowIf.Argument.IsEmpty(userId);
    ThrowIf.Argument.IsEmpty(importName);
    ThrowIf.Argument.IsEmpty(internetMessageId);
    ThrowIf.Argument.IsEmpty(sourceId);

    // targetId and syncId may be null and are passed through unchanged.
    return publisher.PublishItemSyncStateAsync(userId, importName, internetMessageId, sourceId, targetId, syncId);
  }

  /// <summary>
  /// Publish a failed item state (no TargetFolderId).
  /// Used for error tracking when item migration fails.
  /// </summary>
  public Task PublishFailedMessageStateAsync(
    string userId,
    string importName,
    string messageId,
    string sourceId,
    string syncId,
    string displayName = null,
    DateTime? receivedDateTime = null,
    string errorMessage = null)
  {
    // Only the user and import name are checked; messageId, sourceId and every optional field may
    // be null or empty.
    ThrowIf.Argument.IsEmpty(userId);
    ThrowIf.Argument.IsEmpty(importName);

    return publisher.PublishFailedMessageStateAsync(userId, importName, messageId, sourceId, syncId, displayName, receivedDateTime, errorMessage);
  }

  /// <summary>
  /// Rewrites a source folder path using known source-to-target path pairs. The dictionary keys are
  /// compared against the path itself, case-insensitively.
  /// </summary>
  private static string MapSourceFolderToTargetPath(string sourcePath, Dictionary<string, string> folderIdToPathMap)
  {
    // An empty map leaves the path unchanged.
    if (folderIdToPathMap.Count == 0)
      return sourcePath;

    // Find the longest matching prefix to ensure we map nested folders correctly
    string bestMatchKey = null;
    string bestMatchTargetPath = null;

    foreach (var mapping in folderIdToPathMap)
    {
      var sourcePathFromMapping = mapping.Key;
      var targetPathFromMapping = mapping.Value;

      // Check for exact match first
      if (string.Equals(sourcePath, sourcePathFromMapping, StringComparison.OrdinalIgnoreCase))
      {
        // An exact match returns at once, ahead of any prefix match.
        return targetPathFromMapping;
      }

      // Check if source path starts with this known path
      if (sourcePath.StartsWith(sourcePathFromMapping + "/", StringComparison.OrdinalIgnoreCase))
      {
        // Keep track of the longest (most specific) match
        if (bestMatchKey == null || sourcePathFromMapping.Length > bestMatchKey.Length)
        {
          // The "/" appended to the key keeps "Inbox" from matching "Inboxes/x". The longest
          // matching key wins, so "Inbox/Work" beats "Inbox" for "Inbox/Work/Q1".
          bestMatchKey = sourcePathFromMapping;
          bestMatchTargetPath = targetPathFromMapping;
        }
      }
    }

    // If we found a match, apply the mapping
    if (bestMatchKey != null)
    {
      // Replace the source folder prefix with the target folder path
      var remainingPath = sourcePath.Substring(bestMatchKey.Length);
      // The remainder keeps its leading slash. With "Inbox/Work" mapped to "Labels/Work",
      // "Inbox/Work/Q1" becomes "Labels/Work" + "/Q1" = "Labels/Work/Q1".
      return bestMatchTargetPath + remainingPath;
    }

    // No mapping found - return original path
    return sourcePath;
  }

  /// <summary>
  /// Capture delta tokens for user calendars and publish them through the provided publisher
  /// </summary>
  public async Task CaptureCalendarDeltaTokensAsync(
    string userId,
    ConcurrentDictionary<string, global::Microsoft.Graph.Models.Calendar> calendars,
    DateTime syncWindowStart,
    DateTime syncWindowEnd,
    Dictionary<string, string> calendarPermissions = null,
    CancellationToken cancellationToken = default)
  {
    // Only userId is validated; syncWindowStart and syncWindowEnd are used as given in every
    // calendar view request.
    ThrowIf.Argument.IsEmpty(userId);

    // A null or empty set returns without touching the cache or flushing.
    if (calendars == null || calendars.IsEmpty)
    {
      Logger.Warn("No calendars provided for delta token capture for user {UserId}", userId);
      return;
    }

    try
    {
      Logger.Info("Capturing delta tokens for user {UserId} across {CalendarCount} calendars", 
        userId, calendars.Count);

      var folderIdToPathMap = new Dictionary<string, string>();
      var calendarKeyMapping = new Dictionary<string, string>();
      string contactsBasePath = null;

      try
      {
        // Path and name mappings are read from the "folder_mappings" entry of the import's object
        // cache.
        var cache = new InternalObjectCache(
          ConfigurationResolver.Configuration,
          importMonitor.User.ImportName);
        cache.Load("folder_mappings");

        // When the cached value is empty, all three lookups keep their empty or null defaults.
        if (!string.IsNullOrEmpty(cache.Value))
        {
          var cacheData = JsonSerializer.Deserialize<JsonElement>(cache.Value);
          if (cacheData.TryGetProperty("folderIdToPathMap", out var folderIdMap))
          {
            // Each property is optional. A JSON null deserializes to null and is replaced by an
            // empty dictionary.
            folderIdToPathMap = JsonSerializer.Deserialize<Dictionary<string, string>>(folderIdMap.GetRawText())
              ?? new Dictionary<string, string>();
          }
          if (cacheData.TryGetProperty("calendarKeyMapping", out var calendarKeyMappingProp))
          {
            calendarKeyMapping = JsonSerializer.Deserialize<Dictionary<string, string>>(calendarKeyMappingProp.GetRawText())
              ?? new Dictionary<string, string>();
          }
          // contactsBasePath is read only when the property is a JSON string; any other kind
          // leaves it null.
          if (cacheData.TryGetProperty("contactsBasePath", out var cbpProp) && cbpProp.ValueKind == JsonValueKind.String)
            contactsBasePath = cbpProp.GetString();

          Logger.Info("Loaded {Count} calendar path mappings for user {UserId}", folderIdToPathMap.Count, userId);
        }
        else
        {
          Logger.Warn("Cache value was empty when loading calendar mappings for user {UserId}", userId);
        }
      }
      catch (Exception ex)
      {
        // A cache or JSON error is only logged. Publishing continues with empty maps, so calendars
        // get empty target paths and their own names.
        Logger.Warn(ex, "Error building folder ID to target path map for user {UserId}", userId);
      }

      int publishedCount = 0;

      foreach (var kvp in calendars)
      {
        try
        {
          var calendarKey = kvp.Key;
          var calendar = kvp.Value;
          Logger.Debug("Capturing calendar delta token for {CalendarKey} ({CalendarName})", calendarKey, calendar.Name);

          // The capture returns the window end as validUntil whether or not a delta link is found.
          var (deltaLink, validUntil) = await CaptureCalendarViewDeltaTokenAsync(
            userId, calendarKey, syncWindowStart, syncWindowEnd, cancellationToken);

          if (!string.IsNullOrEmpty(deltaLink))
          {
            // Calendars missing from the path map are published with an empty target path.
            var targetPath = folderIdToPathMap.TryGetValue(calendarKey, out var mappedPath) ? mappedPath : string.Empty;
            // Name lookup order: the cached mapping, then the calendar's own Name, then an empty
            // string.
            var targetName = calendarKeyMapping.TryGetValue(calendarKey, out var mappedName) ? mappedName : calendar.Name ?? string.Empty;
            // True only for the calendar whose key equals the cached contactsBasePath.
            var isBasePath = !string.IsNullOrEmpty(contactsBasePath) && calendarKey == contactsBasePath;
            // Permission is null when no map is given or the calendar key is absent from it.
            var permission = calendarPermissions != null && calendarPermissions.TryGetValue(calendarKey, out var calendarPermission)
              ? calendarPermission
              : null;

            // Published only when a delta link exists, with the same link passed for both token
            // arguments.
            await publisher.PublishCalendarMappingAsync(
              userId,
              importMonitor.User.ImportName,
              calendarKey,
              targetPath,
              targetName,
              isBasePath,
              deltaLink,
              deltaLink,
              permission,
              validUntil);
            publishedCount++;
          }
          else
          {
            Logger.Debug("No delta token captured for calendar {CalendarKey} ({CalendarName})", calendarKey, calendar.Name);
          }
        }
        catch (Exception ex)
        {
          // One failing calendar is logged and skipped; the others are still published.
          Logger.Warn(ex, "Error capturing delta token for calendar {CalendarKey}", kvp.Key);
          // Continue processing other calendars even if one fails
        }
      }

      Logger.Info("Published {Count} calendar delta tokens for user {UserId}", publishedCount, userId);

      // Flush all calendar sync states
      await publisher.FlushAsync(cancellationToken);
      // Reached only after the flush completes.
      Logger.Trace("Successfully published calendar delta tokens for user {UserId}", userId);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "Error capturing calendar delta tokens for user {UserId}", userId);
      // Rethrows after logging so the caller sees that calendar capture failed.
      throw;
    }
  }

  /// <summary>
  /// Walks the calendar view delta pages for a fixed time window and returns the final delta link,
  /// or null if none is reached, together with windowEnd.
  /// </summary>
  private async Task<(string DeltaLink, DateTime ValidUntil)> CaptureCalendarViewDeltaTokenAsync(
    string userId,
    string calendarId,
    DateTime windowStart,
    DateTime windowEnd,
    CancellationToken cancellationToken)
  {
    // The same retry key is used for the first request and for every follow-up page.
    var requestKey = $"CalendarViewDelta - {userId} - {calendarId}";
    // The "o" format writes both window bounds as round-trip ISO 8601 timestamps.
    var deltaUrl = $"https://graph.microsoft.com/v1.0/users/{userId}/calendars/{calendarId}/calendarView/delta?startDateTime={windowStart:o}&endDateTime={windowEnd:o}";

    // WithUrl replaces the mail folders delta URL with the calendar view delta URL, and the code
    // reads only the OData paging links from the response.
    var response = await GraphService.Application
      .Users[userId]
      .MailFolders
      .Delta
      .WithUrl(deltaUrl)
      .GetAsDeltaGetResponseAsync(requestConfiguration =>
      {
        // Asks Graph for immutable ids, so the ids behind the delta link stay the same if items
        // move.
        requestConfiguration.Headers.Add("Prefer", "IdType=\"ImmutableId\"");
        requestConfiguration.Options = new List<IRequestOption>
        {
          GraphService.RetryHandlerOption(requestKey, 10)
        };
      }, cancellationToken);

    // A page with a delta link ends the walk; a page with a next link is followed; a page with
    // neither yields no token.
    var pageCount = 1;
    while (response != null)
    {
      if (!string.IsNullOrEmpty(response.OdataDeltaLink))
      {
        Logger.Debug("Captured calendar view delta link for {CalendarId} after {Pages} page(s)", calendarId, pageCount);
        // validUntil is the caller's windowEnd, not a value returned by Graph.
        return (response.OdataDeltaLink, windowEnd);
      }
      if (string.IsNullOrEmpty(response.OdataNextLink))
      {
        Logger.Warn("Delta walk for calendar {CalendarId} ended without deltaLink after {Pages} page(s); no token captured",
          calendarId, pageCount);
        // A walk that stops without a delta link still returns windowEnd, but with a null link,
        // which the caller skips.
        return (null, windowEnd);
      }
      Logger.Debug("Following calendar delta nextLink page {Page} for calendar {CalendarId} during initial walk",
        pageCount + 1, calendarId);
      // Follow-up pages reuse the next link URL as given, with the same header and retry option.
      response = await GraphService.Application
        .Users[userId]
        .MailFolders
        .Delta
        .WithUrl(response.OdataNextLink)
        .GetAsDeltaGetResponseAsync(requestConfiguration =>
        {
          requestConfiguration.Headers.Add("Prefer", "IdType=\"ImmutableId\"");
          requestConfiguration.Options = new List<IRequestOption>
          {
            GraphService.RetryHandlerOption(requestKey, 10)
          };
        }, cancellationToken);
      pageCount++;
    }

    // Reached only when Graph returns a null response.
    return (null, windowEnd);
  }

  /// <summary>
  /// The first filter that matches decides the skip reason written to the log.
  /// </summary>
  private static bool IsUnwantedFolder(MsGraphMailFolder folder)
  {
    // Filter 1: Hidden folders
    if (folder.IsHidden)
    {
      Logger.Debug("Skipping hidden folder: {FolderId} - {FolderName}", folder.Id, folder.Name);
      // Hidden folders are skipped before their well-known type is checked.
      return true;
    }

    // Filter 2: Well-known folder types that are not exported
    if (!GmailWellKnownFolderFilter.ShouldExportToGmail(folder.WellKnownType))
    {
      Logger.Debug("Skipping unsupported folder: {FolderId} - {FolderName} ({Reason})",
        folder.Id, folder.Name, GmailWellKnownFolderFilter.GetUnsupportedReason(folder.WellKnownType) ?? "unknown");
      // The reason falls back to "unknown" when the filter gives none.
      return true;
    }

    // Filter 3: Folders in the RSS feeds hierarchy
    if (folder.IsInRssFeedsHierarchy == true)
    {
      // Only an explicit true skips; a null flag lets the folder through.
      Logger.Debug("Skipping RSS feed hierarchy folder: {FolderId} - {FolderName} (ContainerClass: {ContainerClass})",
        folder.Id, folder.Name, folder.ContainerClass ?? "null");
      return true;
    }

    return false;
  }

  /// <summary>
  /// Maps five well-known types to fixed uppercase names; every other type, including None, returns
  /// null.
  /// </summary>
  private static string MapWellKnownTypeToFolderName(MsGraphEnumUtil.WellKnownFolderType wellKnownType)
  {
    switch (wellKnownType)
    {
      case MsGraphEnumUtil.WellKnownFolderType.Inbox:
        return "INBOX";
      case MsGraphEnumUtil.WellKnownFolderType.SentItems:
        return "SENT";
      case MsGraphEnumUtil.WellKnownFolderType.Drafts:
        return "DRAFT";
      case MsGraphEnumUtil.WellKnownFolderType.DeletedItems:
        return "TRASH";
      case MsGraphEnumUtil.WellKnownFolderType.JunkEmail:
        return "SPAM";
      default:
        return null;
    }
  }

  /// <summary>
  /// Walks the mail folders delta pages for the user and returns the final delta link, or null if
  /// none is reached.
  /// </summary>
  private async Task<string> CaptureRootMailFolderDeltaTokenAsync(
    string userId,
    CancellationToken cancellationToken)
  {
    var requestKey = "MailFoldersDelta - " + userId;

    var response = await GraphService.Application
      .Users[userId]
      .MailFolders
      .Delta
      .GetAsDeltaGetResponseAsync(config =>
      {
        // The select list is set only on the first request.
        config.QueryParameters.Select = MsGraphMailFolder.MailFoldersSelect;
        config.Options = new List<IRequestOption>
        {
          GraphService.RetryHandlerOption(requestKey, 10)
        };
      }, cancellationToken);

    var pageCount = 1;
    while (response != null)
    {
      if (!string.IsNullOrEmpty(response.OdataDeltaLink))
      {
        Logger.Debug("Captured root mail folder delta link after {Pages} page(s)", pageCount);
        return response.OdataDeltaLink;
      }
      if (string.IsNullOrEmpty(response.OdataNextLink))
      {
        Logger.Warn("Root mail folder delta walk ended without deltaLink after {Pages} page(s)", pageCount);
        return null;
      }
      Logger.Debug("Following root mail folder delta nextLink page {Page}", pageCount + 1);
      // Follow-up pages use the next link URL as given, without setting the select list again.
      response = await GraphService.Application
        .Users[userId]
        .MailFolders
        .Delta
        .WithUrl(response.OdataNextLink)
        .GetAsDeltaGetResponseAsync(config =>
        {
          config.Options = new List<IRequestOption>
          {
            GraphService.RetryHandlerOption(requestKey, 10)
          };
        }, cancellationToken);
      pageCount++;
    }

    return null;
  }

  /// <summary>
  /// Walks every message delta page of one folder and returns its delta link, or null if none is
  /// reached.
  /// </summary>
  private async Task<string> CaptureFolderContentDeltaTokenAsync(
    string userId,
    string folderId,
    CancellationToken cancellationToken)
  {
    var requestKey = $"MessagesDelta - {userId}/{folderId}";

    var response = await GraphService.Application
      .Users[userId]
      .MailFolders[folderId]
      .Messages
      .Delta
      .GetAsDeltaGetResponseAsync(config =>
      {
        // Both preferences are added as Prefer values: immutable ids, and at most 100 messages per
        // page, so a folder with 250 messages needs at least three pages.
        config.Headers.Add("Prefer", "IdType=\"ImmutableId\"");
        config.Headers.Add("Prefer", "odata.maxpagesize=100");
        config.QueryParameters.Select = MsGraphMessage.MailMessageSelect;
        config.Options = new List<IRequestOption>
        {
          GraphService.RetryHandlerOption(requestKey, 10)
        };
      }, cancellationToken);

    // Same page walk as the other delta captures, including a null result when a page has neither
    // link.
    var pageCount = 1;
    while (response != null)
    {
      if (!string.IsNullOrEmpty(response.OdataDeltaLink))
      {
        Logger.Debug("Captured message delta link for folder {FolderId} after {Pages} page(s)", folderId, pageCount);
        return response.OdataDeltaLink;
      }
      if (string.IsNullOrEmpty(response.OdataNextLink))
      {
        Logger.Warn("Message delta walk for folder {FolderId} ended without deltaLink after {Pages} page(s)", folderId, pageCount);
        return null;
      }
      Logger.Debug("Following message delta nextLink page {Page} for folder {FolderId}", pageCount + 1, folderId);
      response = await GraphService.Application
        .Users[userId]
        .MailFolders[folderId]
        .Messages
        .Delta
        .WithUrl(response.OdataNextLink)
        .GetAsDeltaGetResponseAsync(config =>
        {
          config.Headers.Add("Prefer", "IdType=\"ImmutableId\"");
          config.Headers.Add("Prefer", "odata.maxpagesize=100");
          config.Options = new List<IRequestOption>
          {
            GraphService.RetryHandlerOption(requestKey, 10)
          };
        }, cancellationToken);
      pageCount++;
    }

    return null;
  }

  /// <summary>
  /// Writes one export result and one import result for a category outcome, and does nothing when
  /// statistics are null.
  /// </summary>
  private void RecordCategoryResult(
    IUserStatistics userStatistics,
    string itemId,
    string categoryName,
    string targetPath,
    int statusCode,
    Exception exception)
  {
    if (userStatistics == null)
      return;

    // A 200 produces "mapped to" with the target path. For other codes, a non-null path gives
    // "mapping failed"; the failure calls here pass null, so they produce "could not be migrated".
    string message = statusCode == 200
      ? "Category '" + categoryName + "' mapped to " + targetPath
      : targetPath != null
        ? "Category mapping failed for " + categoryName
        : "Category could not be migrated: " + categoryName;

    // The same message, exception and status code are written to both the export and the import
    // result.
    ItemResult.SaveOtherExportResult(ConfigurationResolver.Configuration, userStatistics, itemId,
      importMonitor.User.ImportName, message, exception, statusCode, null);
    ItemResult.SaveOtherImportResult(ConfigurationResolver.Configuration, userStatistics, itemId,
      importMonitor.User.ImportName, message, exception, statusCode);
  }

  /// <summary>
  /// Shallower folders score higher. "Inbox/A/B" has depth 3, so its score is 10000 - 3000 = 7000;
  /// depth 10 or more is clamped to 0.
  /// </summary>
  private static int CalculateDepthPriority(MsGraphMailFolder folder)
  {
    int score = 10000;
    int depth = GetPathDepth(folder.FullPath);
    score -= depth * 1000;
    return Math.Max(0, score);
  }

  private static int GetPathDepth(string path)
  {
    // Segments are counted without removing empties, so "A//B" counts 3 and a trailing slash adds
    // one; a null or empty path has depth 0.
    if (!string.IsNullOrEmpty(path))
      return path.Split('/', StringSplitOptions.None).Length;
    return 0;
  }

  /// <summary>
  /// Public entry that forwards the list to ResolveFolderNameCollisions.
  /// </summary>
  public static void ApplyCollisionDetection(List<MsGraphMailFolder> folders)
  {
    ResolveFolderNameCollisions(folders);
  }

  /// <summary>
  /// Returns the id of the nearest ancestor with a well-known type other than None or Clutter, or
  /// null if there is none.
  /// </summary>
  private static string FindWellKnownAncestorId(
    MsGraphMailFolder folder,
    Dictionary<string, MsGraphMailFolder> foldersById,
    int maxDepth)
  {
    // Folders flagged in none of the eight hierarchies return at once, without walking their
    // parents.
    if (!(folder.IsInInboxHierarchy == true
        || folder.IsInSentItemsHierarchy == true
        || folder.IsInDraftsHierarchy == true
        || folder.IsInDeletedItemsHierarchy == true
        || folder.IsInJunkEmailHierarchy == true
        || folder.IsInArchiveHierarchy == true
        || folder.IsInScheduledHierarchy == true
        || folder.IsInClutterHierarchy == true))
    {
      return null;
    }

    // The walk begins at the parent, so the folder's own well-known type is never returned.
    string parentId = folder.ParentFolderId;
    int depth = 0;
    for (; !string.IsNullOrEmpty(parentId) && depth < maxDepth; depth++)
    {
      // The walk stops at a parent that is not in the dictionary.
      if (!foldersById.TryGetValue(parentId, out var parent))
        break;

      // With maxDepth 3 and the chain folder → A → B → Inbox, A and B are passed over and Inbox is
      // returned at depth 2.
      if (parent.WellKnownType != MsGraphEnumUtil.WellKnownFolderType.None
          && parent.WellKnownType != MsGraphEnumUtil.WellKnownFolderType.Clutter)
        return parent.Id;

      parentId = parent.ParentFolderId;
    }

    // The warning also fires when the walk ends exactly at maxDepth without a match, including
    // when maxDepth is 0.
    if (depth >= maxDepth)
      Logger.Warn("Reached maximum depth {MaxDepth} while resolving ancestors of folder {FolderId}", maxDepth, folder.Id);

    return null;
  }

  /// <summary>
  /// Returns null for an empty id or an id that is not in the dictionary.
  /// </summary>
  private static string GetFolderNameById(string folderId, Dictionary<string, MsGraphMailFolder> foldersById)
  {
    if (string.IsNullOrEmpty(folderId))
      return null;

    if (foldersById.TryGetValue(folderId, out var folder))
      return folder.Name;

    return null;
  }

  /// <summary>
  /// Same walk and limits as FindWellKnownAncestorId, but it also returns the ancestor's well-known
  /// type; both values are null when nothing is found.
  /// </summary>
  private static (string AncestorId, MsGraphEnumUtil.WellKnownFolderType? AncestorType) FindWellKnownAncestor(
    MsGraphMailFolder folder,
    Dictionary<string, MsGraphMailFolder> foldersById,
    int maxDepth)
  {
    if (!(folder.IsInInboxHierarchy == true
        || folder.IsInSentItemsHierarchy == true
        || folder.IsInDraftsHierarchy == true
        || folder.IsInDeletedItemsHierarchy == true
        || folder.IsInJunkEmailHierarchy == true
        || folder.IsInArchiveHierarchy == true
        || folder.IsInScheduledHierarchy == true
        || folder.IsInClutterHierarchy == true))
    {
      return (null, null);
    }

    string parentId = folder.ParentFolderId;
    int depth = 0;
    for (; !string.IsNullOrEmpty(parentId) && depth < maxDepth; depth++)
    {
      if (!foldersById.TryGetValue(parentId, out var parent))
        break;

      if (parent.WellKnownType != MsGraphEnumUtil.WellKnownFolderType.None
          && parent.WellKnownType != MsGraphEnumUtil.WellKnownFolderType.Clutter)
        return (parent.Id, parent.WellKnownType);

      parentId = parent.ParentFolderId;
    }

    if (depth >= maxDepth)
      Logger.Warn("Reached maximum depth {MaxDepth} while resolving ancestors of folder {FolderId}", maxDepth, folder.Id);

    return (null, null);
  }

  /// <summary>
  /// The first flag that is true wins, in this order, so a folder flagged for both Inbox and
  /// Archive reports Inbox.
  /// </summary>
  private static MsGraphEnumUtil.WellKnownFolderType? GetHierarchyWellKnownType(MsGraphMailFolder folder)
  {
    if (folder.IsInInboxHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.Inbox;
    if (folder.IsInSentItemsHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.SentItems;
    if (folder.IsInDeletedItemsHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.DeletedItems;
    if (folder.IsInDraftsHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.Drafts;
    if (folder.IsInJunkEmailHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.JunkEmail;
    if (folder.IsInArchiveHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.Archive;
    if (folder.IsInScheduledHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.Scheduled;
    if (folder.IsInClutterHierarchy == true)
      return MsGraphEnumUtil.WellKnownFolderType.Clutter;
    return null;
  }

  /// <summary>
  /// Every type not listed, including None, is shown as "Other".
  /// </summary>
  private static string GetWellKnownFolderDisplayName(MsGraphEnumUtil.WellKnownFolderType wellKnownType)
  {
    switch (wellKnownType)
    {
      case MsGraphEnumUtil.WellKnownFolderType.Inbox:
        return "Inbox";
      case MsGraphEnumUtil.WellKnownFolderType.SentItems:
        return "Sent Items";
      case MsGraphEnumUtil.WellKnownFolderType.DeletedItems:
        return "Deleted Items";
      case MsGraphEnumUtil.WellKnownFolderType.Drafts:
        return "Drafts";
      case MsGraphEnumUtil.WellKnownFolderType.JunkEmail:
        return "Junk Email";
      case MsGraphEnumUtil.WellKnownFolderType.Archive:
        return "Archive";
      case MsGraphEnumUtil.WellKnownFolderType.Scheduled:
        return "Scheduled";
      case MsGraphEnumUtil.WellKnownFolderType.Clutter:
        return "Clutter";
      default:
        return "Other";
    }
  }

  /// <summary>
  /// True for a path like "[Root]/Sub", where the first ']' is directly followed by '/'; "[Root]"
  /// alone or a path with no ']' returns false.
  /// </summary>
  private static bool IsBracketedRootPath(string path)
  {
    if (string.IsNullOrEmpty(path))
      return false;

    if (!path.StartsWith("["))
      return false;

    int closingIndex = path.IndexOf(']');
    // Because the path starts with '[', this check rejects only paths that have no ']'.
    if (closingIndex < 1)
      return false;

    return closingIndex + 1 < path.Length && path[closingIndex + 1] == '/';
  }

  /// <summary>
  /// Only the six listed codes have names; every other code, including zero and negative values,
  /// returns null.
  /// </summary>
  private static string MapFolderTypeCodeToName(int folderTypeCode)
  {
    switch (folderTypeCode)
    {
      case 1:
        return "Inbox";
      case 2:
        return "Drafts";
      case 3:
        return "Sent Items";
      case 4:
        return "Deleted Items";
      case 5:
        return "Junk Email";
      case 23:
        return "Archive";
      default:
        return null;
    }
  }
}
