/*
 * Request for exporting migration history; CustomerId and ProjectId may be null, and IdItems lists
 * the item ids.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class ExportMigrationHistoryRequest
    {
        public Guid? CustomerId { get; set; }

        public Guid? ProjectId { get; set; }

        public string ImportDomain { get; set; }

        public List<string> IdItems { get; set; }
    }
}
