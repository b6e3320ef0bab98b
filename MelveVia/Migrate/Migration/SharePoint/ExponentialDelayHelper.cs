using System;
using System.Threading;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// Waits before a retry: twice as long for each attempt, or as long as the service asked for,
/// never longer than the cap.
/// </summary>
public static class ExponentialDelayHelper
{
    private static readonly Logger Log = LogManager.GetLogger(nameof(ExponentialDelayHelper));

    public static void ExponentialDelay(int retryCount, string url, Exception exception, int maxDelayMilliseconds = 180000, int backoffAsSeconds = 0)
    {
        var delay = backoffAsSeconds > 0
            ? backoffAsSeconds * 1000L
            : (long)Math.Pow(2, Math.Min(Math.Max(retryCount, 0), 30)) * 1000L;
        delay = Math.Min(delay, maxDelayMilliseconds);

        Log.Debug("Retry {0} of {1} in {2} ms after {3}", retryCount, url, delay, exception?.Message);
        Thread.Sleep((int)delay);
    }
}
