using NLog;

namespace ObbeNo.Common.Extensions;

public static class ThreadsExtension
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ThreadsExtension));

    /// <summary>
    /// Lets a task run on without waiting for it; a fault it ends with is logged.
    /// </summary>
    public static void NoWaiting(Task task)
    {
        task?.ContinueWith(t => Logger.Error(t.Exception, "A task that nobody waits for failed"), TaskContinuationOptions.OnlyOnFaulted);
    }
}
