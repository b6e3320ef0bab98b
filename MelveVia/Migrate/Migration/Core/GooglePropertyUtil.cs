using System.Text;
using Google.Apis.Drive.v2.Data;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Stores long values as several Drive properties, because each key plus value must fit 124
/// bytes.
/// </summary>
public class GooglePropertyUtil {
    // The values of the metadata properties are limited to 124 bytes (each character may have varying size).
    public static List<Property> CreateSplitProperties(string propertyName, string value)
    {
        var result = new List<Property>();
        var split = 2;
        // The room for the value shrinks with the key length, e.g. a 24-byte key leaves 100
        // bytes for the first part.
        var maxLength = CharsThatFit(value, 124 - Encoding.UTF8.GetByteCount(propertyName));
        result.Add(new Property
                       {
                           Key = propertyName,
                           Value = value.Substring(0, maxLength >= value.Length ? value.Length : maxLength),
                           Visibility = "PUBLIC"
                       });
        value = maxLength >= value.Length ? string.Empty : value.Substring(maxLength);
        while (!string.IsNullOrEmpty(value)) {
            // Extra parts are named "-PART2", "-PART3" and so on. A longer key leaves less room,
            // so a part can hold fewer characters than the first one.
            var splitPropertyName = propertyName + "-PART" + split.ToString();
            maxLength = CharsThatFit(value, 124 - Encoding.UTF8.GetByteCount(splitPropertyName));
            result.Add(new Property
                           {
                               Key = splitPropertyName,
                               Value = value.Substring(0, maxLength >= value.Length ? value.Length : maxLength),
                               Visibility = "PUBLIC"
                           });
            value = maxLength >= value.Length ? string.Empty : value.Substring(maxLength);
            split++;
        }
        return result;
    }

    private static int CharsThatFit(string value, int maxBytes)
    {
        var count = 0;
        var bytes = 0;
        while (count < value.Length) {
            var step = char.IsHighSurrogate(value[count]) && count + 1 < value.Length && char.IsLowSurrogate(value[count + 1]) ? 2 : 1;
            var size = Encoding.UTF8.GetByteCount(value.Substring(count, step));
            if (bytes + size > maxBytes) {
                break;
            }
            bytes += size;
            count += step;
        }
        return count;
    }

    /// <summary>
    /// Puts a value back together by appending "-PART2", "-PART3" and so on in order, stopping at
    /// the first missing number; a gap drops all later parts.
    /// </summary>
    public static string GetSplitPropertyValue(IList<Property> fProperties, Property property)
    {
        var value = property.Value;
        var i = 2;
        var nextProperty = property.Key + "-PART" + i.ToString();
        while (fProperties.FirstOrDefault(a => nextProperty == a.Key) != null) {
            value += fProperties.FirstOrDefault(a => nextProperty == a.Key).Value;
            i++;
            nextProperty = property.Key + "-PART" + i.ToString();
        }

        return value;
    }
}
