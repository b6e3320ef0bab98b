/*
 * Describes one provisioned pair of metadata and data containers, held both by URI and by wrapper.
 * It also carries the encryption key, the temporary manifest and user-group map files, the package
 * size and count, and the result document ids. IMigrationApiJobManager stores and looks these up
 * by job id.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IProvisionedMigrationContainersInfo
    {
        bool IsFolder { get; set; }

        string MetadataContainerUri { get; set; }

        string DataContainerUri { get; set; }

        string EncryptionKey { get; set; }

        Guid ContainerId { get; set; }

        string ManifestTempFile { get; set; }

        string UserGroupMapTempFile { get; set; }

        long PackageSize { get; set; }

        int PackageCount { get; set; }

        List<string> DocumentIdsResults { get; set; }

        Guid ParentContainerId { get; set; }

        ICloudContainerWrapper MetadataContainer { get; set; }

        ICloudContainerWrapper DataContainer { get; set; }
    }
}
