using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

/// <summary>
/// The writing half: each item's SPObject elements go into its container's manifest file, and a
/// closed container whose packages are all written is handed to the job manager.
/// </summary>
public partial class MigrationApiManifestBuilder
{
    /// <summary>
    /// Appends the item's objects to the manifest file (inside the SPObjects element opened when
    /// the container was created) and remembers its principals for the user and group map.
    /// </summary>
    private void WriteManifestItem(IManifestArguments manifestArguments, IProvisionedMigrationContainersInfo container)
    {
        var principals = new[] { manifestArguments.Author, manifestArguments.ModifiedBy }
            .Concat(manifestArguments.DeploymentAssignments ?? Enumerable.Empty<DeploymentAssignmentExtended>())
            .Concat(manifestArguments.ParentDeploymentAssignments ?? Enumerable.Empty<DeploymentAssignmentExtended>())
            .Where(principal => principal != null && !string.IsNullOrEmpty(principal.PrincipalId));
        foreach (var principal in principals)
        {
            _userGroupAssignments.TryAdd(principal.PrincipalId, principal);
        }

        var fragment = new StringBuilder();
        foreach (var genericObject in GenericObjects(manifestArguments))
        {
            using var stream = XmlStream(typeof(SPGenericObject), genericObject, string.Empty, _xmlWriterSettings);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            fragment.Append(reader.ReadToEnd());
        }

        File.AppendAllText(container.ManifestTempFile, fragment.ToString());
    }

    /// <summary>
    /// Closes each closed container that has no package left in the queue: its manifest is
    /// finished, its failed items are dropped, it is handed to the job manager when items remain,
    /// and it is no longer tracked.
    /// </summary>
    private void ProcessContainers(IMigrationApiJobManager jobManager,
        ref ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo> resultsContainer,
        ref ConcurrentDictionary<Guid, System.Collections.Generic.List<string>> migrateds)
    {
        foreach (var containerPair in resultsContainer.Where(pair => IsContainerClosed(pair.Key)).ToList())
        {
            if (Containers.Any(package => package.Container.ContainerId == containerPair.Key))
            {
                continue;
            }

            CloseSpObjectsFile(containerPair.Value);
            RemoveFaultedItems(containerPair);

            if (containerPair.Value.DocumentIdsResults.Any())
            {
                jobManager.Add(containerPair.Value);
            }

            RemoveItems(containerPair.Value.DocumentIdsResults);
            resultsContainer.TryRemove(containerPair.Key, out _);
            migrateds.TryRemove(containerPair.Key, out _);
        }
    }
}
