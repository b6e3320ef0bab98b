/*
 * Overall state of one migration, which System.Text.Json writes by its enum name.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models.Events;

public class OverallMigrationStateInfo
{
    public string MigrationId { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MigrationProcessState State { get; set; }
}
