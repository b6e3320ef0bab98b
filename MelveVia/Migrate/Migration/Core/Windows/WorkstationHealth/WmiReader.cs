/*
 * Fills a model object from a WMI query whose shape comes from attributes on the model type. Read
 * takes the WMI class name from T's class attribute and collects the names of the properties
 * marked for querying. It builds a SELECT with BuildQuery, runs it through ReadRaw, and copies
 * each returned name/value pair onto the matching property. Along the way it converts types and
 * totals summed properties across rows. Any failure after the attribute check is logged and turns
 * into default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;
using MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Interface;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth
{
    public class WmiReader : IWmiReader
    {
        private readonly Logger _logger = LogManager.GetLogger(nameof(WmiReader));

        /// <summary>
        /// With no marked properties the query selects every column, e.g. class Foo with [A, B]
        /// gives "SELECT A, B FROM Foo", and with [] gives "SELECT * FROM Foo".
        /// </summary>
        private string BuildQuery(string className, List<string> propertyNames)
        {
            var selectList = propertyNames.Any() ? string.Join(", ", propertyNames.ToArray()) : "*";
            return string.Format("SELECT {0} FROM {1}", selectList, className);
        }

        /// <summary>
        /// Flattens every returned object into one list, so several instances produce repeated
        /// names in sequence; null values become empty strings.
        /// </summary>
        public List<WmiDeviceInfoResult> ReadRaw(string query)
        {
            var results = new List<WmiDeviceInfoResult>();
            using var searcher = new ManagementObjectSearcher(query);
            foreach (var managementObject in searcher.Get())
            {
                foreach (var property in managementObject.Properties)
                {
                    results.Add(new WmiDeviceInfoResult()
                    {
                        Name = property.Name,
                        Value = property.Value != null ? property.Value.ToString() : string.Empty
                    });
                }
            }

            return results;
        }

        public T Read<T>() where T : new()
        {
            var classAttribute = Attribute.GetCustomAttribute(typeof(T), typeof(WmiClassAttribute)) as WmiClassAttribute;
            // This check sits outside the try, so a missing attribute reaches the caller instead
            // of being logged.
            if (classAttribute == null)
            {
                throw new ArgumentException("No WMI class attribute defined!");
            }

            try
            {
                var instance = new T();
                var properties = instance.GetType().GetProperties();
                var queriedProperties = new List<string>();
                // Summed properties start at zero and gather that name's value from every returned
                // row.
                var sums = new Dictionary<string, ulong>();
                foreach (var property in properties)
                {
                    if (Attribute.IsDefined(property, typeof(SystemInfoPropertyAttribute)))
                    {
                        queriedProperties.Add(property.Name);
                    }

                    if (Attribute.IsDefined(property, typeof(SumOfSystemInfoPropertiesAttribute)))
                    {
                        sums.Add(property.Name, 0);
                    }
                }

                var query = BuildQuery(classAttribute.WmiClassName, queriedProperties);
                foreach (var result in ReadRaw(query))
                {
                    _logger.Debug(";WMI-Class:;{0};WMI-Property:;{1};WMI-Value:;{2}", classAttribute.WmiClassName, result.Name, result.Value);
                    // Matching is case-insensitive, and returned names with no model property are
                    // ignored.
                    var targetProperty = properties.FirstOrDefault(p => string.Equals(p.Name, result.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (targetProperty == null)
                    {
                        continue;
                    }

                    // This key lookup uses exact case, unlike the property match above.
                    if (sums.Keys.Contains(result.Name))
                    {
                        // Each row adds to the running total and the property is rewritten with
                        // it, e.g. rows of 4096 and 8192 leave 12288. An empty or non-numeric
                        // value throws here, and the whole read returns default.
                        sums[result.Name] += (ulong)Convert.ChangeType(result.Value.Trim(), typeof(ulong));
                        targetProperty.SetValue(instance, Convert.ChangeType(sums[result.Name], targetProperty.PropertyType));
                        continue;
                    }

                    // Strings take the trimmed value even when it is empty, while other types
                    // convert only from non-empty text. For non-summed properties a later row
                    // overwrites an earlier one.
                    if (targetProperty.PropertyType == typeof(string))
                    {
                        targetProperty.SetValue(instance, result.Value.Trim());
                    }
                    else if (!string.IsNullOrEmpty(result.Value))
                    {
                        targetProperty.SetValue(instance, Convert.ChangeType(result.Value, targetProperty.PropertyType));
                    }
                }

                return instance;
            }
            catch (Exception ex)
            {
                // For reference-type models the caller receives null.
                _logger.Error(ex, "Creating {0} failed!", typeof(T));
                return default(T);
            }
        }
    }
}
