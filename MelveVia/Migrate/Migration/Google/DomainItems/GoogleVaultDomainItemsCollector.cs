/*
 * Collects the user list of a Google domain for a readiness check, using the admin directory
 * service chosen by side. ObtainDomainItems creates the service through GetGoogleAdminService,
 * loads all users, and returns their export names as a case-insensitive set with an empty group
 * map. Cancellation is checked after loading and after the single progress report.
 * FormatResultMessage picks the text by side and fills in the domain and user count.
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

public class GoogleVaultDomainItemsCollector : BaseDomainItemsCollector
{
    private readonly PlatformType _platformType;
    private static readonly Logger Log = LogManager.GetLogger("GoogleVaultDomainItemsCollector");

    public GoogleVaultDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token)
        : base(configuration, token)
    {
        _platformType = platformType;
    }

    protected override DomainItemsResult ObtainDomainItems()
    {
        // Domain is taken from ExportDomain on both sides, and no groups are collected.
        DomainItemsResult domainItems = new DomainItemsResult
        {
            Domain = _configuration.ExportDomain,
            Groups = new Dictionary<string, HashSet<string>>()
        };

        GoogleAdminService adminService = GetGoogleAdminService();

        // One call returns the whole user list, so no progress is reported during loading.
        List<UserConfiguration> users = adminService.GetUserList(null, null, null, true, null, false);

        _token.ThrowIfCancellationRequested();

        // Export names differing only by case count once in Users.
        domainItems.Users = new HashSet<string>(
            users.Select(x => x.ExportName),
            StringComparer.OrdinalIgnoreCase);

        FireItemsObtainedEvent(domainItems.Users.Count);

        _token.ThrowIfCancellationRequested();

        return domainItems;
    }

    protected override string FormatResultMessage(DomainItemsResult domainItems)
    {
        // Source uses SourceData_Success; the other side uses Text_GettingDestinationData, both
        // formatted with domain and user count.
        return string.Format(
            _platformType == PlatformType.Source
                ? MigrationReadinessTests.SourceData_Success
                : MigrationReadinessTests.Text_GettingDestinationData,
             domainItems.Domain, 
             domainItems.Users.Count);
    }

    /// <summary>
    /// Source connects to GoogleExportDomain with GoogleExportAdminName and true; destination
    /// connects to ImportDomain with GMailAdminName and false. A new service is created on each
    /// call.
    /// </summary>
    private GoogleAdminService GetGoogleAdminService()
    {
        if (_platformType == PlatformType.Source)
        {
            return new GoogleAdminService(_configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
        }
        else
        {
            return new GoogleAdminService(_configuration, _configuration.ImportDomain, _configuration.GMailAdminName, false);
        }
    }

    protected override void LogError(Exception ex, string message)
    {
        Log.Error(ex, message);
    }
}
