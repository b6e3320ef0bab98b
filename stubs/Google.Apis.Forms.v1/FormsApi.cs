// Stands in for the server side of FormsService's API (see FormsService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Forms.v1;

internal sealed class FormsApi() : LocalApi("v1/")
{
}
