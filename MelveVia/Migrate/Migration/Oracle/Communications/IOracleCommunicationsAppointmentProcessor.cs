/*
 * Declares how calendar data is handed over: each appointment arrives as raw ICS text with its
 * source URL and calendar name, and a whole calendar as a result or an error.
 */
using System;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public interface IOracleCommunicationsAppointmentProcessor
    {
        void ProcessAppointment(string downloadUrl, string calendarName, string icsText);

        /// <summary>
        /// The success-count flag defaults to true.
        /// </summary>
        void SaveCalendarResult(InternalCalendar calendar, bool recordSuccessCount = true);

        void SaveCalendarError(InternalCalendar calendar, Exception ex = null);
    }
}
