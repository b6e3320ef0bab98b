namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

/// <summary>
/// One Drove Config base.
/// </summary>
public interface IOneDriveConfigBase
{
    /// <summary>
    /// Name of domain 
    /// </summary>
    string DomainName { get; set; }

    /// <summary>
    /// User has provided site root url.
    /// </summary>
    string AuthenticateUrl { get; set; }

    /// <summary>
    /// Gets or sets the server relative URL.
    /// </summary>
    /// <value>
    /// The server relative URL.
    /// </value>
    string ServerRelativeUrl { get; set; }

    /// <summary>
    /// Gets the list URL.
    /// </summary>
    /// <value>
    /// The list URL.
    /// </value>
    string ListTitle { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is team site.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is team site; otherwise, <c>false</c>.
    /// </value>
    bool IsTeamSite { get; }
}
