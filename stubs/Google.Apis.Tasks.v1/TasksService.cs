// Stands in for the Tasks API client (package Google.Apis.Tasks.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see TasksApi.cs).
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Tasks.v1.Data;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Tasks.v1;

public class TasksService : LocalApiService
{
    public TasksService(Initializer initializer) : base(initializer, new TasksApi())
    {
        Tasklists = new TasklistsResource(this);
        Tasks = new TasksResource(this);
    }

    public override string Name => "tasks";

    protected override string DefaultBaseUri => "https://tasks.googleapis.com/";

    public virtual TasklistsResource Tasklists { get; }

    public virtual TasksResource Tasks { get; }

    /// <summary>
    /// Holds only Tasks, without the client library's TasksReadonly.
    /// </summary>
    public static class Scope
    {
        public const string Tasks = "https://www.googleapis.com/auth/tasks";
    }
}

public class TasklistsResource(IClientService service)
{
    public virtual GetRequest Get(string tasklist) => new(service, tasklist);

    public virtual ListRequest List() => new(service);

    public virtual InsertRequest Insert(TaskList body) => new(service, body);

    public class GetRequest(IClientService service, string tasklist)
        : LocalApiRequest<TaskList>(service, "GET", "tasks/v1/users/@me/lists/{tasklist}", null)
    {
        [RequestParameter("tasklist", RequestParameterType.Path)]
        public virtual string Tasklist { get; } = tasklist;
    }

    public class ListRequest(IClientService service)
        : LocalApiRequest<TaskLists>(service, "GET", "tasks/v1/users/@me/lists", null)
    {
        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class InsertRequest(IClientService service, TaskList body)
        : LocalApiRequest<TaskList>(service, "POST", "tasks/v1/users/@me/lists", body)
    {
    }
}

/// <summary>
/// Offers only List, Insert and Move, while the client library also has Get, Delete, Patch, Update
/// and Clear.
/// </summary>
public class TasksResource(IClientService service)
{
    public virtual ListRequest List(string tasklist) => new(service, tasklist);

    public virtual InsertRequest Insert(Data.Task body, string tasklist) => new(service, body, tasklist);

    public virtual MoveRequest Move(string tasklist, string task) => new(service, tasklist, task);

    public class ListRequest(IClientService service, string tasklist)
        : LocalApiRequest<Data.Tasks>(service, "GET", "tasks/v1/lists/{tasklist}/tasks", null)
    {
        [RequestParameter("tasklist", RequestParameterType.Path)]
        public virtual string Tasklist { get; } = tasklist;

        [RequestParameter("showHidden", RequestParameterType.Query)]
        public virtual bool? ShowHidden { get; set; }

        [RequestParameter("showDeleted", RequestParameterType.Query)]
        public virtual bool? ShowDeleted { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    /// <summary>
    /// Has no Previous parameter, unlike the client library, so this class cannot place an inserted
    /// task after a sibling.
    /// </summary>
    public class InsertRequest(IClientService service, Data.Task body, string tasklist)
        : LocalApiRequest<Data.Task>(service, "POST", "tasks/v1/lists/{tasklist}/tasks", body)
    {
        [RequestParameter("tasklist", RequestParameterType.Path)]
        public virtual string Tasklist { get; } = tasklist;

        [RequestParameter("parent", RequestParameterType.Query)]
        public virtual string Parent { get; set; }
    }

    /// <summary>
    /// Has no Previous parameter, unlike the client library, so the position that TasksApi takes
    /// from previous stays unset through this class.
    /// </summary>
    public class MoveRequest(IClientService service, string tasklist, string task)
        : LocalApiRequest<Data.Task>(service, "POST", "tasks/v1/lists/{tasklist}/tasks/{task}/move", null)
    {
        [RequestParameter("tasklist", RequestParameterType.Path)]
        public virtual string Tasklist { get; } = tasklist;

        [RequestParameter("task", RequestParameterType.Path)]
        public virtual string Task { get; } = task;

        [RequestParameter("parent", RequestParameterType.Query)]
        public virtual string Parent { get; set; }
    }
}
