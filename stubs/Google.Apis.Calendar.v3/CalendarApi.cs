// Stands in for the server side of CalendarService's API (see CalendarService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Calendar.v3;

internal sealed class CalendarApi() : LocalApi("calendar/v3/")
{
}
