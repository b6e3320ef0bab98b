/*
 * Walks a message object graph by reflection and removes a fixed marker string from every writable
 * string property. A string made only of the marker is set to null. Nested objects and the
 * elements of collection properties are visited recursively through their public properties.
 * Encodings, simple values and byte arrays are left untouched.
 */
using System;
using System.Collections;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Pst
{
    public static class PurviewStringConvertor
    {
        public static void ConvertMessageStrings(object message)
        {
            ConvertObjectRecursive(message);
        }

        static void ConvertObjectRecursive(object obj)
        {
            if (obj == null)
            {
                return;
            }
            foreach (var prop in obj.GetType().GetProperties())
            {
                var propType = prop.PropertyType;
                if (typeof(System.Text.Encoding).IsAssignableFrom(propType))
                {
                    continue;
                }
                // Read-only or indexed string properties fail this test, drop to the simple-type
                // check below, and are left as they are.
                if (propType == typeof(string) && prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                {
                    prop.SetValue(obj, CleanOtherOemString((string)prop.GetValue(obj)));
                    continue;
                }
                if (IsSimpleType(propType) || propType == typeof(byte[]))
                {
                    continue;
                }
                object propValue;
                try
                {
                    // A getter that throws only skips that property instead of ending the walk.
                    propValue = prop.GetValue(obj);
                }
                catch
                {
                    continue;
                }
                if (propValue == null)
                {
                    continue;
                }
                // Any IEnumerable that reaches this point counts as a collection, because strings
                // and byte arrays were filtered out above. Each element is visited, and null
                // elements return at the top of the recursion.
                if (IsCollection(propType))
                {
                    foreach (var value in (IEnumerable)propValue)
                    {
                        ConvertObjectRecursive(value);
                    }

                }
                else
                {
                    ConvertObjectRecursive(propValue);
                }
            } 
        }
        static string CleanOtherOemString(string str)
        {
            const string unprintableChar = "ï¿½";
            // Null and empty strings pass through unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            if (str == unprintableChar)
            {
                return null;
            }
            if (str.Contains(unprintableChar))
            {
                // Removes every occurrence; for example, "ab" followed by the marker and then "c"
                // becomes "abc".
                return str.Replace(unprintableChar, string.Empty);
            }
            return str;
        }

        static bool IsSimpleType(Type type)
            => type.IsPrimitive || type.IsEnum
               || type == typeof(string)
               || type == typeof(DateTime)
               || type == typeof(decimal)
               || type == typeof(Guid);

        static bool IsCollection(Type type)
        {
            return typeof(IEnumerable).IsAssignableFrom(type);
        }
    }
}
