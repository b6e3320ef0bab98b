/*
 * Handles documents that may have no available parent folder: it checks a document against the
 * known parent folder ids and a map of orphaned folders, and it tracks whether the orphaned root
 * folder has been created.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google.OrphanedDocuments;

public interface IOrphanedDocumentProcessor
{
    void CheckAndProcessPossibleOrphanedDocument(
        InternalDocument document,
        Dictionary<string, OrphanedFolderData> orphanedFoldersStructure,
        IContains<string> availableParentFolderIds,
        bool importOrphanRootFolderOnCreation);

    /// <summary>
    /// Returns a bool, and the flag decides whether the orphaned root folder is imported when it is
    /// created.
    /// </summary>
    bool EnsureOrphanedRootFolderCreated(bool importOrphanedRootFolderOnCreation);

    void SetIsOrphanedRootFolderCreated(bool isCreated);
}
