/*
 * Names the three Vault migration kinds and declares a delegate that takes processed export info.
 */
namespace MelveVia.Migrate.Migration.Google.Vault
{
    public enum VaultMigrationType
    {
        Mail,
        Chat,
        Drive
    }

    public delegate void VaultExportProcessor(ProcessedExportInfo exportInfo);
}
