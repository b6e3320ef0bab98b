// Stands in for the Admin SDK Directory API's server side (see DirectoryService.cs): what the local folder does
// with its calls. Users, groups and calendar resources are found by id or by email; lists answer the domain filter.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Admin.Directory.directory_v1;

internal sealed class DirectoryApi() : LocalApi("admin/directory/v1/", "directory")
{
    protected override string IdField(string[] collection) => collection[^1] switch
    {
        "calendars" => "resourceId",
        "aliases" => "alias",
        "members" => "email",
        _ => "id",
    };

    protected override string ItemsField(string[] collection) => collection[^1] switch
    {
        "calendars" => "items",
        _ => collection[^1],
    };

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["customer", _, "resources", "calendars", ..])
        {
            // The customer's calendar resources form one collection.
            s = s[3..];
        }
        if (s.Length >= 2 && s[0] is "users" or "groups")
        {
            s[1] = Resolve(call, s[0], s[1], "id", s[0] == "users" ? "primaryEmail" : "email");
        }
        else if (s is ["calendars", _])
        {
            s[1] = Resolve(call, "calendars", s[1], "resourceId", "resourceEmail");
        }
        if (s is ["calendars"] && call.Method == "POST")
        {
            var resource = call.Body;
            resource["resourceEmail"] ??= resource["resourceId"] + "@resource.calendar.google.com";
            return Create(call, s, resource);
        }
        return Rest(call.With(s));
    }

    protected override bool Include(LocalCall call, string[] collection, JObject item) =>
        collection is not ["users"] || call["domain"] is not { } domain
        || ((string)item["primaryEmail"])?.EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>The stored id of the item whose id or email is the key.</summary>
    private static string Resolve(LocalCall call, string collection, string key, string idField, string emailField) =>
        call.Store.List(collection.Split('/'))
            .Where(i => string.Equals((string)i[emailField], key, StringComparison.OrdinalIgnoreCase))
            .Select(i => (string)i[idField]).FirstOrDefault() ?? key;
}
