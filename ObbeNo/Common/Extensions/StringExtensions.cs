using System.Text.Json;

namespace ObbeNo.Common.Extensions;

/// <summary>
/// Names as the web API's JSON writes them.
/// </summary>
public static class StringExtensions
{
    /// <summary>
    /// The name with its first letters in lower case, as JsonNamingPolicy.CamelCase gives it.
    /// </summary>
    public static string ToCamelCase(this string value)
    {
        return JsonNamingPolicy.CamelCase.ConvertName(value ?? string.Empty);
    }
}
