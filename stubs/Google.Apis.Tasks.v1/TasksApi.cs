// Stands in for the Tasks API's server side (see TasksService.cs): what the local folder does with its calls.
// Each user has a store of their own. The default list (@default) is made on first use, as each account has one;
// inserts and moves take their parent from the query; lists leave deleted tasks out unless asked.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Tasks.v1;

internal sealed class TasksApi() : LocalApi("tasks/v1/", "tasks")
{
    public override bool KeepsUsersApart => true;

    protected override string ItemsField(string[] collection) => "items";

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["users", "@me", "lists", "@default"] && call.Method == "GET" && call.Store.Read(s) == null)
        {
            call.Store.Write(s, new JObject { ["id"] = "@default", ["title"] = "My Tasks" });
        }
        if (s is ["lists", _, "tasks"] && call.Method == "POST" && call["parent"] != null)
        {
            call.Body["parent"] = call["parent"];
        }
        if (s is ["lists", _, "tasks", _, "move"] && call.Method == "POST")
        {
            return Merge(call, s[..4], new JObject { ["parent"] = call["parent"], ["position"] = call["previous"] });
        }
        return Rest(call);
    }

    protected override bool Include(LocalCall call, string[] collection, JObject item) =>
        collection[^1] != "tasks" || call["showDeleted"] == "true" || (bool?)item["deleted"] != true;
}
