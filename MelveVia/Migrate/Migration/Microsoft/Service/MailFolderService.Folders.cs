using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Graph.Models;
using static MelveVia.Migrate.Migration.Core.Enums.MsGraphEnumUtil;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    internal sealed partial class MailFolderService
    {
        /// <summary>
        /// Builds the cached form of a folder met in the walk or in a delta: its path is the
        /// parent's path and its own name joined with '/', and it inherits the parent's hierarchy
        /// flags. A folder whose container class marks RSS feeds starts an RSS hierarchy.
        /// </summary>
        private MsGraphMailFolder ConstructMailFolder(int level, MailFolder mailFolder, string parentPath, MsGraphMailFolder parentFolder)
        {
            var name = NormalizeFolderNameForCoop(mailFolder.DisplayName);
            var containerClass = GetSingleValueExtendedProperty(mailFolder);
            var folder = new MsGraphMailFolder
            {
                Id = mailFolder.Id,
                Name = name,
                ParentFolderId = mailFolder.ParentFolderId,
                ChildFolderCount = mailFolder.ChildFolderCount ?? 0,
                IsHidden = mailFolder.IsHidden ?? false,
                Level = level,
                FullPath = string.IsNullOrEmpty(parentPath) ? name : parentPath + "/" + name,
                WellKnownType = WellKnownFolderType.None,
                ContainerClass = containerClass,
                IsInDeletedItemsHierarchy = parentFolder?.IsInDeletedItemsHierarchy ?? false,
                IsInSentItemsHierarchy = parentFolder?.IsInSentItemsHierarchy ?? false,
                IsInDraftsHierarchy = parentFolder?.IsInDraftsHierarchy ?? false,
                IsInInboxHierarchy = parentFolder?.IsInInboxHierarchy ?? false,
                IsInJunkEmailHierarchy = parentFolder?.IsInJunkEmailHierarchy ?? false,
                IsInArchiveHierarchy = parentFolder?.IsInArchiveHierarchy ?? false,
                IsInScheduledHierarchy = parentFolder?.IsInScheduledHierarchy ?? false,
                IsInClutterHierarchy = parentFolder?.IsInClutterHierarchy ?? false
            };
            folder.IsInRssFeedsHierarchy = parentFolder?.IsInRssFeedsHierarchy == true || folder.ShouldSkipByContainerClass;
            return folder;
        }

        /// <summary>
        /// Reads a well-known folder by its Graph name (inbox, sentitems…) into the given result.
        /// A folder the mailbox does not have (Graph answers 404) gives the result with its
        /// ErrorMessage set and no Id; other failures are thrown.
        /// </summary>
        private async Task<WellKnownFolderResult> FetchWellKnownFolderAsync(string userMailAddress, WellKnownFolderResult folderResult, string[] select)
        {
            try
            {
                var folder = await GetFolderAsync(userMailAddress, folderResult.WellKnownName, select);
                if (folder == null)
                {
                    return folderResult;
                }

                folderResult.Folder = folder;
                folderResult.Id = folder.Id;
                folderResult.DisplayName = NormalizeFolderNameForCoop(folder.DisplayName);
                folderResult.ParentFolderId = folder.ParentFolderId;
                folderResult.IsHidden = folder.IsHidden ?? false;
                folderResult.TotalItemCount = folder.TotalItemCount ?? 0;
                folderResult.UnreadItemCount = folder.UnreadItemCount ?? 0;
                return folderResult;
            }
            catch (global::Microsoft.Graph.Models.ODataErrors.ODataError ex) when (ex.ResponseStatusCode == 404)
            {
                Logger.Debug("Well-known folder '{0}' not found for {1}", folderResult.WellKnownName, userMailAddress);
                folderResult.ErrorMessage = ex.Message;
                return folderResult;
            }
        }
    }
}
