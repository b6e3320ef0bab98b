using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// The containers of one import package; the document id list starts empty, so items can be
    /// added to it at once.
    /// </summary>
    public class ProvisionedMigrationContainersInfo : IProvisionedMigrationContainersInfo
    {
        public bool IsFolder { get; set; }

        public string MetadataContainerUri { get; set; }

        public string DataContainerUri { get; set; }

        public string EncryptionKey { get; set; }

        public Guid ContainerId { get; set; }

        public string ManifestTempFile { get; set; }

        public string UserGroupMapTempFile { get; set; }

        public long PackageSize { get; set; }

        public int PackageCount { get; set; }

        public List<string> DocumentIdsResults { get; set; } = new List<string>();

        public Guid ParentContainerId { get; set; }

        public ICloudContainerWrapper MetadataContainer { get; set; }

        public ICloudContainerWrapper DataContainer { get; set; }
    }
}
