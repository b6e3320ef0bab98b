namespace MelveVia.Migrate.Migration.Core;

/// <summary>
///     Class SharePointSiteDetail.
/// </summary>
public class SharePointSiteDetail
{
    /// <summary>
    ///     Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    public string? Title { get; set; }

    /// <summary>
    ///     Gets or sets the collection administrators.
    /// </summary>
    /// <value>The collection administrators.</value>
    public List<SharePointUser>? CollectionAdministrators { get; set; }
}
