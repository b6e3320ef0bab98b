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
using PlatformType = MelveVia.Migrate.Migration.Core.PlatformType;

namespace ObbeNo.ToolsService.DomainItems;

/// <summary>
/// Builds the domain-item collector of a batch's source platform: the users and groups of the
/// source domain, read from the platform's own service.
/// </summary>
public interface IDomainItemsCollectorFactory
{
    /// <summary>
    /// Throws NotSupportedException for a platform without a collector.
    /// </summary>
    IDomainItemsCollector Create(Configuration configuration, CancellationToken token);
}

public class DomainItemsCollectorFactory : IDomainItemsCollectorFactory
{
    private readonly IGroupExporterHelperFactory _groupExporterHelperFactory;
    private readonly IPowerShellExecuterFactory _powerShellExecuterFactory;
    private readonly IRepositoryFactory _repositoryFactory;

    public DomainItemsCollectorFactory(IGroupExporterHelperFactory groupExporterHelperFactory, IPowerShellExecuterFactory powerShellExecuterFactory, IRepositoryFactory repositoryFactory)
    {
        _groupExporterHelperFactory = groupExporterHelperFactory ?? throw new ArgumentNullException(nameof(groupExporterHelperFactory));
        _powerShellExecuterFactory = powerShellExecuterFactory ?? throw new ArgumentNullException(nameof(powerShellExecuterFactory));
        _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }

    public IDomainItemsCollector Create(Configuration configuration, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        const PlatformType source = PlatformType.Source;
        const MelveVia.Migrate.Migration.Core.DomainItems.PlatformType sourceSide = MelveVia.Migrate.Migration.Core.DomainItems.PlatformType.Source;
        return configuration.MigrationPlatform switch
        {
            MigrationPlatformExport.GoogleAppsMigration => new GoogleDomainItemsCollector(configuration, source, token),
            MigrationPlatformExport.GoogleVault => new GoogleVaultDomainItemsCollector(configuration, source, token),
            MigrationPlatformExport.GoogleCloudStorage => new GoogleCloudStorageDomainItemsCollector(configuration, source, token),
            MigrationPlatformExport.Exchange2007 or MigrationPlatformExport.Exchange2010 or MigrationPlatformExport.Exchange2013
                or MigrationPlatformExport.Exchange2016 or MigrationPlatformExport.Exchange2019 or MigrationPlatformExport.ExchangeOnlineArchive
                or MigrationPlatformExport.Office365 or MigrationPlatformExport.HostedExchange
                => new ExchangeDomainItemsCollector(configuration, sourceSide, token, _groupExporterHelperFactory, _powerShellExecuterFactory),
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
            MigrationPlatformExport.Dropbox => new DropboxDomainItemsCollector(configuration, sourceSide, _repositoryFactory, token),
            MigrationPlatformExport.AzureStorage => new AzureDomainItemsCollector(configuration, sourceSide, token),
            MigrationPlatformExport.AmazonStorage => new AmazonDomainItemsCollector(configuration, sourceSide, token),
            _ => throw new NotSupportedException($"The source platform {configuration.MigrationPlatform} has no domain-item collector.")
        };
    }
}
