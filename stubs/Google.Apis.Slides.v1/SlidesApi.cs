// Stands in for the server side of SlidesService's API (see SlidesService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Slides.v1;

internal sealed class SlidesApi() : LocalApi("v1/")
{
}
