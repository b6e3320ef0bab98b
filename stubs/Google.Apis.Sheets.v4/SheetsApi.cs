// Stands in for the server side of SheetsService's API (see SheetsService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Sheets.v4;

internal sealed class SheetsApi() : LocalApi("v4/")
{
}
