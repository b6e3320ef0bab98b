namespace MelveVia.Migrate.Migration.SharePoint.Export;

/// <summary>
/// Login-name prefixes of SharePoint principals that are not migratable users.
/// </summary>
public static class LocalisedAccessConstants
{
    /// <summary>
    /// Claims prefix of SharePoint app principals (add-ins and app-only access).
    /// </summary>
    public const string SharePointAppPrincipalLoginNamePrefix = "i:0i.t|ms.sp.ext|";
}
