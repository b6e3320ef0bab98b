/*
 * Adds an Overwrite flag to the fields inherited from BaseToolsRequest.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class ImportMigrationItemsFromSourceRequest : BaseToolsRequest
    {
        public bool Overwrite { get; set; }
    }
}
