/*
 * Exposes a blob's stored content hash as raw bytes.
 */
namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IBlobProperties
    {
        byte[] ContentHash { get; }
    }
}
