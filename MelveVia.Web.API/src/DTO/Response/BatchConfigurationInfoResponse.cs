/*
 * Describes a batch configuration for display: its project, batch type, source and destination
 * connections, and flags for hosting, failure-item retry and super-admin access. It also carries
 * the current migration state. Both connections start as new empty objects rather than null.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.Enums;

namespace MelveVia.Web.API.DTO.Response;

public class BatchConfigurationInfoResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public MigrationItemsBatchType ItemsBatchType { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public ConnectionDto SourceConnection { get; set; } = new ConnectionDto();
    public ConnectionDto DestinationConnection { get; set; } = new ConnectionDto();
    public bool IsHosted { get; set; }
    public bool FeatureFailureItemsRetryEnabled { get; set; }
    public bool IsSuperAdmin { get; set; }

    /// <summary>
    /// The migration state is written to JSON as its enum name, not its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MigrationProcessState MigrationState { get; set; }
}
