/*
 * Carries an optional key, domain and destination platform for a license check, and the platform
 * is written in JSON as its enum member name rather than a number.
 */
using MelveVia.Migrate.Migration.Core;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion

public class LicenseCheckRequest
{
    public string? Key { get; set; }

    public string? Domain { get; set; }
    
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MigrationPlatformImport? DestinationPlatform { get; set; } = null;
}
