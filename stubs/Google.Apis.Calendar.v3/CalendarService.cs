// Stands in for the Calendar API v3 client (package Google.Apis.Calendar.v3), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see CalendarApi.cs).
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Calendar.v3;

/// <summary>
/// Mirrors the shape of the Calendar v3 client: a service owns four resource objects, and each
/// resource builds request objects that pass an HTTP verb, a path template and an optional body to
/// a shared base class. Path and query values are marked with RequestParameter attributes. Only
/// some of the library's resources, methods, parameters and scopes exist here.
/// </summary>
public class CalendarService : LocalApiService
{
    public CalendarService(Initializer initializer) : base(initializer, new CalendarApi())
    {
        Events = new EventsResource(this);
        CalendarList = new CalendarListResource(this);
        Calendars = new CalendarsResource(this);
        Acl = new AclResource(this);
    }

    public override string Name => "calendar";

    /// <summary>
    /// The library's default base URI ends in calendar/v3/, and its request paths leave that prefix
    /// out. Here the base URI stops at the host, and each path template carries calendar/v3 itself.
    /// </summary>
    protected override string DefaultBaseUri => "https://www.googleapis.com/";

    public virtual EventsResource Events { get; }

    public virtual CalendarListResource CalendarList { get; }

    public virtual CalendarsResource Calendars { get; }

    public virtual AclResource Acl { get; }

    public static class Scope
    {
        /// <summary>
        /// The library's Scope class also has read-only and narrower scopes. This stub has only the
        /// full calendar scope.
        /// </summary>
        public const string Calendar = "https://www.googleapis.com/auth/calendar";
    }
}

public class EventsResource(IClientService service)
{
    public virtual ListRequest List(string calendarId) => new(service, calendarId);

    public virtual ImportRequest Import(Event body, string calendarId) => new(service, body, calendarId);

    public virtual UpdateRequest Update(Event body, string calendarId, string eventId) => new(service, body, calendarId, eventId);

    public virtual PatchRequest Patch(Event body, string calendarId, string eventId) => new(service, body, calendarId, eventId);

    /// <summary>
    /// The library's request classes override MethodName, HttpMethod and RestPath and register
    /// their parameters in InitParameters. Here the verb, path and body go straight to the base
    /// constructor. This list request also lacks many of the library's query options, such as
    /// singleEvents, orderBy and syncToken.
    /// </summary>
    public class ListRequest(IClientService service, string calendarId)
        : LocalApiRequest<Events>(service, "GET", "calendar/v3/calendars/{calendarId}/events", null)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;

        [RequestParameter("iCalUID", RequestParameterType.Query)]
        public virtual string ICalUID { get; set; }

        [RequestParameter("eventTypes", RequestParameterType.Query)]
        public virtual Repeatable<EventTypesEnum> EventTypesList { get; set; }

        [RequestParameter("timeMin", RequestParameterType.Query)]
        public virtual DateTimeOffset? TimeMinDateTimeOffset { get; set; }

        [RequestParameter("timeMax", RequestParameterType.Query)]
        public virtual DateTimeOffset? TimeMaxDateTimeOffset { get; set; }

        [RequestParameter("showDeleted", RequestParameterType.Query)]
        public virtual bool? ShowDeleted { get; set; }

        [RequestParameter("alwaysIncludeEmail", RequestParameterType.Query)]
        public virtual bool? AlwaysIncludeEmail { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        public enum EventTypesEnum
        {
            [StringValue("default")] Default,
            [StringValue("focusTime")] FocusTime,
            [StringValue("fromGmail")] FromGmail,
            [StringValue("outOfOffice")] OutOfOffice,
            [StringValue("workingLocation")] WorkingLocation,
        }
    }

    public class ImportRequest(IClientService service, Event body, string calendarId)
        : LocalApiRequest<Event>(service, "POST", "calendar/v3/calendars/{calendarId}/events/import", body)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;

        [RequestParameter("supportsAttachments", RequestParameterType.Query)]
        public virtual bool? SupportsAttachments { get; set; }

