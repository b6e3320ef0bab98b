using System.Text.Json;

namespace ObbeNo.Common.Utils;

/// <summary>
/// Shared System.Text.Json settings.
/// </summary>
public static class SystemTextJsonOptions
{
    public static readonly JsonSerializerOptions CamelCase = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// camelCase names with enums read and written by name (their numbers are read too).
    /// </summary>
    public static readonly JsonSerializerOptions CamelCaseWithEnums = new(JsonSerializerDefaults.Web) { Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() } };
}
