using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Coop;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

public partial class InitialMigrationOrchestrator
{
  /// <summary>
  /// Walk limit when a folder's well-known ancestor is looked up through its parents.
  /// </summary>
  private const int MaxAncestorDepth = 32;

  /// <summary>
  /// Loads the mailbox's folder tree and leaves out the unwanted folders, resolves name
  /// collisions, sizes the label budget, then maps every folder to its destination label
  /// (shallowest first) and publishes the mappings. Only then is each folder handed to the
  /// message processor, in the same order. A folder past the budget is published as a virtual
  /// folder of its well-known ancestor; a folder whose label cannot be made is published as
  /// failed and its messages are not processed.
  /// </summary>
  public async Task ProcessFoldersAndMessagesAsync(
    string userId,
    string userEmail,
    IUserStatistics userStatistics,
    FolderMessageProcessor messageProcessor,
    CancellationToken cancellationToken = default)
  {
    ThrowIf.Argument.IsEmpty(userId);
    ThrowIf.Argument.IsEmpty(userEmail);
    ThrowIf.Argument.IsNull(messageProcessor);

    var folders = (await GraphService.MailFolders.GetAllMailFoldersAsync(userId, MsGraphMailFolder.MailFoldersSelect))
      .Where(f => !IsUnwantedFolder(f))
      .ToList();
    foreach (var folder in folders)
      folder.PriorityScore = CalculateDepthPriority(folder);

    ApplyCollisionDetection(folders);

    int customFolderCount = folders.Count(f => f.WellKnownType == MsGraphEnumUtil.WellKnownFolderType.None);
    if (quotaSettings != null)
    {
      labelBudget = new LabelBudgetCalculator(quotaSettings).CalculateBudget(customFolderCount, categoryCount);
      Logger.Info("Label budget for user {UserId}: {Budget}", userId, labelBudget.ToString());
    }

    var foldersById = folders.ToDictionary(f => f.Id);
    var ordered = folders
      .OrderByDescending(f => f.PriorityScore)
      .ThenBy(f => f.FullPath, StringComparer.OrdinalIgnoreCase)
      .ToList();

    Logger.Info("Processing {Count} mail folders for user {UserId}", ordered.Count, userId);

    var failedFolderIds = new HashSet<string>();
    int consumedLabelCount = 0;
    foreach (var folder in ordered)
    {
      cancellationToken.ThrowIfCancellationRequested();
      var systemLabel = MapWellKnownTypeToFolderName(folder.WellKnownType);
      var targetPath = systemLabel ?? GetFolderTargetPath(folder);
      bool isInDeletedItems = folder.IsInDeletedItemsHierarchy == true;

      if (systemLabel != null)
      {
        await publisher.PublishFolderMappingAsync(userId, userEmail, folder.Id, systemLabel, systemLabel,
          folder.ParentFolderId, folder.Name, isInDeletedItems, false, null, folder.PriorityScore, (int)folder.WellKnownType);
        continue;
      }

      bool isCustom = folder.WellKnownType == MsGraphEnumUtil.WellKnownFolderType.None;
      if (isCustom && labelBudget != null && consumedLabelCount >= labelBudget.FolderLabelQuota)
      {
        var ancestorId = FindWellKnownAncestorId(folder, foldersById, MaxAncestorDepth);
        Logger.Info("Label quota reached ({Used}/{Limit}), folder '{Path}' becomes virtual under '{Ancestor}'",
          consumedLabelCount, labelBudget.FolderLabelQuota, targetPath, GetFolderNameById(ancestorId, foldersById) ?? "(none)");
        await publisher.PublishFolderMappingAsync(userId, userEmail, folder.Id, string.Empty, targetPath,
          folder.ParentFolderId, folder.Name, isInDeletedItems, true, ancestorId, folder.PriorityScore, (int)folder.WellKnownType);
        continue;
      }

      var result = importMonitor.ExecuteFolderOperation(FolderOperation.Create(targetPath, folder.Id), userStatistics);
      if (!result.Success)
      {
        Logger.Warn("Failed to create destination folder for '{Path}': {Error}", targetPath, result.ErrorMessage);
        failedFolderIds.Add(folder.Id);
        await publisher.PublishFailedFolderStateAsync(userId, userEmail, folder.Id, folder.Name,
          ConfigurationResolver.Configuration?.MaasSettings?.SyncId, result.ErrorMessage ?? "Folder creation failed");
        continue;
      }

      var actualPath = result.ActualLabelPath ?? targetPath;
      if (isCustom && result.ConsumesLabelBudget())
        consumedLabelCount++;

      await publisher.PublishFolderMappingAsync(userId, userEmail, folder.Id, result.DestinationId, actualPath,
        folder.ParentFolderId, folder.Name, isInDeletedItems, false, null, folder.PriorityScore, (int)folder.WellKnownType);

      if (result.Created)
      {
        ItemResult.SaveFolderSuccess(ConfigurationResolver.Configuration, userStatistics, folder.Id,
          importMonitor.User.ImportName, folder.Name, "destination folder created", "label:" + actualPath);
      }
    }

    await publisher.FlushAsync(cancellationToken);

    foreach (var folder in ordered)
    {
      cancellationToken.ThrowIfCancellationRequested();
      if (failedFolderIds.Contains(folder.Id))
        continue;

      Logger.Debug("Processing messages of folder {FolderId} ({FolderPath})", folder.Id, folder.FullPath);
      await messageProcessor(folder, userStatistics, cancellationToken);
    }
  }

