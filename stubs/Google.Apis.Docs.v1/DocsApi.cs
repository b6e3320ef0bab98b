// Stands in for the server side of DocsService's API (see DocsService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Docs.v1;

internal sealed class DocsApi() : LocalApi("v1/")
{
}
