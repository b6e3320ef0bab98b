// Stands in for the server side of HangoutsChatService's API (see HangoutsChatService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.HangoutsChat.v1;

internal sealed class HangoutsChatApi() : LocalApi("v1/")
{
}
