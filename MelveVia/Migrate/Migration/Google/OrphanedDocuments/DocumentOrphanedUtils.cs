/*
 * Decides whether a Drive document is orphaned, and supplies fixed values for the folder that
 * gathers such documents: a per-user id, a display name and a fixed UTC creation date.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Drive.v2.Data;

namespace MelveVia.Migrate.Migration.Google.OrphanedDocuments;

public static class DocumentOrphanedUtils
{
    public const string ORPHANED_FOLDER_ID = "orphaned_folder_id";
    public const string ORPHANED_FOLDER_NAME = "Orphaned Documents";

    public static bool CheckIsDocumentOrphaned(IContains<string> availableParentFolderIds, List<string>? documentParentIds)
    {
        bool isDocumentOrphaned = false;

        bool hasAccessableFolders = false;
        // If either list is null, no accessible parent is found, so the root and template checks
        // below decide the result; a null parent list always yields orphaned.
        if (documentParentIds != null && availableParentFolderIds != null)
        {
            foreach (var folderId in documentParentIds)
            {
                if (availableParentFolderIds.Contains(folderId))
                {
                    hasAccessableFolders = true;
                    break;
                }
            }
        }

        if (!hasAccessableFolders)
        {
            // A parent of root or one holding the top-level folder template placeholder keeps the
            // document from being orphaned, so parents ["root"] with no accessible match return
            // false.
            bool hasTopLevelFolderTemplateId = documentParentIds?.Any(f => f.Contains("%%__TOP_LEVEL_FOLDER__%%")) == true;
            bool isRootId = documentParentIds?.Contains("root") == true;
            if (!(hasTopLevelFolderTemplateId || isRootId))
            {
                isDocumentOrphaned = true;
            }
        }

        return isDocumentOrphaned;
    }

    public static bool IsAuthenticatedUserAnOwner(IList<User>? owners)
    {
        // A null owner list, or an owner whose IsAuthenticatedUser is null, counts as not the
        // authenticated user.
        return owners?.Any(x => x.IsAuthenticatedUser.GetValueOrDefault()) == true;
    }

    public static string BuildOrphanedFolderId(string userId)
    {
        // For example, user id u1 gives orphaned_folder_id_u1.
        return $"{ORPHANED_FOLDER_ID}_{userId}";
    }

    /// <summary>
    /// Determines whether the orphaned root folder should be created eagerly.
    /// </summary>
    /// <param name="orphanedFolderCount">The orphaned folder count.</param>
    /// <returns></returns>
    public static bool ShouldEagerlyCreateOrphanedRoot(int orphanedFolderCount)
    {
        return orphanedFolderCount > 0;
    }

    public static DateTime GetOrphanedCreatedDate()
    {
        return new DateTime(2022, 1, 1, 1, 1, 1, DateTimeKind.Utc);
    }
}
