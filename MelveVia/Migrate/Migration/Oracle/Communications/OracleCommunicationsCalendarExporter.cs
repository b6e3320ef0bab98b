/*
 * Exports a user's calendars over CalDAV. ProcessCalendars lists the user's calendar collections
 * with a PROPFIND. For each collection, a REPORT calendar-query gets its .ics item hrefs and
 * display name, every item is downloaded with a GET and handed to the appointment processor, and
 * then the calendar itself is saved. Errors are caught separately for the listing, each calendar
 * and each item, so one failure does not stop the rest. The appointment processor is created only
 * when the user has an import name.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class OracleCommunicationsCalendarExporter : OracleCommunicationsBaseExporter
    {
        private static Logger Logger = LogManager.GetLogger("Export.Oracle.Communications.Calendar");

        private IOracleCommunicationsAppointmentProcessor _appointmentProcessor;

        private string CalendarEndpoint
        {
            get
            {
                return _configuration.OracleCommunicationsCalendarEndpoint + "caldav/";
            }
        }

        protected override string Username { get { return _configuration.OracleCommunicationsCalendarUsername; } }
        protected override string Password { get { return _configuration.OracleCommunicationsCalendarPassword; } }

        public OracleCommunicationsCalendarExporter(Core.Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, Core.Interfaces.IImportMonitor monitor) : base(configuration, userConfiguration, statistics, monitor)
        {
            InitWebRequestHelper(new OracleCommunicationsWebRequestHelper(configuration, Username, Password));

            if (UserId != null)
            {
                InitAppointmentProcessor(new OracleCommunicationsAppointmentProcessor(configuration, _userConfiguration, _userStatistics));
            }
        }

        public void InitAppointmentProcessor(IOracleCommunicationsAppointmentProcessor appointmentProcessor)
        {
            _appointmentProcessor = appointmentProcessor;
        }

        public void ProcessCalendars()
        {
            try
            {
                // Passing null makes GetCalendars use the user's own export address.
                GetCalendars(null)?.ForEach(ProcessCalendar);
            }
            catch (Exception ex)
            {
                // A failed listing is recorded with no calendar, so its Id and name are null.
                _appointmentProcessor.SaveCalendarError(null, ex);
                Logger.Error(ex, "Error - Public folders import, Oracle OCCS Process Calendars", UserId);
            }

            if (_monitor != null)
            {
                _monitor.ProcessCalendar(_userStatistics);
            }
        }

        private void ProcessCalendar(string uri)
        {
            try
            {
                List<string> calendarNames = GetCalendarIds(uri, out string calendarName);
                // Trailing slashes are trimmed first, so both .../Calendar and .../Calendar/ mark
                // the main calendar, whose Id is the user's import address and whose Name is the
                // shared main calendar name.
                bool mainCalendar = uri.TrimEnd('/').EndsWith("/Calendar");

                InternalCalendar calendar = new InternalCalendar(_configuration, UserId)
                {
                    Id = mainCalendar ? AsUserEmailHelper.ImportExportAsEmailAddress(UserId, _configuration.ImportDomain, false) : calendarName,
                    Name = mainCalendar ? InternalCalendar.MAIN_CALENDAR : calendarName
                };

                if (calendarNames != null)
                {
                    // Each item is fetched and stored separately; item errors are recorded against
                    // this calendar and do not stop the loop.
                    calendarNames.ForEach(caId => ProcessAppointment(caId, calendar));
                }

                // Saved after its items, with false so the calendar itself adds nothing to the
                // appointment success count.
                _appointmentProcessor.SaveCalendarResult(calendar, false);
            }
            catch (Exception ex)
            {
                _appointmentProcessor.SaveCalendarError(null, ex);
                Logger.Error(ex, "Error - Migrate Mailbox, Oracle OCCS Process Calendar : ", UserId);
            }
        }

        private void ProcessAppointment(string icsUri, InternalCalendar calendar)
        {
            try
            {
                string actionInfo = "Get Appointment ";
                // The href is rewritten onto the calendar endpoint for the download, but the
                // original href is kept as the appointment Id.
                string downloadEndpoint = RemoveStart(icsUri);

                string icsText = Execute(actionInfo, downloadEndpoint, "GET");

                _appointmentProcessor.ProcessAppointment(icsUri, calendar.Name, icsText);
            }
            catch (Exception ex)
            {
                _appointmentProcessor.SaveCalendarError(calendar, ex);
                Logger.Error(ex, "Copy Appointment : ");
            }
        }

        public List<string> GetCalendars(string userEmail)
        {
            string reqBody = "<propfind xmlns=\"DAV:\"><prop><resourcetype/></prop></propfind>";
            string reqMethod = "PROPFIND";
            string contentType = "text/xml";
            // Targets the user's collection under the caldav/ endpoint; the PROPFIND body asks
            // only for resource types.
            string response = Execute("Get Calendar User Calendar List", CalendarEndpoint + (userEmail ?? UserEmail) + "/", reqMethod, contentType, reqBody);

            XmlDocument responseXml = new XmlDocument();
            responseXml.LoadXml(response);

            // GetElementsByTagName matches the qualified name, so only href elements written
            // without a prefix are found here.
            return responseXml.GetElementsByTagName("href")
                .Cast<XmlNode>()
                .Where(href =>
                {
                    string hrefText = href?.InnerText ?? string.Empty;
                    IEnumerable<string> exclusions = new[] { "/" + UserEmail + "/" }.Concat(_configuration.OracleCommunicationsCalendarExclusions);
                    // Keeps only collection hrefs ending in a slash, minus the user's own root and
                    // any configured suffix, compared case-insensitively. For user address U, an
                    // href ending /U/ is dropped, while /U/Work/ stays unless an exclusion such as
                    // Work/ matches it.
                    return hrefText.EndsWith("/") && exclusions.All(exclusion => !hrefText.EndsWith(exclusion, StringComparison.OrdinalIgnoreCase));
                })
                .Select(href => { return href.InnerText; })
                .ToList();
        }

        /// <summary>
        /// Returns the .ics hrefs of one calendar collection and sets name to its display name.
        /// </summary>
        private List<string> GetCalendarIds(string uri, out string name)
        {
            string reqBody = @"<C:calendar-query xmlns:D='DAV:' xmlns:C='urn:ietf:params:xml:ns:caldav'>
                <D:prop>
                    <D:getetag/>
                </D:prop>
                <C:filter>
                    <C:comp-filter name='VCALENDAR'/>
                </C:filter>
            </C:calendar-query>";

            string response = Execute("Get calendar ", RemoveStart(uri), "REPORT", "application/xml", reqBody);

            XmlDocument xml = new XmlDocument();
            xml.LoadXml(response);

            // Without a displayname element, the name falls back to the last non-empty path
            // segment, so .../caldav/user/Work/ gives Work.
            name = xml.GetElementsByTagName("displayname").Cast<XmlNode>().FirstOrDefault()?.InnerText ?? uri.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries).Last();

            // Here the match is on the d:href qualified name, so only hrefs written with that
            // exact prefix are found, and only those ending in .ics count as items.
            return xml.GetElementsByTagName("d:href")
                    .Cast<XmlNode>()
                    .Where(href => href.InnerText?.EndsWith(".ics") ?? false)
                    .Select(href => { return href.InnerText; }
                ).ToList();

        }

        private string RemoveStart(string uri)
        {
            string firstHttps = "https://";
            int index = uri.IndexOf(firstHttps);
            return CalendarEndpoint + uri.Substring(index + firstHttps.Length);
        }
    }
}
