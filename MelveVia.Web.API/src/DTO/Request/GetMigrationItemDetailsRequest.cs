/*
 * Collects filter, sort and paging options for querying the migration item details of one
 * configuration. Enum fields go through JSON as member names, and most fields carry defaults, so a
 * sparse request still binds.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Web.API.Attributes;
using ObbeNo.Common.Models;
using System;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Request;

public class GetMigrationItemDetailsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    /// <summary>
    /// String filters default to empty rather than null when omitted.
    /// </summary>
    public string UserId { get; set; } = string.Empty;
    public string SearchDetails { get; set; } = string.Empty;
    /// <summary>
    /// Unlike the other strings, this one has no default, so omitting it leaves null.
    /// </summary>
    public string? SortingColumn { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SortDirection SortDirection { get; set; } = SortDirection.Ascending;
    /// <summary>
    /// No initializer, so an omitted status takes the enum's zero value.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MigrationResultType MigrationItemStatus { get; set; }
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MigrationType MigrationType { get; set; }
    public int PageNumber { get; set; } = 1;
    /// <summary>
    /// A request that omits it asks for the largest possible page, int.MaxValue items, starting
    /// from page 1.
    /// </summary>
    public int PageSize { get; set; } = int.MaxValue;
    public string SlaveId { get; set; } = string.Empty;
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ParallelMigrationType ParallelMigrationType { get; set; }
    /// <summary>
    /// Archive fields default to off and zero when not sent.
    /// </summary>
    public bool IsArchive { get; set; } = false;
    public int ArchiveId { get; set; } = 0;
}
