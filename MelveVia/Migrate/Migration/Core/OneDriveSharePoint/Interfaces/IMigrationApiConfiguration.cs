/*
 * Describes the target site, web, list and root folder for a SharePoint Migration API job, with
 * ids and paths that can be set after construction, and a Validate call to check them before use.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IMigrationApiConfiguration
    {
        string Host { get; }
        string ListServerRelativePathLastSegment { get; set; }
        string ParentSite { get; }
        string SiteUrl { get; }
        Guid RootFolderParentId { get; set; }
        Guid RootFolderId { get; set; }
        Guid WebId { get; set; }
        Guid ListId { get; set; }
        string ParentWebUrl { get; }
        string ListUrl { get; set; }
        Guid SiteId { get; set; }
        string MicrosoftGraphSiteIdentifier { get; }
        string ListServerRelativePath { get; set; }

        void Validate();
    }
}
