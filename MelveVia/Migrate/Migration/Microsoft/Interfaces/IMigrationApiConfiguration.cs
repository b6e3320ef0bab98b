namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable disable

/// <summary>
/// These json properties are produced by calling the internal sharepoint json service api
/// </summary>
public interface IMigrationApiConfiguration
{
    /// <summary>
    /// Host, ParentSite, SiteUrl and ParentWebUrl are read-only, while the ids can be set after
    /// loading.
    /// </summary>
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
    /// <summary>
    /// Call this before using the ids to start a migration job.
    /// </summary>
    void Validate();
}
