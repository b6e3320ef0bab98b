/*
 * Configuration holders and one helper for SharePoint Migration API import and export.
 * MigrationApiConfiguration derives its host, parent site and web path from the site URL at
 * construction. Its list, web, site and root folder IDs are assigned afterwards, and Validate
 * checks them before use. MigrationApiExportConfiguration fixes the list's absolute path from its
 * list URL when constructed. MigrationApiExportContainer derives a per-node container name and
 * deletes that container through a retry executer.
 */
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;

using System;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader
{
    public class ManifestReaderOptions : IManifestReaderOptions
    {
        #region Constructors

        public ManifestReaderOptions()
        {
        }

        #endregion Constructors

        #region Public Properties

        public string ManifestPath { get; set; }
        public string SiteUrl { get; set; }
        public Guid ListId { get; set; }

        #endregion Public Properties
    }

    public class MigrationApiExportDocumentLibrary
    {
        #region Public Properties

        public string RootFolderId { get; set; }
        public string ScopeId { get; set; }

        #endregion Public Properties
    }
}

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    /// <summary>
    /// Only the site URL is fixed at construction; every Guid property starts as Guid.Empty until a
    /// caller assigns it.
    /// </summary>
    public class MigrationApiConfiguration : Microsoft.Interfaces.IMigrationApiConfiguration
    {
        #region Fields

        private readonly string host;
        private readonly string parentSite;
        private readonly string parentWebUrl;
        private string listServerRelativePath;
        private string listServerRelativePathLastSegment;
        private string listUrl;
        private Guid listId;
        private readonly string siteUrl;
        private Guid rootFolderParentId;
        private Guid rootFolderId;
        private Guid webId;
        private Guid siteId;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The configuration for a Migration to SharePoint
        /// </summary>
        /// <param name="siteUrl"></param>
        public MigrationApiConfiguration(
            string siteUrl)
        {
            Migrate.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));

            this.siteUrl = siteUrl;

            var siteUri = new Uri(SiteUrl);
            this.parentSite = $"{siteUri.Scheme}://{siteUri.Host}";
            this.parentWebUrl = siteUri.AbsolutePath;
            this.host = siteUri.Host;
        }

        #endregion Constructors

        #region Public Properties

        public string Host => this.host;
        public string ParentSite => this.parentSite;
        public string ParentWebUrl => this.parentWebUrl;

        public string ListUrl { get => this.listUrl; set => this.listUrl = value; }
        public string ListServerRelativePath { get => this.listServerRelativePath; set => this.listServerRelativePath = value; }
        public string ListServerRelativePathLastSegment { get => this.listServerRelativePathLastSegment; set => this.listServerRelativePathLastSegment = value; }

        public Guid SiteId { get => this.siteId; set => this.siteId = value; }
        public string SiteUrl => this.siteUrl;

        public Guid RootFolderParentId { get => this.rootFolderParentId; set => this.rootFolderParentId = value; }
        public Guid RootFolderId { get => this.rootFolderId; set => this.rootFolderId = value; }
        public Guid WebId { get => this.webId; set => this.webId = value; }
        public Guid ListId { get => this.listId; set => this.listId = value; }

        /// <summary>
        /// Guids format as lowercase hyphenated text here, so host "host.example" gives
        /// "host.example/&lt;site guid&gt;/&lt;web guid&gt;". Unset IDs appear as all-zero Guids
        /// rather than failing.
        /// </summary>
        public string MicrosoftGraphSiteIdentifier => $"{Host}/{SiteId}/{WebId}";

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Call this after the IDs have been assigned. The checks run in a fixed order, so when
        /// several IDs are missing the first failing check (RootFolderParentId) is the one
        /// reported.
        /// </summary>
        public void Validate()
        {
            Migrate.Common.ThrowIf.Argument.IsEmpty(
                this.RootFolderParentId, nameof(this.RootFolderParentId));

            Migrate.Common.ThrowIf.Argument.IsEmpty(
                this.RootFolderId, nameof(this.RootFolderId));

            Migrate.Common.ThrowIf.Argument.IsEmpty(
                this.WebId, nameof(this.WebId));

            Migrate.Common.ThrowIf.Argument.IsEmpty(
               this.ListId, nameof(this.ListId));

            Migrate.Common.ThrowIf.Argument.IsEmpty(
               this.SiteId, nameof(this.SiteId));

            Migrate.Common.ThrowIf.Argument.IsEmpty(
              this.MicrosoftGraphSiteIdentifier, nameof(MicrosoftGraphSiteIdentifier));
        }

        #endregion Public Methods
    }

    /// <summary>
    /// The site URL, list ID and list URL are required at construction. The batch limits, scan
    /// flags and callbacks are optional settings that callers may overwrite.
    /// </summary>
    public class MigrationApiExportConfiguration : Microsoft.Interfaces.IMigrationExportConfiguration
    {
        #region Fields

        /// <summary>
        /// Defaults for the batch limits; the setters accept any int without range checks.
        /// </summary>
        private int maxItemsPerBatch = 1_000_000;
        private int maxItemsMultiUrl = 10_000;
        private string listUrl;
        private readonly string siteUrl;

        private readonly Guid listId;
        #endregion Fields

        #region Constructors

        public MigrationApiExportConfiguration(string siteUrl, Guid listId, string listUrl)
        {
            Migrate.Common.ThrowIf.Argument.IsEmpty(siteUrl, nameof(siteUrl));
            Migrate.Common.ThrowIf.Argument.IsEmpty(listId, nameof(listId));
            Migrate.Common.ThrowIf.Argument.IsEmpty(listUrl, nameof(listUrl));
            
            this.siteUrl = siteUrl;
            this.ListUrl = listUrl;
            this.listId = listId;

            // ListUrl must be absolute for this Uri to parse. AbsolutePath is computed only here,
            // so assigning ListUrl later leaves AbsolutePath pointing at the constructor's URL.
            var uri = new Uri(this.ListUrl);
            this.AbsolutePath = uri.AbsolutePath;
        }

        #endregion Constructors

        #region Public Properties

        public Guid ListId => this.listId;
        public int MaxItemsPerBatch { get => this.maxItemsPerBatch; set => this.maxItemsPerBatch = value; }
        public int MaxItemsMultiUrl { get => this.maxItemsMultiUrl; set => this.maxItemsMultiUrl = value; }
        public string ListUrl { get => this.listUrl; set => this.listUrl = value; }
        public string SiteUrl => this.siteUrl;

        public bool IsEnvironmentScan { get; set; }

        public Migration.Microsoft.Models.Delegates.ProcessReportItemDelegate ProcessItem { get; set; }
        public Migration.Core.EnvironmentScan.SharePoint.SharePointScanProcessUserContext SharePointUserContext { get; set; }

        public bool IsGoogleSharedDrive { get; set; }

        #endregion Public Properties

        public string AbsolutePath { get; }
    }

    /// <summary>
    /// Both methods derive the container name from the node ID, so a container named for export can
    /// be found again for deletion.
    /// </summary>
    public static class MigrationApiExportContainer
    {
        #region Logger

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(typeof(MigrationApiExportContainer).FullName);

        #endregion Logger

        #region Public Methods

        public static string GetManifestContainerName(string nodeId)
        {
            Migrate.Common.ThrowIf.Argument.IsEmpty(nodeId, nameof(nodeId));
            // Hyphens are stripped and the result is lowercased. For example, nodeId "AB-12-cd"
            // becomes "sourceab12cd".
            return $"{"source"}{nodeId.Replace("-", string.Empty)}".ToLowerInvariant();
        }

        /// <summary>
        /// Removes the node's export container (GetManifestContainerName), retrying through the
        /// executer; a container that is not there is no error.
        /// </summary>
        public static void Delete(ICloudBlobClientWrapper blobClientWrapper, Migrate.Common.IRetryExecuter retryExecuter, string nodeId)
        {
            Migrate.Common.ThrowIf.Argument.IsNull(blobClientWrapper, nameof(blobClientWrapper));
            Migrate.Common.ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));

            // The deleter carries the client and the container name, so its parameterless
            // DeleteContainer can be handed to the retry executer as the unit of work. The name is
            // computed once, before any retry.
            var deleter = new ContainerDeleter { blobClientWrapper = blobClientWrapper, containerName = GetManifestContainerName(nodeId) };
            retryExecuter.Execute(deleter.DeleteContainer, $"Delete export container {deleter.containerName}");
        }

        #endregion Public Methods

        #region Nested Types

        /// <summary>
        /// Holds the state that each retry attempt of DeleteContainer reads.
        /// </summary>
        private sealed class ContainerDeleter
        {
            public ICloudBlobClientWrapper blobClientWrapper;
            public string containerName;

            internal void DeleteContainer()
            {
                // Logs only when the call reports that a container was actually removed. A missing
                // container returns false and passes silently.
                if (this.blobClientWrapper.GetContainerReference(this.containerName).DeleteIfExists())
                {
                    MigrationApiExportContainer.Logger.Debug("Container {0} deleted", this.containerName);
                }
            }
        }

        #endregion Nested Types
    }
}
