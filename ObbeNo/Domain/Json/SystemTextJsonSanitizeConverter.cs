using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace ObbeNo.Domain.Json;

/// <summary>
/// Reads a string with any markup tags taken out, so that a name or text sent by a client cannot
/// carry HTML into pages that show it; writes strings unchanged.
/// </summary>
public class SystemTextJsonSanitizeConverter : JsonConverter<string>
{
    private static readonly Regex s_TagRegex = new("<[^>]*>", RegexOptions.Compiled);

    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var value = reader.GetString();
        return value == null ? null : s_TagRegex.Replace(value, string.Empty);
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value);
    }
}
