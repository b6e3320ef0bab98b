// Stands in for the Calendar API v3's server side (see CalendarService.cs): what the local folder does with its
// calls. Calendars are the domain's; each user's calendar list is users/<user>/calendarList, and the user's primary
// calendar (id: the address, 'primary' to them, in UTC) is made on first use. A new calendar also enters the
// calendar list; an import replaces the event of the same iCalUID; event lists answer the iCalUID, time range,
// deleted and event type filters.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Calendar.v3;

internal sealed class CalendarApi() : LocalApi("calendar/v3/", "calendar")
{
    protected override string ItemsField(string[] collection) => "items";

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (call.User is { } user)
        {
            // 'me' and 'primary' are the caller's own list and calendar.
            s = s.Select((p, i) => p == "primary" && i == 1 && s[0] == "calendars" || p == "me" && i == 1 && s[0] == "users" ? user : p).ToArray();
            call = call.With(s);
            if (call.Store.Read(new[] { "calendars", user }) == null)
            {
                var primary = new JObject { ["id"] = user, ["summary"] = user, ["timeZone"] = "UTC" };
                call.Store.Write(new[] { "calendars", user }, primary);
                call.Store.Write(new[] { "users", user, "calendarList", user }, new JObject(primary) { ["primary"] = true, ["accessRole"] = "owner" });
            }
        }
        if (s is ["calendars"] && call.Method == "POST")
        {
            var calendar = call.Body;
            calendar["id"] ??= call.Store.NewId() + "@group.calendar.google.com";
            var created = Create(call, s, calendar);
            call.Store.Write(new[] { "users", call.User ?? "me", "calendarList", (string)created["id"] }, new JObject
            {
                ["id"] = created["id"],
                ["summary"] = created["summary"],
                ["description"] = created["description"],
                ["timeZone"] = created["timeZone"],
            });
            return created;
        }
        if (s is ["calendars", _, "events", "import"] && call.Method == "POST")
        {
            var events = s[..3];
            var evt = call.Body;
            var existing = call.Store.List(events).FirstOrDefault(e => (string)e["iCalUID"] == (string)evt["iCalUID"] && evt["iCalUID"] != null);
            evt["id"] = existing?["id"] ?? call.Store.NewId();
            evt["iCalUID"] ??= evt["id"] + "@google.com";
            evt["eventType"] ??= "default";
            evt["status"] ??= "confirmed";
            return Create(call, events, evt);
        }
        return Rest(call);
    }

    protected override bool Include(LocalCall call, string[] collection, JObject item)
    {
        if (collection[^1] != "events")
        {
            return true;
        }
        var types = call.Query.GetValueOrDefault("eventTypes");
        return (call["iCalUID"] == null || (string)item["iCalUID"] == call["iCalUID"])
            && (call["showDeleted"] == "true" || (string)item["status"] != "cancelled")
            && (types == null || types.Contains((string)item["eventType"] ?? "default"))
            && (call["timeMin"] == null || End(item) is not { } end || end >= DateTimeOffset.Parse(call["timeMin"]))
            && (call["timeMax"] == null || Start(item) is not { } start || start < DateTimeOffset.Parse(call["timeMax"]));
    }

    private static DateTimeOffset? Start(JObject evt) => When(evt["start"]);

    private static DateTimeOffset? End(JObject evt) => When(evt["end"]);

    private static DateTimeOffset? When(JToken time) =>
        DateTimeOffset.TryParse((string)time?["dateTime"] ?? (string)time?["date"], out var value) ? value : null;
}
