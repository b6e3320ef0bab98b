using NLog;

namespace ObbeNo.Common.Utils;

/// <summary>
/// Runs an action whose failure must not stop the caller: an exception is logged and dropped.
/// </summary>
public static class SafeActionUtil
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public static void Execute(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "An action failed and was skipped: {0}", ex.Message);
        }
    }
}
