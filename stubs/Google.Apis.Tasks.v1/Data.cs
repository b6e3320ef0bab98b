// Stands in for the data classes of the Tasks API client (package Google.Apis.Tasks.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Tasks.v1.Data;

public class Task : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Title { get; set; }

    public virtual string Notes { get; set; }

    public virtual string Status { get; set; }

    public virtual string Parent { get; set; }

    public virtual string Position { get; set; }

    public virtual string Due { get; set; }

    public virtual string Completed { get; set; }

    public virtual bool? Deleted { get; set; }

    public virtual string ETag { get; set; }
}

public class TaskList : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Title { get; set; }

    public virtual string ETag { get; set; }
}

public class TaskLists : IDirectResponseSchema
{
    public virtual IList<TaskList> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Tasks : IDirectResponseSchema
{
    public virtual IList<Task> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}
