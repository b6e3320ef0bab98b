// Stands in for the Cloud Identity API's server side (see CloudIdentityService.cs): what the local folder does
// with its calls. Policies are read as stored (policies/...); the list answers the filter terms that the callers
// write, "customer == '...'" and "setting.type == '...'", joined by &&.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.CloudIdentity.v1;

internal sealed class CloudIdentityApi() : LocalApi("v1/", "cloudidentity")
{
    protected override string IdField(string[] collection) => "name";

    protected override bool IdIsResourceName(string[] collection) => true;

    protected override bool Include(LocalCall call, string[] collection, JObject item) =>
        call["filter"] is not { } filter || filter.Split("&&").All(term =>
        {
            var parts = term.Split("==", 2);
            return parts.Length < 2 || (string)item.SelectToken(parts[0].Trim()) == parts[1].Trim().Trim('\'');
        });
}
