// Stands in for the Forms API's server side (see FormsService.cs): what the local folder does with its calls.
// A form and its responses are read as stored (forms/{formId} and forms/{formId}/responses/...).
using Newtonsoft.Json.Linq;
using Stubs.GoogleApis;

namespace Google.Apis.Forms.v1;

internal sealed class FormsApi() : LocalApi("v1/", "forms")
{
    protected override string IdField(string[] collection) => collection[^1] == "responses" ? "responseId" : "formId";
}
