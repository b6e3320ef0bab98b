/*
 * Permission entry serialized with one-letter JSON names for email address, role and type.
 */
using System.Text.Json.Serialization;

namespace MelveVia.Migrate.Migration.Core.RestoreBackup;

public class Permission
{

    [JsonPropertyName("e")]
    public string? EmailAddress { get; set; }

    [JsonPropertyName("r")]
    public string? Role { get; set; }

    [JsonPropertyName("t")]
    public string? Type { get; set; }
}
