// Stands in for the server side of PeopleServiceService's API (see PeopleServiceService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.PeopleService.v1;

internal sealed class PeopleServiceApi() : LocalApi("v1/")
{
}
