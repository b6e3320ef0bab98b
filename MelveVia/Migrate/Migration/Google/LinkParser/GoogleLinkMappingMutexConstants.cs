namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Named-mutex names for the link mapping caches.
/// </summary>
public static class GoogleLinkMappingMutexConstants
{
    /// <summary>
    /// The Global prefix makes the mutex visible across sessions, so every process on the machine
    /// shares the same lock.
    /// </summary>
    public const string GOOGLE_LINK_MAPPING_CACHE_MUTEX =
        "Global\\CTS-GoogleLinkMappingCacheMutex";

    public const string OFFICE365_LINK_MAPPING_CACHE_MUTEX =
        "Global\\CTS-Office365LinkMappingCacheMutex";
}
