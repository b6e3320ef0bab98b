namespace ObbeNo.Common.Utils;

/// <summary>
/// Keys of the web API's memory cache.
/// </summary>
public static class CachingIds
{
    public const string HelpLinksEtag = nameof(HelpLinksEtag);

    public const string HelpLinksDefault = nameof(HelpLinksDefault);
}
