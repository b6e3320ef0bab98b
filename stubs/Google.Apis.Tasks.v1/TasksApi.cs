// Stands in for the server side of TasksService's API (see TasksService.cs): what the local folder does with its calls.
using Stubs.GoogleApis;

namespace Google.Apis.Tasks.v1;

internal sealed class TasksApi() : LocalApi("tasks/v1/")
{
}
