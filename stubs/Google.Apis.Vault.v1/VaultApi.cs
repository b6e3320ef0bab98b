// Stands in for the Vault API's server side (see VaultService.cs): what the local folder does with its calls.
// Matters open when made, close and delete by state; holds and exports are kept under their matter.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Vault.v1;

internal sealed class VaultApi() : LocalApi("v1/", "vault")
{
    protected override string IdField(string[] collection) => collection[^1] switch
    {
        "matters" => "matterId",
        "holds" => "holdId",
        _ => "id",
    };

    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        if (s is ["matters"] && call.Method == "POST")
        {
            call.Body["state"] = "OPEN";
        }
        if (s is ["matters", _] && s[1].EndsWith(":close") && call.Method == "POST")
        {
            return new JObject { ["matter"] = Merge(call, new[] { "matters", s[1][..^":close".Length] }, new JObject { ["state"] = "CLOSED" }) };
        }
        if (s is ["matters", _] && call.Method == "DELETE")
        {
            return Merge(call, s, new JObject { ["state"] = "DELETED" });
        }
        if (s is ["matters", _, "exports"] && call.Method == "POST")
        {
            call.Body["matterId"] = s[1];
            call.Body["status"] ??= "IN_PROGRESS";
        }
        return Rest(call);
    }
}
