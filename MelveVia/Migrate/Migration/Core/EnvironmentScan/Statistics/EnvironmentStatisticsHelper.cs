/*
 * Fills a new T by reflection from a column-to-value dictionary. Each public property whose name
 * appears as a key is assigned its value directly, with no type conversion, so the boxed type must
 * fit the property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public static class EnvironmentStatisticsHelper
    {
        public static T BuildFromDictionary<T>(Dictionary<string, object> values) where T : new()
        {
            T model = new();
            foreach (var property in typeof(T).GetProperties())
            {
                // Keys that are missing, null or DBNull leave the property at its default from the
                // parameterless constructor. An incompatible value type makes SetValue throw.
                if (values.ContainsKey(property.Name) && values[property.Name] != null &&
                    values[property.Name] is not DBNull)
                {
                    property.SetValue(model, values[property.Name]);
                }
            }
            return model;
        }
    }
}
