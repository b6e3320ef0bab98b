/*
 * Chooses the collector of users and groups for one side of a batch, from the platform stored in
 * its configuration. Create sends a source request to CreateSource, which reads the export
 * platform, and any other side to CreateDestination, which reads the import platform. Each checks
 * the Exchange family first through PlatformVersionHelper, then matches single platforms,
 * returning null for any platform it does not list. The constructor's three factories are only
 * handed on to the collectors that take them, and the cancellation token goes to every collector
 * unchanged.
 */
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Box.DomainItems;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.PowerShell;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.DomainItems;
using MelveVia.Migrate.Migration.ExchangeWS.DomainItems;
using MelveVia.Migrate.Migration.Google.DomainItems;
using MelveVia.Migrate.Migration.Groupwise.DomainItems;
using MelveVia.Migrate.Migration.Notes.DomainItems;
using MelveVia.Migrate.Migration.Scalix.DomainItems;
using MelveVia.Migrate.Migration.Zimbra.DomainItems;
using ObbeNo.Domain.MigrationReadiness.DomainItems;
using PlatformType = MelveVia.Migrate.Migration.Core.PlatformType;
using ItemsSide = MelveVia.Migrate.Migration.Core.DomainItems.PlatformType;

namespace ObbeNo.ToolsService.DomainItems;

/// <summary>
/// Picks the collector of a batch's users and groups on its source or destination platform (the
/// connectors' <c>DomainItems</c> collectors); null for a platform that has none.
/// </summary>
public class DomainItemsCollectorFactory : IDomainItemsCollectorFactory
{
    /// <summary>
    /// These are only passed through to collectors: the group exporter helper factory to Exchange
    /// and GroupWise, the PowerShell executer factory to Exchange, and the repository factory to
    /// Dropbox.
    /// </summary>
    private readonly IGroupExporterHelperFactory _groupExporterHelperFactory;
    private readonly IPowerShellExecuterFactory _powerShellExecuterFactory;
    private readonly IRepositoryFactory _repositoryFactory;

    /// <summary>
    /// All three are required even though most collectors use none of them, so a null throws here
    /// rather than only when such a platform comes up.
    /// </summary>
    public DomainItemsCollectorFactory(IGroupExporterHelperFactory groupExporterHelperFactory, IPowerShellExecuterFactory powerShellExecuterFactory, IRepositoryFactory repositoryFactory)
    {
        _groupExporterHelperFactory = groupExporterHelperFactory ?? throw new ArgumentNullException(nameof(groupExporterHelperFactory));
        _powerShellExecuterFactory = powerShellExecuterFactory ?? throw new ArgumentNullException(nameof(powerShellExecuterFactory));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    public IDomainItemsCollector? Create(Configuration configuration, PlatformType platformType, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // Only PlatformType.Source picks the source side; any other value, not just Destination,
        // gets the destination collector.
        return platformType == PlatformType.Source ? CreateSource(configuration, token) : CreateDestination(configuration, token);
    }

    private IDomainItemsCollector? CreateSource(Configuration configuration, CancellationToken token)
    {
        var platform = configuration.MigrationPlatform;
        // The Exchange family is matched here, before the switch, so Exchange platforms never
        // reach it. The Exchange, Dropbox, Azure and Amazon collectors take the side as the
        // DomainItems PlatformType (ItemsSide), while the Google collectors take the Core
        // PlatformType; the two enums are aliased above.
        if (PlatformVersionHelper.IsExchangeWSExportPlatform(platform))
        {
            return new ExchangeDomainItemsCollector(configuration, ItemsSide.Source, token, _groupExporterHelperFactory, _powerShellExecuterFactory);
        }

        // SharePoint, GroupWise, Lotus Notes, Scalix, Zimbra and Box have collectors only on the
        // source side and take no side argument. The several versions of SharePoint and of
        // GroupWise each share one collector.
        return platform switch
        {
            MigrationPlatformExport.GoogleAppsMigration => new GoogleDomainItemsCollector(configuration, PlatformType.Source, token),
            MigrationPlatformExport.GoogleVault => new GoogleVaultDomainItemsCollector(configuration, PlatformType.Source, token),
            MigrationPlatformExport.GoogleCloudStorage => new GoogleCloudStorageDomainItemsCollector(configuration, PlatformType.Source, token),
            MigrationPlatformExport.SharePoint2007 or MigrationPlatformExport.SharePoint2010 or MigrationPlatformExport.SharePoint2013
                or MigrationPlatformExport.SharePoint2016 or MigrationPlatformExport.SharePoint2019
                => new SharePointDomainItemsCollector(configuration, token),
            MigrationPlatformExport.GroupWise65 or MigrationPlatformExport.GroupWise70 or MigrationPlatformExport.GroupWise80
                or MigrationPlatformExport.GroupWise2014
                => new GroupWiseDomainItemsCollector(configuration, _groupExporterHelperFactory, token),
            MigrationPlatformExport.LotusNotes => new LotusNotesDomainItemsCollector(configuration, token),
            MigrationPlatformExport.Scalix => new ScalixDomainItemsCollector(configuration, token),
            MigrationPlatformExport.Zimbra => new ZimbraDomainItemsCollector(configuration, token),
            MigrationPlatformExport.Box => new BoxDomainItemsCollector(configuration, token),
            MigrationPlatformExport.Dropbox => new DropboxDomainItemsCollector(configuration, ItemsSide.Source, _repositoryFactory, token),
            MigrationPlatformExport.AzureStorage => new AzureDomainItemsCollector(configuration, ItemsSide.Source, token),
            MigrationPlatformExport.AmazonStorage => new AmazonDomainItemsCollector(configuration, ItemsSide.Source, token),
            _ => null
        };
    }

    private IDomainItemsCollector? CreateDestination(Configuration configuration, CancellationToken token)
    {
        // This reads MigrationPlatformImport rather than MigrationPlatform, so the destination
        // collector depends only on the batch's import platform.
        var platform = configuration.MigrationPlatformImport;
        if (PlatformVersionHelper.IsExchangeWSImportPlatform(platform))
        {
            return new ExchangeDomainItemsCollector(configuration, ItemsSide.Destination, token, _groupExporterHelperFactory, _powerShellExecuterFactory);
        }

        // Besides the Exchange family, only these five import platforms have a collector; any
        // other returns null, and Create passes that null back unchanged.
        return platform switch
        {
            MigrationPlatformImport.GoogleApps => new GoogleDomainItemsCollector(configuration, PlatformType.Destination, token),
            MigrationPlatformImport.GoogleCloudStorage => new GoogleCloudStorageDomainItemsCollector(configuration, PlatformType.Destination, token),
            MigrationPlatformImport.AzureStorage => new AzureDomainItemsCollector(configuration, ItemsSide.Destination, token),
            MigrationPlatformImport.AmazonStorage => new AmazonDomainItemsCollector(configuration, ItemsSide.Destination, token),
            MigrationPlatformImport.DropBox => new DropboxDomainItemsCollector(configuration, ItemsSide.Destination, _repositoryFactory, token),
            _ => null
        };
    }
}
