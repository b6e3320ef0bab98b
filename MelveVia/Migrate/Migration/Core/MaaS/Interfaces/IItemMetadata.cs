/*
 * Metadata for one migrated item: a read-only id, plus type, data payload, user and domain.
 */
namespace MelveVia.Migrate.Migration.Core.MaaS.Interfaces
{
    public interface IItemMetadata
    {
        string Id { get; }
        string Type { get; set; }
        object Data { get; set; }
        string UserId { get; set; }
        string Domain { get; set; }
    }
}
