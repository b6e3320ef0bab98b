using MelveVia.Migrate.Common;

namespace ObbeNo.Common.Utils;

/// <summary>
/// The retry settings the services register for RetryExecuterBase: six tries, two seconds between
/// them, never more than 180 seconds' wait.
/// </summary>
public class RetryExecuterConfiguration : IRetryExecuterConfiguration
{
    public int RetryCount => 6;

    public int SleepTime => 2000;

    public int MaxSleep => 180;
}
