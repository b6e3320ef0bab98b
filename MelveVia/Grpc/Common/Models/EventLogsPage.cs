/*
 * One page of event log entries, plus a token for fetching the next page.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System.Text.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace MelveVia.Grpc.Common.Models;

public class EventLogsPage
{
    public List<EventLogEntry> Events { get; set; } = new();
    public string NextPageToken { get; set; }
}


public class EventLogEntry
{
    public DateTime DateTime { get; set; }
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// System.Text.Json writes the level as its enum name rather than as a number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventLogLevel Level { get; set; }
}
