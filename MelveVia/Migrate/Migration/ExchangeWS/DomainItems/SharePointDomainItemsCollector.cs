/*
 * Collects the user names of an on-premises SharePoint source by reading the user list under the
 * export My Site URL. A CSOM object from the export-direction OneDrive factory backs a
 * SharePointOnPremiseAdminService. This collector always reads the export side and reports with
 * the source success message.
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
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using NLog;
using ObbeNo.Localization;

namespace MelveVia.Migrate.Migration.ExchangeWS.DomainItems;

public class SharePointDomainItemsCollector : BaseDomainItemsCollector
{
    private static readonly Logger Log =
        LogManager.GetLogger(typeof(SharePointDomainItemsCollector).FullName);

    public SharePointDomainItemsCollector(Configuration configuration, CancellationToken token) : base(configuration,
        token)
    {
    }

    protected override DomainItemsResult ObtainDomainItems()
    {
        var v = new DomainItemsResult(_configuration.ExportDomain);
        var objectFactory = new OneDriveSharePointObjectFactory(new ConfigurationResolver(_configuration,
            Direction.Export,
            true));

        var sharePointOnPremiseAdminService =
            new SharePointOnPremiseAdminService(_configuration, objectFactory.CreateOneDriveCsom());
        var users = sharePointOnPremiseAdminService.GetUsersList(_configuration.SharePointOnPremiseMySiteUrlExport);
        // Export names are compared case-insensitively, so names differing only by case count
        // once.
        v.Users = new HashSet<string>(users.Select(x => x.ExportName), StringComparer.OrdinalIgnoreCase);
        FireItemsObtainedEvent(v.Users.Count);
        // Cancellation is checked only after the whole user list has been fetched.
        _token.ThrowIfCancellationRequested();
        Log.Debug(@"OnPremSP domain items end v={0}", v);
        return v;
    }

    protected override string FormatResultMessage(DomainItemsResult domainItems)
    {
        // The source template is used no matter which side of the migration is involved.
        return string.Format(MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
    }

    protected override void LogError(Exception ex, string message)
    {
        Log.Error(ex, message);
    }
}
