/*
 * Turns one downloaded iCalendar text into a saved appointment and records each outcome in the
 * calendar export results. The appointment's Id and MessageId are the download URL, and the parser
 * fills the remaining fields on the same object. Calendar containers are saved through
 * SaveCalendarResult, and calendar-level errors go through SaveCalendarError.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class OracleCommunicationsAppointmentProcessor : IOracleCommunicationsAppointmentProcessor
    {
        private static readonly Logger Logger = LogManager.GetLogger("Export.Oracle.Communications.Calendar");
        private UserConfiguration _userConfiguration;
        private IUserStatistics _userStatistics;
        private Core.Configuration _configuration;
        public OracleCommunicationsAppointmentProcessor(Core.Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            _configuration = configuration;
            _userStatistics = userStatistics;
            _userConfiguration = userConfiguration;
        }


        public void ProcessAppointment(string downloadUrl, string calendarName, string icsText)
        {
            InternalAppointment appointment = new InternalAppointment(_configuration, _userConfiguration?.ImportName)
            {
                Id = downloadUrl,
                MessageId = downloadUrl,
                CalendarName = calendarName
            };
            try
            {
                // The parser is given the appointment itself and writes into it, so its return
                // value is not needed.
                ICalParser iCalParser = new ICalParser(_configuration, _userConfiguration, appointment, appointment.Id);
                _ = iCalParser.ParseICalEvent(icsText);
                // Id starts as the download URL, so it is null only if that URL was null or
                // parsing cleared it; the throw sends such items to the error result below.
                if (appointment.Id == null)
                {
                    throw new OracleCommunicationExporterException("Missing Id " + icsText);
                }

                appointment.Save();
                // The success result is written only after Save returns, so an item that fails to
                // save is recorded as an error instead.
                ItemResult.SaveCalendarExportResult(_configuration, _userStatistics, appointment.Id, _userConfiguration.ImportName, "Download appointment item : " + appointment.Title);
            }
            catch (Exception ex)
            {
                // Parse, missing-Id and save failures all end here and are logged, so the caller
                // never sees them.
                ItemResult.SaveCalendarExportResult(_configuration, _userStatistics, appointment?.Id, _userConfiguration.ImportName, "Error Download appointment item : " + appointment?.Title, ex);
                Logger.Error(ex, "Create Calendar Failed, Migrate Mailbox, Oracle OCCS Process Calendar");
            }
        }

        public void SaveCalendarResult(InternalCalendar calendar, bool recordSuccessCount = true)
        {
            calendar.Save();
            // The calendar exporter passes false, so saving a calendar container does not count as
            // an appointment success.
            if (recordSuccessCount)
            {
                _userStatistics.AppointmentExportSuccess++;
            }
        }

        public void SaveCalendarError(InternalCalendar calendar, Exception ex = null)
        {
            // Accepts a null calendar, which the exporter passes when a whole calendar or the
            // calendar list fails.
            ItemResult.SaveCalendarExportResult(_configuration, _userStatistics, calendar?.Id, _userConfiguration.ImportName, "Error Calendar  " + calendar?.Name, ex);
        }
    }
}
