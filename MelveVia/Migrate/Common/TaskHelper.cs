/*
 * Runs an async delegate on the thread pool and blocks until it ends, so its awaits don't need the
 * blocked caller's context. Failures rethrow unwrapped through GetResult.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace MelveVia.Migrate.Common;

public static class TaskHelper {
    private static readonly Logger Logger = LogManager.GetLogger("TaskHelper");

    public static void ExecuteSyncTask(Func<Task?> func) {
        Task.Run(() => func()).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    public static T? ExecuteSyncTask<T>(Func<Task<T?>> func) {
        return Task.Run(() => func()).ConfigureAwait(false).GetAwaiter().GetResult();
    }
}
