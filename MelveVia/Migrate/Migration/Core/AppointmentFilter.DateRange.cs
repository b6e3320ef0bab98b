using System;

namespace MelveVia.Migrate.Migration.Core;

public static partial class AppointmentFilter
{
    /// <summary>
    /// True when the appointment starts within the configured appointment date range (unset
    /// bounds do not limit, both are inclusive). A recurring appointment is always in range,
    /// because its later occurrences may fall within the range whatever its start.
    /// </summary>
    public static bool CheckAppointmentDateIsInRange(Configuration configuration, string id, string title,
        string recurrenceRule, DateTime startDate)
    {
        if (!string.IsNullOrEmpty(recurrenceRule) ||
            MailFilter.IsInRange(configuration.AppointmentsFromDate, configuration.AppointmentsToDate, startDate))
        {
            return true;
        }

        _logger.Debug("Skipping appointment outside the date range => id: {0} title: {1} start: {2}", id, title, startDate);
        return false;
    }
}
