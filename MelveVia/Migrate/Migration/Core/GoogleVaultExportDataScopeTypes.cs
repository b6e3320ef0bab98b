namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The data scope of a Google Vault export.
    /// </summary>
    public enum GoogleVaultExportDataScopeTypes
    {
    }
}
