/*
 * Describes a request to restart one migration item, found by configuration id and import name,
 * with a parallel mode and trace and retry-failed flags. The configuration id carries an
 * authorization mapping, and the name defaults to empty.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class RestartMigrationItemRequest
{
    private string migrationItemImportName = string.Empty;

    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public string MigrationItemImportName
    {
        get => migrationItemImportName;
        set => migrationItemImportName = value;
    }

    /// <summary>
    /// JsonStringEnumConverter lets the JSON give the mode as its member name instead of only a
    /// number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ParallelMigrationType ParallelMigrationType { get; set; }
    public bool EnableTrace { get; set; }
    public bool RetryFailedItemsMode { get; set; }
}
