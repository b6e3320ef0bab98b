// Stands in for the server side of CloudIdentityService's API (see CloudIdentityService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.CloudIdentity.v1;

internal sealed class CloudIdentityApi() : LocalApi("v1/")
{
}
