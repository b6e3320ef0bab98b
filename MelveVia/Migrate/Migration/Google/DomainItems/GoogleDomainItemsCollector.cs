/*
 * Gathers the users and groups of a Google Workspace domain through the admin directory service
 * for a readiness check on the source or destination side. The constructor picks the domain and
 * admin account by side; ObtainDomainItems then loads all users, lists every group and fetches
 * each group's members in parallel, up to three at a time. A shared lock guards the member total,
 * the progress callback and the group map. Groups the API reports as not found are dropped
 * silently, while any other failure or a cancellation ends the whole collection.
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
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Google.DomainItems;

public class GoogleDomainItemsCollector : BaseDomainItemsCollector
{
    private readonly GoogleAdminService _googleAdminService;
    private readonly PlatformType _platformType;
    private readonly string _domainName;
    private static readonly Logger Log = LogManager.GetLogger("GoogleDomainItemsCollector");

    public GoogleDomainItemsCollector(Configuration configuration, PlatformType platformType, CancellationToken token)
        : base(configuration, token)
    {
        _platformType = platformType;

        // Source uses the export domain with GoogleExportAdminName and true; destination uses the
        // import domain with GMailAdminName and false. _domainName records the matching domain for
        // the result.
        if (platformType == PlatformType.Source)
        {
            _googleAdminService = new GoogleAdminService(_configuration, _configuration.ExportDomain, _configuration.GoogleExportAdminName, true);
            _domainName = _configuration.ExportDomain;
        }
        else
        {
            _googleAdminService = new GoogleAdminService(_configuration, _configuration.ImportDomain, _configuration.GMailAdminName, false);
            _domainName = _configuration.ImportDomain;
        }
    }

    protected override DomainItemsResult ObtainDomainItems()
    {
        DomainItemsResult domainItems = new DomainItemsResult(GetDomain());

        // UsersObtained is handed to GetUserList so that user-loading progress reaches
        // FireItemsObtainedEvent while paging.
        domainItems.Users = new HashSet<string>(
            _googleAdminService.GetUserList(_token, UsersObtained).Select(t => t.OriginalEmail),
            StringComparer.OrdinalIgnoreCase);

        _token.ThrowIfCancellationRequested();

        // Group keys compare ignoring case, so two emails differing only by case map to one key
        // and a second Add for it throws.
        Dictionary<string, HashSet<string>> groups = new Dictionary<string, HashSet<string>>(
            StringComparer.OrdinalIgnoreCase);

        // The running member total and the group map are shared by all worker threads; syncObject
        // serialises every write to them.
        long totalGroupMembers = 0;
        object syncObject = new object();

        if (_token.IsCancellationRequested)
        {
            domainItems.Groups = groups;
        }

        // At most three groups are processed at once; the token stops Parallel.ForEach from
        // starting new groups once cancellation is requested.
        ParallelOptions parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = 3,
            CancellationToken = _token
        };

        try
        {
            Parallel.ForEach(
                _googleAdminService.GetGroups(string.Empty, _token, UsersObtained, false).Select(x => x.Email),
                parallelOptions,
                (groupId) =>
                {
                    try
                    {
                        Log.Trace("Getting members for group: {GroupId}", groupId);

                        List<InternalSystemGroupMember> members = _googleAdminService.GetGroupMembers(groupId, _token);

                        // Updating the total and reporting it inside one lock keeps reported
                        // totals increasing, e.g. groups of 5 then 3 members report 5 then 8.
                        lock (syncObject)
                        {
                            totalGroupMembers += members.Count;

                            // The member total goes into the callback's last parameter, which
                            // UsersObtained forwards as the third value of FireItemsObtainedEvent,
                            // with -1 for processed and total.
                            UsersObtained(string.Empty, -1, -1, totalGroupMembers);
                        }

                        lock (syncObject)
                        {
                            // A duplicate group key throws ArgumentException here; its message
                            // lacks the not-found text, so the catch below rethrows it.
                            groups.Add(groupId, new HashSet<string>(members.Select(m => m.MemberId), StringComparer.OrdinalIgnoreCase));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only errors whose message contains "Resource Not Found: groupKey" are
                        // swallowed, leaving that group out of the result.
                        if (!ex.Message.Contains("Resource Not Found: groupKey"))
                        {
                            throw;
                        }
                    }

                    // Checked after each group so a cancellation raised while fetching members
                    // stops the loop promptly.
                    parallelOptions.CancellationToken.ThrowIfCancellationRequested();
                }
            );
        }
        catch (OperationCanceledException)
        {
            throw;
        }

        // The total counts memberships, so a user in two groups adds two.
        domainItems.GroupMembersCount = totalGroupMembers;
        domainItems.Groups = groups;

        return domainItems;
    }

    private void UsersObtained(string id, long processed, long total, long percent)
    {
        FireItemsObtainedEvent(processed, total, percent);
    }

    private string GetDomain()
    {
        return _domainName;
    }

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
