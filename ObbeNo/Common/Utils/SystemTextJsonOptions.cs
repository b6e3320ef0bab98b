using System.Text.Json;

namespace ObbeNo.Common.Utils;

/// <summary>
/// Shared System.Text.Json settings.
/// </summary>
public static class SystemTextJsonOptions
{
    public static readonly JsonSerializerOptions CamelCase = new(JsonSerializerDefaults.Web);
}
