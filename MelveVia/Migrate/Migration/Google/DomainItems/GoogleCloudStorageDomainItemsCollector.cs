/*
 * Collects the user list of a Google Cloud Storage backed domain for a migration readiness check,
 * on either the source or destination side. ObtainDomainItems builds and initialises a storage
 * service, loads its users and returns them as a case-insensitive set of export names with an
 * empty group map. Cancellation is checked after loading users and again after progress is
 * reported. FormatResultMessage then turns the result into the side-specific success text.
 */
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using PlatformType = MelveVia.Migrate.Migration.Core.PlatformType;
using NLog;
using ObbeNo.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.Google.DomainItems;

using global::MelveVia.Migrate.Migration.Google.CloudStorage;

public class GoogleCloudStorageDomainItemsCollector : BaseDomainItemsCollector
{
    private readonly PlatformType _platformType;
    private static readonly Logger Log = LogManager.GetLogger("GoogleVaultDomainItemsCollector");

    public GoogleCloudStorageDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token)
        : base(configuration, token)
    {
        _platformType = platformType;
    }

    protected override DomainItemsResult ObtainDomainItems()
    {
        // Domain comes from ExportDomain whichever side is collected, and Groups stays empty
        // because this collector gathers no group data.
        DomainItemsResult domainItems = new DomainItemsResult
        {
            Domain = _configuration.ExportDomain,
            Groups = new Dictionary<string, HashSet<string>>()
        };

        // The second argument is true only when this collector runs for the source side.
        GoogleCloudStorageService cloudStorageService = new GoogleCloudStorageService(
            _configuration,
            _platformType == PlatformType.Source);

        // Init runs before GetAllUsers because the service is queried straight after construction.
        cloudStorageService.Init();

        // Obtain users
        List<UserConfiguration> users = cloudStorageService.GetAllUsers();

        _token.ThrowIfCancellationRequested();

        // The ignore-case comparer collapses export names that differ only by case, so Users.Count
        // can be lower than the number of users returned.
        domainItems.Users = new HashSet<string>(
            users.Select(t => t.ExportName),
            StringComparer.OrdinalIgnoreCase);

        // Progress is reported once, with the final count, rather than per user.
        FireItemsObtainedEvent(domainItems.Users.Count);

        _token.ThrowIfCancellationRequested();

        return domainItems;
    }

    /// <summary>
    /// Each side uses its own success text. Both are formatted with the domain and the user count.
    /// </summary>
    protected override string FormatResultMessage(DomainItemsResult domainItems)
    {
        return string.Format(
            _platformType == PlatformType.Source
                ? MigrationReadinessTests.SourceData_Success
                : MigrationReadinessTests.DestinationData_Success,
            domainItems.Domain,
            domainItems.Users.Count);
    }

    protected override void LogError(Exception ex, string message)
    {
        Log.Error(ex, message);
    }
}
