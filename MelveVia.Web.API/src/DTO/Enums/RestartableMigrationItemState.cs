/*
 * JsonStringEnumConverter writes these states to JSON by name, not by number; the values are
 * Failed = 5 and Stopped = 6.
 */
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Enums;

[JsonConverter(typeof(JsonStringEnumConverter<RestartableMigrationItemState>))]
public enum RestartableMigrationItemState
{
    Failed = 5,
    Stopped
}
