using System;
using System.Globalization;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// Reads a date setting written in the invariant culture; an empty or unreadable value gives false
/// and the default date.
/// </summary>
public static class DateHelper
{
    public static bool TryParse(string value, out DateTime date)
    {
        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);
    }
}
