namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The partition size of a Google Vault export.
    /// </summary>
    public enum GoogleVaultExportPartitionSizes
    {
    }
}
