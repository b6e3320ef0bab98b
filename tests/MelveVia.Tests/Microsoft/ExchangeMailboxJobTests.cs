using System;
using System.IO;
using System.Linq;
using Independentsoft.Exchange;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using UserType = MelveVia.Migrate.Migration.Core.UserType;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

namespace MelveVia.Tests.Microsoft
{
    // The Exchange connector's own jobs against a mailbox store in a temporary folder (the
    // stand-in's Exchange server): which endpoint the destination signs in to, the source's public
    // folder list, and whose mailbox the import monitor writes to.
    // Registers services in the global DIProvider: one class of this collection at a time.
    [Collection("DIProvider")]
    public class ExchangeMailboxJobTests : IDisposable
    {
        private readonly string _store = Directory.CreateTempSubdirectory("exchange-store-").FullName;

        // As the worker registers them (its DIRegistration also reads a settings file): the
        // statistics the exporter reports to and the token manager each Exchange sign-in asks for.
        static ExchangeMailboxJobTests()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IStatisticsManager, StatisticsManager>();
            services.AddSingleton<IMicrosoftTokenManagerFactory, MicrosoftTokenManagerFactory>();
            services.AddSingleton<IOAuthTokenGenerator, OAuthTokenGenerator>();
            services.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();
            services.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();
            DIProvider.Init(services);
        }

        public void Dispose() => Directory.Delete(_store, true);

        private Configuration Settings() => new Configuration(false)
        {
            MigrationPlatform = MigrationPlatformExport.ExchangeWSO365,
            MigrationPlatformImport = MigrationPlatformImport.ExchangeOffice365,
            ExchangeWsDomainName = "contoso.com",
            ExchangeWsAdminName = "admin@contoso.com",
            ExchangeWsAdminPassword = "secret",
            ExchangeWsRetryCount = 0,
            ExchangeWsMaxWaitTime = 0,
        };

        [Fact]
        public void The_destination_signs_in_to_its_direct_url_before_its_autodiscovery_url()
        {
            var configuration = Settings();
            configuration.ExchangeWsAutoDiscoveryUrl = "https://autodiscover.contoso.com/autodiscover/autodiscover.xml";
            configuration.ExchangeWsDirectEWSUrl = _store;
            new ExchangeWsUserImporter(configuration, "alice", configuration.ExchangeWsAdminName, "secret", "alice@contoso.com", null, UserType.User).TestConnection();

            // Without a direct URL the autodiscovery URL is used; a server that can't be reached
            // is reported as the connector's own failure.
            configuration.ExchangeWsDirectEWSUrl = null;
            var importer = new ExchangeWsUserImporter(configuration, "alice", configuration.ExchangeWsAdminName, "secret", "alice@contoso.com", null, UserType.User);
            Assert.Throws<ExchangeWSExporterException>(importer.TestConnection);
        }

        [Fact]
        public void Public_folders_are_listed_by_path_and_calendars_only_through_their_subfolders()
        {
            var service = new Independentsoft.Exchange.Service(_store);
            var root = new StandardFolderId(StandardFolder.PublicFoldersRoot);
            var sales = service.CreateFolder(new Folder("Sales", "IPF.Note"), root);
            service.CreateFolder(new Folder("EU", "IPF.Note"), sales);
            var events = service.CreateFolder(new Folder("Events", "ipf.appointment"), root);
            service.CreateFolder(new Folder("Archive", "IPF.Note"), events);

            var configuration = Settings();
            configuration.ExchangeWsDirectEWSUrlExport = _store;
            var folders = new ExchangeWsUserExporter(configuration).ListPublicFolders();

            var sep = Path.DirectorySeparatorChar;
            Assert.Equal(new[] { "Sales", "Sales" + sep + "EU", "Events" + sep + "Archive" }, folders.Select(f => f.ExportName));
            Assert.All(folders, f => Assert.Equal(UserType.ExchangeWSPublicFolder, f.ObjectType));

            // For a Google destination they become Google public folders.
            configuration.MigrationPlatformImport = MigrationPlatformImport.GoogleApps;
            Assert.All(new ExchangeWsUserExporter(configuration).ListPublicFolders(), f => Assert.Equal(UserType.GooglePublicFolder, f.ObjectType));
        }

        // Exchange reports a calendar's class as "IPF.Appointment".
        [Fact]
        public void A_public_calendar_is_known_by_its_class_in_the_case_the_server_gives()
        {
            var service = new Independentsoft.Exchange.Service(_store);
            var meetings = service.CreateFolder(new Folder("Meetings", "IPF.Appointment"), new StandardFolderId(StandardFolder.PublicFoldersRoot));
            service.CreateFolder(new Folder("Minutes", "IPF.Note"), meetings);

            var configuration = Settings();
            configuration.ExchangeWsDirectEWSUrlExport = _store;

            Assert.Equal(new[] { "Meetings" + Path.DirectorySeparatorChar + "Minutes" }, new ExchangeWsUserExporter(configuration).ListPublicFolders().Select(f => f.ExportName));
        }

        [Fact]
        public void The_import_monitor_writes_to_the_users_mailbox_and_groups_through_the_admin()
        {
            var configuration = Settings();
            var monitor = new ExchangeImportMonitor(configuration);

            Assert.Equal("alice@contoso.com", monitor.GetUserStableId(new UserConfiguration(configuration) { ImportName = "alice", ObjectType = UserType.User }));
            Assert.Equal("admin@contoso.com", monitor.GetUserStableId(new UserConfiguration(configuration) { ImportName = "sales", ObjectType = UserType.PublicFolder }));
        }
    }
}
