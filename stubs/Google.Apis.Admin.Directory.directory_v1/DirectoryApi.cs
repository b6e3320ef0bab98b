// Stands in for the server side of DirectoryService's API (see DirectoryService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Admin.Directory.directory_v1;

internal sealed class DirectoryApi() : LocalApi("admin/directory/v1/")
{
}
