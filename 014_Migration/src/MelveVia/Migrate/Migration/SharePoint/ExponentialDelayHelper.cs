using NLog;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// Declares only a logger; it holds no delay logic.
/// </summary>
public static class ExponentialDelayHelper
{
    private static readonly Logger Log = LogManager.GetLogger(nameof(ExponentialDelayHelper));
}
