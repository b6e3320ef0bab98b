// Stands in for the People API's server side (see PeopleServiceService.cs): what the local folder does with its
// calls. Each user's store holds that account's contacts (people/...), contact groups and other contacts; the
// domain directory is the folder directoryPeople that all users share, which no call here writes.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.PeopleService.v1;

internal sealed class PeopleServiceApi() : LocalApi("v1/", "people")
{
    private static readonly string[] People = { "people" };

    public override bool KeepsUsersApart => true;

    protected override string IdField(string[] collection) => "resourceName";

    protected override bool IdIsResourceName(string[] collection) => true;

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        var verb = s[^1].Contains(':') ? s[^1][(s[^1].IndexOf(':') + 1)..] : null;
        var path = verb == null ? s : s[..^1].Append(s[^1][..s[^1].IndexOf(':')]).Where(p => p.Length > 0).ToArray();
        switch (verb)
        {
            case "createContact":
                return Create(call, People, call.Body);
            case "updateContact":
                return Merge(call, path, call.Body);
            case "deleteContact":
                if (!call.Store.Delete(path))
                {
                    throw call.NotFound();
                }
                return new JObject();
            case "batchCreateContacts":
                return new JObject
                {
                    ["createdPeople"] = new JArray(((JArray)call.Body["contacts"]).Select(c => new JObject
                    {
                        ["person"] = Create(call, People, (JObject)c["contactPerson"]),
                        ["status"] = new JObject { ["code"] = 0 },
                    })),
                };
            case "batchUpdateContacts":
                var updated = new JObject();
                foreach (var contact in (JObject)call.Body["contacts"])
                {
                    updated[contact.Key] = new JObject { ["person"] = Merge(call, contact.Key.Split('/'), (JObject)contact.Value) };
                }
                return new JObject { ["updateResult"] = updated };
            case "batchDeleteContacts":
                foreach (var name in (JArray)call.Body["resourceNames"])
                {
                    call.Store.Delete(((string)name).Split('/'));
                }
                return new JObject();
            case "listDirectoryPeople":
                return Page(call, "people", call.Store.Domain.List(new[] { "directoryPeople" }));
        }
        // Whatever resource name comes before "connections", the caller's own contacts are listed;
        // the People API accepts only people/me here.
        if (s is ["people", _, "connections"])
        {
            var page = Page(call, "connections", call.Store.List(People));
            if (call["requestSyncToken"] == "true" && page["nextPageToken"] == null)
            {
                page["nextSyncToken"] = call.Store.NewId();
            }
            return page;
        }
        if (s is ["contactGroups"] && call.Method == "POST")
        {
            var group = (JObject)call.Body["contactGroup"];
            group["groupType"] ??= "USER_CONTACT_GROUP";
            group["formattedName"] ??= group["name"];
            return Create(call, s, group);
        }
        if (s is ["contactGroups", _] && call.Method == "PUT")
        {
            return Merge(call, s, (JObject)call.Body["contactGroup"]);
        }
        return Rest(call);
    }

    protected override string ItemsField(string[] collection) => collection[^1];
}
