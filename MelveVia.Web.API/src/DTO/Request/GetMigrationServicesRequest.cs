/*
 * Paging, sorting and filtering for a migration services list; an unset request means page 1 of
 * 10, by "name".
 */
using System.Text.Json.Serialization;
using MelveVia.Web.API.Attributes;
using MelveVia.Grpc.Common.Models.Enums;
using ObbeNo.Common.Models;

namespace MelveVia.Web.API.DTO.Request;

public class GetMigrationServicesRequest
{
  public int PageSize { get; set; } = 10;
  public int PageNumber { get; set; } = 1;
  public string SortColumn { get; set; } = "name";
  /// <summary>
  /// The direction is read and written as its enum name, not as a number.
  /// </summary>
  [JsonConverter(typeof(JsonStringEnumConverter))]
  public SortDirection SortDirection { get; set; } = SortDirection.ASC;
  public string Filter { get; set; } = string.Empty;
}
