/*
 * Converts an XML attribute's trimmed text to T through Convert.ChangeType, and returns default(T)
 * when the attribute is null or its value is empty.
 */
using System;

internal sealed class AttributeParser
{
    public AttributeParser()
    {
    }

    internal static T ParseAttributeValue<T>(System.Xml.Linq.XAttribute attribute)
    {
        var value = default(T);
        var type = typeof(T);
        if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
        {
            // Convert.ChangeType cannot target Nullable<T>, so for int? the value is converted to
            // int instead; " 42 " then yields 42.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                var tmptype = new System.ComponentModel.NullableConverter(type);
                type = tmptype.UnderlyingType;
            }

            value = (T)Convert.ChangeType(attribute.Value.Trim(), type);
        }

        return value;
    }
}
