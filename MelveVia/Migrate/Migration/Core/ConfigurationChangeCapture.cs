namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using Newtonsoft.Json;

    using NLog;

    using MelveVia.Migrate.Common;

    /// <summary>
    /// Captures configuration settings that differ from sample configuration values.
    /// </summary>
    public static class ConfigurationChangeCapture
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets changed non-secret configuration properties from the sample defaults.
        /// </summary>
        /// <param name="configuration">The active configuration.</param>
        /// <returns>Changed configuration properties.</returns>
        public static IReadOnlyList<ConfigurationChange> GetChangedSettings(Configuration configuration)
        {
            // A null configuration gives an empty list rather than an exception.
            if (configuration == null) {
                return new List<ConfigurationChange>();
            }

            Configuration sampleConfiguration = Configuration.GetSampleConfiguration();
            List<ConfigurationChange> changes = new List<ConfigurationChange>();
            // Top-level properties get no prefix. Nested sections are named like
            // "Deprovisioning.X" so the same property name from different sections stays distinct.
            AddChanges(changes, configuration, sampleConfiguration, string.Empty);
            AddChanges(changes, configuration.Deprovisioning, sampleConfiguration.Deprovisioning, nameof(Configuration.Deprovisioning) + ".");
            AddChanges(changes, configuration.FileFilterOptions, sampleConfiguration.FileFilterOptions, nameof(Configuration.FileFilterOptions) + ".");

            // Ordinal sort gives a stable, culture-independent order for reports and the UI.
            // Entries with an empty category sort first.
            return changes.OrderBy(c => c.Category, StringComparer.Ordinal).ThenBy(c => c.DisplayName, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Adds changed properties from the supplied classes.
        /// </summary>
        /// <typeparam name="T">Configuration class type.</typeparam>
        /// <param name="changes">Changed setting list.</param>
        /// <param name="value">Active configuration object.</param>
        /// <param name="sample">Sample configuration object.</param>
        /// <param name="propertyPrefix">Prefix for report property names.</param>
        private static void AddChanges<T>(List<ConfigurationChange> changes, T value, T sample, string propertyPrefix)
        {
            // A missing section on either side yields no changes for that section rather than
            // reporting every property in it.
            if (value == null || sample == null) {
                return;
            }

            // Only properties carrying ConfigurationAttribute (inherited lookups included) are
            // compared. All other public properties of T are ignored.
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.GetCustomAttributes(typeof(ConfigurationAttribute), true).Length != 0)) {
                // A failure on one property is logged and skipped, so a single unreadable value
                // does not stop the rest of the capture.
                try {
                    // Indexers and write-only properties cannot be read with GetValue(source,
                    // null), so they are skipped.
                    if (!property.CanRead || property.GetIndexParameters().Length != 0) {
                        continue;
                    }

                    ConfigurationAttribute configurationAttribute = (ConfigurationAttribute)property.GetCustomAttributes(typeof(ConfigurationAttribute), true).First();
                    // Encrypted and sanitized settings are skipped before any value is read, so
                    // secret values never reach the change list or its display strings.
                    if (configurationAttribute.Encrypt || configurationAttribute.Sanitize) {
                        continue;
                    }

                    if (property.GetCustomAttributes(typeof(ExcludeFromChangeCaptureAttribute), true).Length != 0) {
                        continue;
                    }

                    if (property.GetCustomAttributes(typeof(PersistedFileAttribute), true).Length != 0) {
                        continue;
                    }

                    string sampleValue = SerializePropertyValue(property, configurationAttribute, sample);
                    string currentValue = SerializePropertyValue(property, configurationAttribute, value);
                    if (string.Equals(sampleValue, currentValue, StringComparison.Ordinal)) {
                        continue;
                    }

                    string currentDisplayValue = DisplayPropertyValue(property, configurationAttribute, value);
                    string sampleDisplayValue = DisplayPropertyValue(property, configurationAttribute, sample);
                    // Properties without a ReportingLayoutAttribute fall back to the prefixed
                    // property name as display name and an empty category.
                    ReportingLayoutAttribute reportingLayout = property.GetCustomAttributes(typeof(ReportingLayoutAttribute), false).OfType<ReportingLayoutAttribute>().FirstOrDefault();
                    changes.Add(new ConfigurationChange {
                        PropertyName = propertyPrefix + property.Name,
                        DisplayName = string.IsNullOrEmpty(reportingLayout?.Name) ? propertyPrefix + property.Name : reportingLayout.Name,
                        Category = reportingLayout?.Category ?? string.Empty,
                        CurrentValue = TruncateDisplayValue(currentDisplayValue),
                        DefaultValue = TruncateDisplayValue(sampleDisplayValue),
                    });
                } catch (Exception ex) {
                    _logger.Warn(ex, "Unable to capture configuration change for property {PropertyName}", property.Name);
                }
            }
        }

        /// <summary>
        /// Converts a property value into a stable comparison string.
        /// </summary>
        /// <param name="property">Property being serialized.</param>
        /// <param name="configurationAttribute">Property configuration metadata.</param>
        /// <param name="source">Object containing the property.</param>
        /// <returns>Serialized property value.</returns>
        private static string SerializePropertyValue(PropertyInfo property, ConfigurationAttribute configurationAttribute, object source)
        {
            object value = property.GetValue(source, null);
            // Lists of strings, ints and name/value pairs are sorted before comparing, so a
            // reordered list with the same items does not count as a change. For example, [b, a]
            // and [a, b] both compare as "[a, b]".
            if (value is System.Collections.Generic.List<string> stringList) {
                return "[" + string.Join(", ", stringList.OrderBy(item => item, StringComparer.Ordinal)) + "]";
            }

            if (value is System.Collections.Generic.List<int> intList) {
                return "[" + string.Join(", ", intList.OrderBy(item => item)) + "]";
            }

            if (value is System.Collections.Generic.List<NameValueStringPair> nameValueList) {
                // Each pair is flattened to "Name=Value" before sorting. Two lists with the same
                // pairs in a different order therefore compare equal.
                return "[" + string.Join(", ", nameValueList.Select(item => item.Name + "=" + item.Value).OrderBy(item => item, StringComparer.Ordinal)) + "]";
            }

            // All other types compare by their display string, so null and an empty string both
            // become "" and count as unchanged.
            return DisplayPropertyValue(property, configurationAttribute, source);
        }

        /// <summary>
        /// Converts a property value into a UI display string.
        /// </summary>
        /// <param name="property">Property being serialized.</param>
        /// <param name="configurationAttribute">Property configuration metadata.</param>
        /// <param name="source">Object containing the property.</param>
        /// <returns>Display property value.</returns>
        private static string DisplayPropertyValue(PropertyInfo property, ConfigurationAttribute configurationAttribute, object source)
        {
            object value = property.GetValue(source, null);
            if (value == null) {
                return string.Empty;
            }

            // Display keeps the stored order, unlike the sorted comparison string. So a reported
            // change can show values whose only difference from the default is not their order.
            if (value is System.Collections.Generic.List<string> stringList) {
                return "[" + string.Join(", ", stringList) + "]";
            }

            if (value is System.Collections.Generic.List<int> intList) {
                return "[" + string.Join(", ", intList) + "]";
            }

            if (value is System.Collections.Generic.List<NameValueStringPair> nameValueList) {
                return "[" + string.Join(", ", nameValueList.Select(item => item.Name + "=" + item.Value)) + "]";
            }

            if (value is DateTime dateValue) {
                // Round-trip format keeps the full precision and kind of dates, so they compare
                // and display the same everywhere.
                return dateValue.ToString("o");
            }

            if (configurationAttribute.SerializeAsJson) {
                return JsonConvert.SerializeObject(value);
            }

            // Other collections are shown as JSON, because ToString would only give the type name.
            if (value is IEnumerable && !(value is string)) {
                return JsonConvert.SerializeObject(value);
            }

            return value.ToString();
        }

        /// <summary>
        /// Limits very long display values for frontend readability.
        /// </summary>
        /// <param name="value">Display value.</param>
        /// <returns>Bounded display value.</returns>
        private static string TruncateDisplayValue(string value)
        {
            const int maximumDisplayLength = 256;
            if (value == null || value.Length <= maximumDisplayLength) {
                return value;
            }

            // Values over 256 characters are cut to 256 UTF-16 units, then the original length is
            // appended. For example, a 300-character value becomes its first 256 characters
            // followed by "...[300]". The helper takes the cut length as a bound so surrogate
            // pairs are not split.
            return StringUtil.SafelyTruncateUtf16String(value, maximumDisplayLength) + "...[" + value.Length + "]";
        }
    }
}
