// Stands in for the Enterprise License Manager API's server side (see LicensingService.cs): what the local folder
// does with its calls. An assignment is kept under its product and SKU by user, and in its product's list.
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Licensing.v1;

internal sealed class LicensingApi() : LocalApi("apps/licensing/v1/", "licensing")
{
    public override JToken Handle(LocalCall call)
    {
        var s = call.Segments;
        switch (s)
        {
            case ["product", _, "sku", _, "user"] when call.Method == "POST":
                var assignment = new JObject { ["userId"] = call.Body["userId"], ["productId"] = s[1], ["skuId"] = s[3] };
                call.Store.Write(s.Append((string)assignment["userId"]), assignment);
                call.Store.Write(new[] { "product", s[1], "users", s[3] + " " + assignment["userId"] }, assignment);
                return assignment;
            case ["product", _, "users"] when call.Method == "GET":
                return Page(call, "items", call.Store.List(s));
            case ["product", _, "sku", _, "user", _] when call.Method == "GET":
                return Get(call, s);
        }
        return Rest(call);
    }
}
