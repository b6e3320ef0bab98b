using System;
using System.Reflection;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core
{
    // The half of ProjectLevelReportEntry that holds the IUserStatistics
    // operations. An entry is one row of a project report, held in memory and filled by the report
    // writer, so it has no stored row of its own: Load only takes the user id and Delete keeps nothing.
    public partial class ProjectLevelReportEntry
    {
        public void Delete()
        {
            // Nothing is stored for a report row.
        }

        public bool HasExportErrors() => TotalExportFailure > 0;

        public bool HasImportErrors() => TotalImportFailure > 0;

        public bool HasItemResults() =>
            TotalExportSuccess + TotalExportFailure + TotalExportWarnings
            + TotalImportSuccess + TotalImportFailure + TotalImportWarnings > 0;

        public void Load(string userId)
        {
            UserId = userId;
        }

        /// <summary>
        /// Adds amount to the int or long counter named field. An unknown field, or one that is
        /// not a counter, throws ArgumentException.
        /// </summary>
        public void StoreIncrement(string field, long amount = 1)
        {
            PropertyInfo property = FindProperty(field);
            if (property.PropertyType == typeof(int))
            {
                property.SetValue(this, checked((int)((int)property.GetValue(this) + amount)));
            }
            else if (property.PropertyType == typeof(long))
            {
                property.SetValue(this, (long)property.GetValue(this) + amount);
            }
            else
            {
                throw new ArgumentException($"{field} is not a counter", nameof(field));
            }
        }

        /// <summary>
        /// Sets the property named field, converting value to its type.
        /// </summary>
        public void UpdateItem(string field, object value)
        {
            PropertyInfo property = FindProperty(field);
            Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object converted = value == null || target.IsInstanceOfType(value)
                ? value
                : target.IsEnum
                    ? Enum.Parse(target, value.ToString())
                    : Convert.ChangeType(value, target);
            property.SetValue(this, converted);
        }

        public void UpdateStatus(string message, MigrationState state = MigrationState.InProgress)
        {
            Status = message;
            State = state;
        }

        public void IncrementSizeImported(long amount)
        {
            SizeImported += amount;
        }

        public void IncrementSizeExported(long amount)
        {
            SizeExported += amount;
        }

        public int CompareTo(UserStatistics that)
        {
            return string.CompareOrdinal(UserId, that?.UserId);
        }

        /// <summary>
        /// Orders by user id against another entry or a UserStatistics; any other type throws.
        /// </summary>
        public int CompareTo(object that)
        {
            return that switch
            {
                null => 1,
                ProjectLevelReportEntry entry => string.CompareOrdinal(UserId, entry.UserId),
                UserStatistics statistics => CompareTo(statistics),
                _ => throw new ArgumentException("Not a report entry or user statistics", nameof(that))
            };
        }

        private PropertyInfo FindProperty(string field)
        {
            PropertyInfo property = string.IsNullOrEmpty(field)
                ? null
                : GetType().GetProperty(field, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
            {
                throw new ArgumentException($"No field {field} on a report entry", nameof(field));
            }
            return property;
        }
    }
}
