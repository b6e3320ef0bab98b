/*
 * Describes a project's batches per connection: one destination overview and a list of source
 * overviews, with the project id, name and license key. The objects, the list and the strings all
 * start non-null.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetProjectBatchesOverviewResponse
    {
        public DestinationConnectionBatchesOverview DestinationConnection { get; set; } = new DestinationConnectionBatchesOverview();

        public Guid ProjectId { get; set; }

        public string ProjectName { get; set; } = string.Empty;

        public string LicenseKey { get; set; } = string.Empty;

        public List<SourceConnectionBatchesOverview> SourceConnections { get; set; } = new();
    }
}