        [RequestParameter("conferenceDataVersion", RequestParameterType.Query)]
        public virtual int? ConferenceDataVersion { get; set; }
    }

    public class UpdateRequest(IClientService service, Event body, string calendarId, string eventId)
        : LocalApiRequest<Event>(service, "PUT", "calendar/v3/calendars/{calendarId}/events/{eventId}", body)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;

        [RequestParameter("eventId", RequestParameterType.Path)]
        public virtual string EventId { get; } = eventId;

        [RequestParameter("sendNotifications", RequestParameterType.Query)]
        public virtual bool? SendNotifications { get; set; }

        [RequestParameter("sendUpdates", RequestParameterType.Query)]
        public virtual SendUpdatesEnum? SendUpdates { get; set; }

        [RequestParameter("supportsAttachments", RequestParameterType.Query)]
        public virtual bool? SupportsAttachments { get; set; }

        [RequestParameter("conferenceDataVersion", RequestParameterType.Query)]
        public virtual int? ConferenceDataVersion { get; set; }

        public enum SendUpdatesEnum
        {
            [StringValue("all")] All,
            [StringValue("externalOnly")] ExternalOnly,
            [StringValue("none")] None,
        }
    }

    public class PatchRequest(IClientService service, Event body, string calendarId, string eventId)
        : LocalApiRequest<Event>(service, "PATCH", "calendar/v3/calendars/{calendarId}/events/{eventId}", body)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;

        [RequestParameter("eventId", RequestParameterType.Path)]
        public virtual string EventId { get; } = eventId;

        [RequestParameter("sendNotifications", RequestParameterType.Query)]
        public virtual bool? SendNotifications { get; set; }

        [RequestParameter("sendUpdates", RequestParameterType.Query)]
        public virtual SendUpdatesEnum? SendUpdates { get; set; }

        [RequestParameter("supportsAttachments", RequestParameterType.Query)]
        public virtual bool? SupportsAttachments { get; set; }

        [RequestParameter("conferenceDataVersion", RequestParameterType.Query)]
        public virtual int? ConferenceDataVersion { get; set; }

        public enum SendUpdatesEnum
        {
            [StringValue("all")] All,
            [StringValue("externalOnly")] ExternalOnly,
            [StringValue("none")] None,
        }
    }
}

public class CalendarListResource(IClientService service)
{
    public virtual ListRequest List() => new(service);

    public virtual GetRequest Get(string calendarId) => new(service, calendarId);

    public class ListRequest(IClientService service)
        : LocalApiRequest<CalendarList>(service, "GET", "calendar/v3/users/me/calendarList", null)
    {
        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }
    }

    public class GetRequest(IClientService service, string calendarId)
        : LocalApiRequest<CalendarListEntry>(service, "GET", "calendar/v3/users/me/calendarList/{calendarId}", null)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;
    }
}

public class CalendarsResource(IClientService service)
{
    public virtual GetRequest Get(string calendarId) => new(service, calendarId);

    public virtual InsertRequest Insert(Data.Calendar body) => new(service, body);

    public class GetRequest(IClientService service, string calendarId)
        : LocalApiRequest<Data.Calendar>(service, "GET", "calendar/v3/calendars/{calendarId}", null)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;
    }

    public class InsertRequest(IClientService service, Data.Calendar body)
        : LocalApiRequest<Data.Calendar>(service, "POST", "calendar/v3/calendars", body)
    {
    }
}

public class AclResource(IClientService service)
{
    public virtual ListRequest List(string calendarId) => new(service, calendarId);

    public virtual InsertRequest Insert(AclRule body, string calendarId) => new(service, body, calendarId);

    public class InsertRequest(IClientService service, AclRule body, string calendarId)
        : LocalApiRequest<AclRule>(service, "POST", "calendar/v3/calendars/{calendarId}/acl", body)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;

        [RequestParameter("sendNotifications", RequestParameterType.Query)]
        public virtual bool? SendNotifications { get; set; }
    }

    public class ListRequest(IClientService service, string calendarId)
        : LocalApiRequest<Acl>(service, "GET", "calendar/v3/calendars/{calendarId}/acl", null)
    {
        [RequestParameter("calendarId", RequestParameterType.Path)]
        public virtual string CalendarId { get; } = calendarId;

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }
}
