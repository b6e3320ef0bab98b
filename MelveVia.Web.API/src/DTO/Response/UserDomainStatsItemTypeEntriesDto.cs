using MelveVia.Migrate.Migration.Core;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the UserDomainStatsItemTypeEntries object.
/// </summary>
public class UserDomainStatsItemTypeEntriesDto
{
    /// <summary>
    ///     Gets or sets the UserId.
    /// </summary>
    public string UserId { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the ItemType.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MessageType ItemType { get; set; }

    /// <summary>
    ///     Gets or sets the SizeByte.
    /// </summary>
    public long SizeByte { get; set; }

    /// <summary>
    ///     Gets or sets the Count.
    /// </summary>
    public long Count { get; set; }
}
