/*
 * Request naming the migration to start by its string id.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class StartMigrationRequest
    {
        public string MigrationId { get; set; }
    }
}
