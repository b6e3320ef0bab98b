using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using System;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

/// <summary>
/// Picks the right <see cref="ILinkMappingProvider"/> and <see cref="ILinkUrlScanner"/>
/// implementations based on the migration's source platform. Callers should never
/// instantiate a specific provider directly unless they're testing one.
/// </summary>
public static class LinkParserPlatformResolver
{
    /// <summary>
    /// True when the migration source is Office 365; callers that care about
    /// "is this mail from Exchange Online?" share this single predicate.
    /// </summary>
    public static bool IsOffice365Source(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration);
        // This only compares the configured export platform. No other source is treated as Office
        // 365.
        return configuration.MigrationPlatform == MigrationPlatformExport.Office365;
    }

    /// <summary>
    /// Pick the right mapping provider for the migration's source platform.
    /// </summary>
    public static ILinkMappingProvider BuildProvider(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration);
        // Both providers get the import domain from the same configuration. Only the platform
        // decides which one is built.
        return IsOffice365Source(configuration)
            ? new SqliteBackedOffice365MappingProvider(configuration, configuration.ImportDomain)
            : new SqliteBackedLinkMappingProvider(configuration, configuration.ImportDomain);
    }

    /// <summary>
    /// Pick the right URL scanner for the migration's source platform.
    /// </summary>
    /// <param name="sharingLinkResolverAccessor">
    /// Lazy accessor that resolves the live <see cref="ISharingLinkResolver"/> for Office 365
    /// shortened-URL handling. Pass <c>null</c> when no resolver is available; the Office365
    /// scanner will then simply skip the network-fallback step.
    /// </param>
    public static ILinkUrlScanner BuildScanner(
        Configuration configuration,
        ILinkMappingProvider provider,
        Func<ISharingLinkResolver> sharingLinkResolverAccessor = null)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(provider);
        // The resolver accessor is used only by the Office 365 scanner. The Google scanner ignores
        // it, so null is fine there.
        return IsOffice365Source(configuration)
            ? new Office365LinkUrlScanner(provider, sharingLinkResolverAccessor)
            : new GoogleLinkUrlScanner(provider);
    }
}
