/*
 * Carries paging, sorting and filter options for listing connections. Unset values default to page
 * 1 of 10 items, sorted by created date, newest first.
 */
using System.Text.Json.Serialization;

using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.Common.Models;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Request object to get connections.
/// </summary>
public class GetRemoteConnectionsRequest
{
    public int PageSize { get; set; } = 10;

    public int PageNumber { get; set; } = 1;

    public string SortColumn { get; set; } = ConnectionSortingColumns.CreatedDate;

    /// <summary>
    /// The converter reads and writes SortDirection as its enum name, such as "Desc".
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public SortDirection SortDirection { get; set; } = SortDirection.Desc;

    public string Filter { get; set; } = string.Empty;
}
