// Stands in for the data classes of the Calendar API v3 client (package Google.Apis.Calendar.v3), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Calendar.v3.Data;

public class Event : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string ICalUID { get; set; }

    public virtual string Summary { get; set; }

    public virtual string Description { get; set; }

    public virtual string Location { get; set; }

    public virtual string Status { get; set; }

    public virtual string Visibility { get; set; }

    public virtual string Transparency { get; set; }

    public virtual string ColorId { get; set; }

    public virtual string EventType { get; set; }

    public virtual string HangoutLink { get; set; }

    public virtual string RecurringEventId { get; set; }

    public virtual int? Sequence { get; set; }

    public virtual bool? GuestsCanInviteOthers { get; set; }

    public virtual bool? GuestsCanModify { get; set; }

    public virtual bool? GuestsCanSeeOtherGuests { get; set; }

    public virtual IList<string> Recurrence { get; set; }

    public virtual EventDateTime Start { get; set; }

    public virtual EventDateTime End { get; set; }

    public virtual EventDateTime OriginalStartTime { get; set; }

    public virtual IList<EventAttendee> Attendees { get; set; }

    public virtual IList<EventAttachment> Attachments { get; set; }

    public virtual OrganizerData Organizer { get; set; }

    public virtual RemindersData Reminders { get; set; }

    public virtual ExtendedPropertiesData ExtendedProperties { get; set; }

    public virtual ConferenceData ConferenceData { get; set; }

    public class OrganizerData
    {
        public virtual string Email { get; set; }

        public virtual string DisplayName { get; set; }
    }

    public class RemindersData
    {
        public virtual bool? UseDefault { get; set; }

        public virtual IList<EventReminder> Overrides { get; set; }
    }

    public class ExtendedPropertiesData
    {
        [Newtonsoft.Json.JsonProperty("private")]
        public virtual IDictionary<string,string> Private__ { get; set; }

        public virtual IDictionary<string,string> Shared { get; set; }
    }

    public virtual string ETag { get; set; }
}

public class EventDateTime : IDirectResponseSchema
{
    public virtual string Date { get; set; }

    [Newtonsoft.Json.JsonProperty("dateTime")]
    public virtual string DateTimeRaw { get; set; }

    /// <summary>DateTimeRaw read and written as a time.</summary>
    [Newtonsoft.Json.JsonIgnore]
    public virtual DateTimeOffset? DateTimeDateTimeOffset
    {
        // Unparsable text reads as null in this stub, where the Google client throws.
        get => DateTimeOffset.TryParse(DateTimeRaw, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var value) ? value : null;
        set => DateTimeRaw = value?.ToString("yyyy-MM-ddTHH:mm:ss.fffK", System.Globalization.CultureInfo.InvariantCulture);
    }

    public virtual string TimeZone { get; set; }

    public virtual string ETag { get; set; }
}

public class EventAttendee : IDirectResponseSchema
{
    public virtual string Email { get; set; }

    public virtual string DisplayName { get; set; }

    public virtual string ResponseStatus { get; set; }

    public virtual bool? Organizer { get; set; }

    public virtual bool? Resource { get; set; }

    public virtual string ETag { get; set; }
}

public class EventAttachment : IDirectResponseSchema
{
    public virtual string FileId { get; set; }

    public virtual string FileUrl { get; set; }

    public virtual string MimeType { get; set; }

    public virtual string Title { get; set; }

    public virtual string ETag { get; set; }
}

public class EventReminder : IDirectResponseSchema
{
    public virtual string Method { get; set; }

    public virtual int? Minutes { get; set; }

    public virtual string ETag { get; set; }
}

public class Events : IDirectResponseSchema
{
    public virtual IList<Event> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class CalendarListEntry : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Summary { get; set; }

    public virtual string Description { get; set; }

    public virtual string TimeZone { get; set; }

    public virtual string BackgroundColor { get; set; }

    public virtual string ForegroundColor { get; set; }

    public virtual bool? Primary { get; set; }

    public virtual string ETag { get; set; }
}

public class CalendarList : IDirectResponseSchema
{
    public virtual IList<CalendarListEntry> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Calendar : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Summary { get; set; }

    public virtual string Description { get; set; }

    public virtual string TimeZone { get; set; }

    public virtual string ETag { get; set; }
}

public class AclRule : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Role { get; set; }

    public virtual ScopeData Scope { get; set; }

    public class ScopeData
    {
        public virtual string Type { get; set; }

        public virtual string Value { get; set; }
    }

    public virtual string ETag { get; set; }
}

public class Acl : IDirectResponseSchema
{
    public virtual IList<AclRule> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ConferenceData : IDirectResponseSchema
{
    public virtual string ConferenceId { get; set; }

    public virtual string Notes { get; set; }

    public virtual string Signature { get; set; }

    public virtual ConferenceSolution ConferenceSolution { get; set; }

    public virtual IList<EntryPoint> EntryPoints { get; set; }

    public virtual ConferenceParameters Parameters { get; set; }

    public virtual string ETag { get; set; }
}

public class ConferenceParameters : IDirectResponseSchema
{
    public virtual ConferenceParametersAddOnParameters AddOnParameters { get; set; }

    public virtual string ETag { get; set; }
}

public class ConferenceParametersAddOnParameters : IDirectResponseSchema
{
    public virtual IDictionary<string,string> Parameters { get; set; }

    public virtual string ETag { get; set; }
}

public class ConferenceSolution : IDirectResponseSchema
{
    public virtual string IconUri { get; set; }

    public virtual string Name { get; set; }

    public virtual ConferenceSolutionKey Key { get; set; }

    public virtual string ETag { get; set; }
}

public class ConferenceSolutionKey : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class EntryPoint : IDirectResponseSchema
{
    public virtual string AccessCode { get; set; }

    public virtual IList<string> EntryPointFeatures { get; set; }

    public virtual string EntryPointType { get; set; }

    public virtual string Label { get; set; }

    public virtual string MeetingCode { get; set; }

    public virtual string Passcode { get; set; }

    public virtual string Password { get; set; }

    public virtual string Pin { get; set; }

    public virtual string RegionCode { get; set; }

    public virtual string Uri { get; set; }

    public virtual string ETag { get; set; }
}
