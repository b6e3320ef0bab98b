/*
 * Turns an object's JsonProperty-annotated public properties into query text by reflection.
 * ToQueryString builds escaped key=value pairs keyed by each JSON name, and ToQueryKeys lists only
 * those names. Both include inherited attributes and throw ArgumentNullException for a null
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

internal static class ObjectExtensions
{
    public static string ToQueryString(this object source, string prefix)
    {
        if (source == null) throw new ArgumentNullException(StringResolver.Resolve(-1142977528));
        var dictionary = new Dictionary<string, object>();
        var parameters = source.GetType().GetProperties();
        foreach (var property in parameters)
        {
            var attributes = property.GetCustomAttributes(typeof(JsonPropertyAttribute), true);
            foreach (var att in attributes)
            {
                // Assigning by key means a later property with the same JSON name overwrites an
                // earlier one instead of throwing.
                dictionary[((JsonPropertyAttribute)att).PropertyName] = property.GetValue(source, null);
            }
        }
        // Properties whose value is null are left out. Key and value both pass through
        // Uri.EscapeDataString, so a value "a b" becomes "a%20b" before the pairs are joined.
        return string.Join(StringResolver.Resolve(-1142970143), dictionary.Where(item => item.Value != null).Select(item => Uri.EscapeDataString(item.Key) + StringResolver.Resolve(-1142966879) + Uri.EscapeDataString(item.Value.ToString())));
    }
    public static string ToQueryKeys(this object source, string prefix)
    {
        if (source == null) throw new ArgumentNullException(StringResolver.Resolve(-1142977485));
        var parameters = source.GetType().GetProperties().Where(parameter => parameter.CanRead).ToDictionary(parameter => parameter.Name, parameter => parameter.GetValue(source, null));
        var contextParameters = new Dictionary<string, object>();
        foreach (var property in source.GetType().GetProperties())
        {
            var attributes = property.GetCustomAttributes(typeof(JsonPropertyAttribute), true);
            foreach (var att in attributes)
            {
                // Add throws ArgumentException when two properties share a JSON name, unlike the
                // overwrite in ToQueryString. Property values are never read here.
                contextParameters.Add(((JsonPropertyAttribute)att).PropertyName, null);
            }
        }
        return string.Join(StringResolver.Resolve(-1142969817), contextParameters.Keys);
    }
}
