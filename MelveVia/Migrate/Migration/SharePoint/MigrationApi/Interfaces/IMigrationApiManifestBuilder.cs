/*
 * Declares a builder that places items into provisioned containers and writes package streams for
 * them. GetCreateManifestContainer picks a container from the folder flag, file size, original
 * location and batch mode. CreateItem adds each IManifestArguments to that container. The export
 * settings, requirements, system data, manifest and user-group map are produced as streams.
 * Containers is a blocking queue shared with consumers, and a status is recorded and read back per
 * document id.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IMigrationApiManifestBuilder
    {
        void SetConfiguration(IMigrationApiConfiguration migrationApiConfiguration);

        void ResetManifest();

        void RecordItem(string documentId, int status);

        /// <summary>
        /// Blocking queue of manifests containers YOU may add to or take from me, just don't alter me
        /// </summary>
        BlockingCollection<PackageWrapper> Containers { get; set; }

        IProvisionedMigrationContainersInfo GetCreateManifestContainer(
            bool isFolder,
            long fileSize,
            string originalLocation,
            bool isBatch);

        void CreateItem(IManifestArguments manifestArguments, IProvisionedMigrationContainersInfo container);

        Stream ExportSettings(MigrationApiExportSettings migrationApiExportSettings);

        Stream Requirements();

        Stream SystemData();

        Stream Manifest(string filePath);

        Stream UserGroupMap(string filePath);

        bool IsContainerClosed(System.Guid containerId);

        void Clear(bool disposeContainerTracker = false);

        /// <summary>
        /// The job manager's own Initialise also takes this builder, so the two hold references to
        /// each other.
        /// </summary>
        void Initialise(IMigrationApiJobManager migrationApiJobManager);

        void ThrowIfError();

        void Close(System.Action checkExceptions);

        int GetItemStatus(string documentId);

        bool CloseContainer();
    }
}
