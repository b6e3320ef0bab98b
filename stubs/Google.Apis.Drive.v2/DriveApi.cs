// Stands in for the Drive API v2's server side (see DriveService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Drive.v2;

internal sealed class DriveApi() : LocalApi("drive/v2/")
{
}
