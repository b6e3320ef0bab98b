/*
 * Reports the report generation state for a configuration's migration item, with an optional
 * generation time and a failure-items flag.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events;

public class GenerateReportCompletedInfo
{
    public Guid ConfigurationId { get; set; }
    public string MigrationItemId { get; set; }

    /// <summary>
    /// System.Text.Json serializes this property by its enum name.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public GenerateReportState GenerateReportState { get; set; }
    public DateTime? GeneratedOn { get; set; }
    public bool IsFailureItemsReport { get; set; }
}
