/*
 * Collects the names of users, groups, public folders and team sites on one side of an Exchange
 * migration into a DomainItemsResult. The constructor picks the import or export domain from the
 * platform type and builds a PowerShell executer bound to that domain. ObtainDomainItems runs the
 * collection under a lock that every instance shares. Users are read first, and a failure there
 * propagates to the caller. Groups, public folders and team sites each run in their own try block,
 * so a failure in one is logged as a warning and the result keeps whatever was gathered. Progress
 * events fire after each stage, and cancellation is checked between stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.PowerShell;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using NLog;
using ObbeNo.Localization;
using PlatformType = MelveVia.Migrate.Migration.Core.DomainItems.PlatformType;

namespace MelveVia.Migrate.Migration.ExchangeWS.DomainItems;

public class ExchangeDomainItemsCollector : BaseDomainItemsCollector
{
    private static readonly Logger Log = LogManager.GetLogger(typeof(ExchangeDomainItemsCollector).FullName);
    /// <summary>
    /// Static, so only one collector of this type in the process obtains domain items at a time,
    /// even across instances.
    /// </summary>
    private static readonly object Locker = new();
    private readonly PlatformType _platformType;
    private readonly IGroupExporterHelperFactory _groupExporterHelperFactory;
    private readonly IPowerShellExecuter _powerShellExecuter;
    private string _domain;

    public ExchangeDomainItemsCollector(Configuration configuration, PlatformType platformType,
        CancellationToken token, IGroupExporterHelperFactory groupExporterHelperFactory,
        IPowerShellExecuterFactory powerShellExecuterFactory) : base(configuration, token)
    {
        _platformType = platformType;
        _groupExporterHelperFactory =
            groupExporterHelperFactory ?? throw new ArgumentNullException(nameof(groupExporterHelperFactory));
        // Destination reads ImportDomain; any other platform type, including Source, reads
        // ExportDomain.
        Domain =
            _platformType == PlatformType.Destination ? _configuration.ImportDomain : _configuration.ExportDomain;
        if (powerShellExecuterFactory == null)
        {
            throw new ArgumentNullException(nameof(powerShellExecuterFactory));
        }

        // The executer is bound to the chosen domain, so Domain must be assigned before this line.
        _powerShellExecuter = powerShellExecuterFactory.BuildPowerShellExecuter(Domain);
    }

    private string Domain
    {
        get => _domain;
        set => _domain = value;
    }

    protected override DomainItemsResult ObtainDomainItems()
    {
        lock (Locker)
        {
            return ObtainDomainItemsSync();
        }
    }

    private DomainItemsResult ObtainDomainItemsSync()
    {
        // Groups starts as an empty dictionary so the Count calls below still work when group
        // lookup fails.
        var domainItems = new DomainItemsResult
        {
            Domain = Domain,
            Groups = new Dictionary<string, HashSet<string>>()
        };
        try
        {
            List<UserConfiguration> userConfigurations;
            var exchangeWsUserExporter = new ExchangeWsUserExporter(_configuration);
            // This call is not wrapped in a catch, so a failure here ends the run; the finally
            // block still disposes the executer.
            userConfigurations = exchangeWsUserExporter.GetUserConfigurationsGraphService();
            FireItemsObtainedEvent(userConfigurations.Count);
            _token.ThrowIfCancellationRequested();

            try
            {
                // Keys are group export names compared case-insensitively, and the member sets are
                // left empty here. If ToDictionary throws, for example on "Sales" and "sales", the
                // assignment never happens and Groups stays the empty dictionary from above.
                domainItems.Groups = GetGroups().ToDictionary(v => v.ExportName,
                    v => new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Log.Warn(ex, @"Exception while obtaining Group-list-dependency-file for Source/Destination. (See InnerException)");
            }

            FireItemsObtainedEvent(userConfigurations.Count, domainItems.Groups.Count);
            _token.ThrowIfCancellationRequested();
            try
            {
                // Public folders are appended to the user list, so they are counted and returned
                // as users.
                if (_configuration.ExchangeWsIncludePublicFoldersListExport)
                {
                    var publicFolders = exchangeWsUserExporter.ListPublicFolders();
                    userConfigurations.AddRange(publicFolders);
                    FireItemsObtainedEvent(userConfigurations.Count, domainItems.Groups.Count);
                }
            }
            catch (Exception ex)
            {
                Log.Warn(ex, @"Exception while obtaining Public Folder-list-dependency-file for Source/Destination. (See InnerException)");
            }

            _token.ThrowIfCancellationRequested();
            // Team sites are gathered only when both the export and the import platform are
            // O365OneDrive.
            if (_configuration.MigrationPlatform == MigrationPlatformExport.O365OneDrive &&
                _configuration.MigrationPlatformImport == MigrationPlatformImport.O365OneDrive)
            {
                try
                {
                    var adminService = BuildSharePointAdminService();
                    // GetTeamSites receives the list as it stands, already including any public
                    // folders added above.
                    userConfigurations.AddRange(adminService.GetTeamSites(userConfigurations));
                    FireItemsObtainedEvent(userConfigurations.Count, domainItems.Groups.Count);
                }
                catch (Exception ex)
                {
                    Log.Warn(ex, @"Exception while obtaining teamsite-list-dependency-file for Source/Destination. (See InnerException)");
                }
            }

            _token.ThrowIfCancellationRequested();
            // Null entries are dropped, and the case-insensitive set merges names such as "Ann"
            // and "ann" into one, so Users.Count can be smaller than the list count.
            domainItems.Users = new HashSet<string>(userConfigurations.Where(v => v != null)
                .Select(v => v.ExportName), StringComparer.OrdinalIgnoreCase);
        }
        finally
        {
            // Runs on success, failure and cancellation alike.
            _powerShellExecuter.Dispose();
        }

        return domainItems;
    }

    private ISharePointAdminService BuildSharePointAdminService()
    {
        // A Source collector resolves settings in the Export direction; any other platform type
        // uses Import.
        if (_platformType == PlatformType.Source)
        {
            var oneDriveSharePointObjectFactory =
                new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, Direction.Export, true));
            return oneDriveSharePointObjectFactory.CreateOneDriveAdminService(false);
        }
        else
        {
            var oneDriveSharePointObjectFactory =
                new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration, Direction.Import, true));
            return oneDriveSharePointObjectFactory.CreateOneDriveAdminService(false);
        }
    }

    protected override string FormatResultMessage(DomainItemsResult domainItems)
    {
        // The message reports the domain and the user count only; groups are not part of it.
        return string.Format(
            _platformType == PlatformType.Source
                ? MigrationReadinessTests.SourceData_Success
                : MigrationReadinessTests.DestinationData_Success, domainItems.Domain, domainItems.Users.Count);
    }

    protected override void LogError(Exception ex, string message)
    {
        Log.Error(ex, message);
    }

    private List<UserConfiguration> GetGroups()
    {
        Log.Debug(@"BEGIN");
        var v = new List<UserConfiguration>();
        // A null helper means groups are not exported, and the method returns an empty list.
        var groupsExporterHelper = _groupExporterHelperFactory.BuildGroupsExporterHelper(_configuration);
        try
        {
            if (groupsExporterHelper != null)
            {
                v = groupsExporterHelper.GetGroups().Select(x => new UserConfiguration(_configuration, x)).ToList();
                Log.Debug(@"got {0} groups", v.Count);
            }
            else
            {
                Log.Debug(@"Not exported Groups/Group-memberships");
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, @"Error retrieving group configurations.");
            // The exception is rethrown after logging, so the caller's catch also logs it, as a
            // warning.
            throw;
        }

        return v;
    }
}
