namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The iCalendar (RFC 5545) markers and property names that ICalParser looks for; property
    /// names match a line by prefix, so "DTSTART" matches "DTSTART;TZID=...:".
    /// </summary>
    public static class CalendarConstant
    {
        public const string VCALENDARBEGIN = "BEGIN:VCALENDAR";
        public const string VCALENDAREND = "END:VCALENDAR";
        public const string VEVENTBEGIN = "BEGIN:VEVENT";
        public const string VEVENTEND = "END:VEVENT";
        public const string VTIMEZONEBEGIN = "BEGIN:VTIMEZONE";
        public const string VTIMEZONEEND = "END:VTIMEZONE";
        public const string VALARMBEGIN = "BEGIN:VALARM";
        public const string VALARMEND = "END:VALARM";

        public const string DTSTART = "DTSTART";
        public const string DTEND = "DTEND";
        public const string DTDUE = "DUE";
        public const string TAGCOMPLETED = "COMPLETED";
        public const string RECURRENCEID = "RECURRENCE-ID";
        public const string RRULE = "RRULE";
        public const string ORGANIZER = "ORGANIZER";
        public const string ATTENDEES = "ATTENDEE";
        public const string TAGSEQUENCE = "SEQUENCE";
        public const string TAGSTATUS = "STATUS";
        public const string TAGPERCENTCOMPLETED = "PERCENT-COMPLETE";
        public const string CLASS = "CLASS";
        public const string CLASSPRIVATE = "PRIVATE";
        public const string CLASSCONFIDENTIAL = "CONFIDENTIAL";
        public const string TRANSP = "TRANSP";
        public const string CATEGORIES = "CATEGORIES";
        public const string LOCATION = "LOCATION";
        public const string SUMMARY = "SUMMARY";
        public const string DESCRIPTION = "DESCRIPTION";
        public const string TRIGGER = "TRIGGER";
        public const string RELATED_START = "RELATED=START";
        public const string RELATED_END = "RELATED=END";
        public const string VALUEDATE = "VALUE=DATE";

        /// <summary>
        /// Lines written for a recurrence exception: {0} is a UTC time in the DEFAULT format.
        /// </summary>
        public const string RDATE = "RDATE:{0}";
        public const string EXDATE = "EXDATE:{0}";

        /// <summary>
        /// The UTC date-time format of iCalendar values.
        /// </summary>
        public const string DEFAULT = "yyyyMMdd'T'HHmmss'Z'";

        /// <summary>
        /// The escaped line break inside a value; it also separates the parts of CATEGORIES.
        /// </summary>
        public const string SPLITFORCATEGORIES = "\\n";

        /// <summary>
        /// Joins an attendee's address and response type in the To and Cc lists.
        /// </summary>
        public const string CHARATTENDEESPLITER = "|";
    }
}
