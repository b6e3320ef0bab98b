/*
 * Declares the settable data for one migrated item: identity, location, timestamps, author and
 * editor, permission assignments, size, metadata and version history.
 * IMigrationApiManifestBuilder.CreateItem takes an instance together with a provisioned container.
 * Every member is a read-write property, so a caller can fill in an instance before passing it on.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IManifestArguments
    {
        string InitializationVector { get; set; }

        string Md5Hash { get; set; }

        SPObjectType SpObjectType { get; set; }

        string Id { get; set; }

        string ListItemUniqueId { get; set; }

        string Path { get; set; }

        string Name { get; set; }

        DateTime TimeCreated { get; set; }

        DateTime TimeLastModified { get; set; }

        DeploymentAssignmentExtended Author { get; set; }

        DeploymentAssignmentExtended ModifiedBy { get; set; }

        string OriginalLocation { get; set; }

        string SourceFileHash { get; set; }

        List<DeploymentAssignmentExtended> DeploymentAssignments { get; set; }

        /// <summary>
        /// Kept apart from DeploymentAssignments, so an item can carry its own assignments and its
        /// parent's side by side.
        /// </summary>
        List<DeploymentAssignmentExtended> ParentDeploymentAssignments { get; set; }

        string AzureId { get; set; }

        string ParentFolderId { get; set; }

        DeploymentRoles DeploymentRoles { get; set; }

        long FileSize { get; set; }

        int ListItemId { get; set; }

        Dictionary<string, object> Metadata { get; set; }

        bool IsFolder { get; set; }

        string Description { get; set; }

        string Title { get; set; }

        string Version { get; set; }

        List<ManifestArgumentsVersion> Versions { get; set; }

        string CheckInComment { get; set; }
    }
}
