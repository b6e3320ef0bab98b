/*
 * Names kinds of Vault request; Export shares CreateExport's underlying value.
 */
namespace MelveVia.Migrate.Migration.Google.Vault
{
    public enum VaultRequestType
    {
        CreateMatter, CloseMatter, DeleteMatter, CreateExport, DeleteExport, CreateHold, DeleteHold, Download,
        Export = CreateExport
    }
}