  /// <summary>
  /// The label a folder's mail goes to: a folder under Inbox, Sent Items, Deleted Items, Drafts or
  /// Junk Email carries its path below that folder's name (FullPath starts below them); the Archive,
  /// Scheduled and Clutter trees and user folders keep their FullPath.
  /// </summary>
  private static string GetFolderTargetPath(MsGraphMailFolder folder)
  {
    var hierarchyType = GetHierarchyWellKnownType(folder);
    if (folder.WellKnownType == MsGraphEnumUtil.WellKnownFolderType.None
        && hierarchyType is MsGraphEnumUtil.WellKnownFolderType.Inbox
          or MsGraphEnumUtil.WellKnownFolderType.SentItems
          or MsGraphEnumUtil.WellKnownFolderType.DeletedItems
          or MsGraphEnumUtil.WellKnownFolderType.Drafts
          or MsGraphEnumUtil.WellKnownFolderType.JunkEmail)
    {
      return GetWellKnownFolderDisplayName(hierarchyType.Value) + "/" + folder.FullPath;
    }

    return folder.FullPath;
  }

  /// <summary>
  /// Gives folders whose paths clash within one hierarchy (labels compare case-insensitively)
  /// distinct paths: the first keeps its path, the next get " (2)", " (3)"… Folders are taken
  /// shallowest first, and a renamed folder's children follow its new path.
  /// </summary>
  private static void ResolveFolderNameCollisions(List<MsGraphMailFolder> folders)
  {
    var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    var movedPaths = new Dictionary<string, (string OldPath, string NewPath)>();

    foreach (var folder in folders.OrderBy(f => GetPathDepth(f.FullPath)).ThenBy(f => f.Id, StringComparer.Ordinal))
    {
      if (string.IsNullOrEmpty(folder.FullPath))
        continue;

      var originalPath = folder.FullPath;
      if (!string.IsNullOrEmpty(folder.ParentFolderId)
          && movedPaths.TryGetValue(folder.ParentFolderId, out var parent)
          && folder.FullPath.StartsWith(parent.OldPath + "/", StringComparison.OrdinalIgnoreCase))
      {
        folder.FullPath = parent.NewPath + folder.FullPath.Substring(parent.OldPath.Length);
      }

      var hierarchy = (int?)GetHierarchyWellKnownType(folder) ?? -1;
      var candidate = folder.FullPath;
      for (int n = 2; !taken.Add(hierarchy + ":" + candidate); n++)
        candidate = $"{folder.FullPath} ({n})";

      if (candidate != folder.FullPath)
      {
        Logger.Info("Folder path collision: '{Path}' renamed to '{NewPath}'", folder.FullPath, candidate);
        folder.Name = candidate.Substring(candidate.LastIndexOf('/') + 1);
      }

      folder.FullPath = candidate;
      if (folder.FullPath != originalPath)
        movedPaths[folder.Id] = (originalPath, folder.FullPath);
    }
  }
}
