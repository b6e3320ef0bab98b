/*
 * Holds filter and paging options for reading event logs, with defaults used when a field is
 * omitted.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Request;

public class GetEventLogsRequest
{
    public string MachineName { get; set; } = string.Empty;

    /// <summary>
    /// JSON carries the enum as a member name, and Information is the threshold when none is sent.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventLogLevel MinLevel { get; set; } = EventLogLevel.Information;

    public string NextPageToken { get; set; } = string.Empty;

    public int MaxRecords { get; set; } = 50;
}
