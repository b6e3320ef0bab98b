namespace MelveVia.Migrate.Migration.ExchangeWS.PowerShell;

/// <summary>
///     The <see cref="UnifiedGroupFields" /> class is used to map all the Office365 Unified group attribute names
/// </summary>
public class UnifiedGroupFields
{
    /// <summary>
    ///     SharePointSiteUrl: SharePoint team site url
    /// </summary>
    public const string SharePointSiteUrl = "SharePointSiteUrl";

    /// <summary>
    ///     Alias: Team mail address
    /// </summary>
    public const string Alias = "Alias";

    /// <summary>
    ///     DisplayName: Team display name
    /// </summary>
    public const string DisplayName = "DisplayName";
}
