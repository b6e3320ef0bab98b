using ObbeNo.Domain.Platforms;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// The environment scan's rules.
/// </summary>
public static class EnvironmentScanUtil
{
    /// <summary>
    /// An environment scan runs on the source platforms that have a scanner (the scan options the
    /// web API offers).
    /// </summary>
    public static bool CheckIsEnvironmentScanAvailable(SourcePlatform sourcePlatform)
    {
        return sourcePlatform is SourcePlatform.FileSystem or SourcePlatform.GoogleWorkspace or SourcePlatform.Office365
            or SourcePlatform.OneDrive or SourcePlatform.Exchange or SourcePlatform.Box or SourcePlatform.Dropbox
            or SourcePlatform.Imap or SourcePlatform.Zimbra or SourcePlatform.PST or SourcePlatform.HostedExchange;
    }
}
