using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Dropbox.Models;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;
using Dropbox.Api.Team;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Dropbox.Interfaces
{
    /// <summary>
    /// Enhanced permission cache that supports on-demand analysis during environment scan
    /// </summary>
    public interface IDropboxPermissionCache : IDisposable
    {
        /// <summary>
        /// Analyze permissions for a folder when needed (on-demand)
        /// </summary>
        TransformationAnalysis AnalyzeFolderOnDemand(DropboxListFolder.ListFolderEntry currentFolder);

        /// <summary>
        /// Stores a folder's permission summary so that later ContainsFolderSummary and
        /// GetFolderSummary calls for its id can find it.
        /// </summary>
        void StoreFolderSummary(DropboxListFolder.ListFolderEntry folder);

        /// <summary>
        /// Check if folder summary is already cached
        /// </summary>
        bool ContainsFolderSummary(string folderId);

        /// <summary>
        /// Get folder permission summary
        /// </summary>
        FolderPermissionSummary GetFolderSummary(string folderId);

        /// <summary>
        /// Records that this folder was exported with inherited permissions turned off.
        /// </summary>
        void MarkExportedWithInheritedPermissionsDisabled(string folderId);

        /// <summary>
        /// Analyze permissions for a file when needed (on-demand)
        /// </summary>
        TransformationAnalysis AnalyzeFileOnDemand(DropboxListFolder.ListFolderEntry currentFile);


        /// <summary>
        /// Initialize permission cache with team folder members and groups
        /// </summary>
        void InitializeTeamFolderMembers(List<DropboxListMembers.UserDetail> teamFolderMembers, List<DropboxListMembers.GroupDetail> teamFolderGroups = null);
    }
}
