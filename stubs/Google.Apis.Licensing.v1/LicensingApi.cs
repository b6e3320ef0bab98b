// Stands in for the server side of LicensingService's API (see LicensingService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Licensing.v1;

internal sealed class LicensingApi() : LocalApi("apps/licensing/v1/")
{
}
