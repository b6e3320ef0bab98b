using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.MigrationWorker.Core;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using UserType = MelveVia.Migrate.Migration.Core.UserType;

namespace MelveVia.Tests.Microsoft
{
    // An Exchange import as the worker's run goes on past its licence check: the import monitor
    // that the runner's factory builds for the destination is prepared, and the folders its
    // importers ask for are read back from the Exchange stand-in's mailbox store.
    // Registers services in the global DIProvider: one class of this collection at a time.
    [Collection("DIProvider")]
    public class ExchangeImportFolderJobTests : IDisposable
    {
        private readonly string _store = Directory.CreateTempSubdirectory("exchange-import-").FullName;

        public void Dispose() => Directory.Delete(_store, true);

        [Fact]
        public void An_exchange_imports_folders_are_made_with_their_real_classes_and_found_again()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IStatisticsManager, StatisticsManager>();
            services.AddSingleton<IMicrosoftTokenManagerFactory, MicrosoftTokenManagerFactory>();
            services.AddSingleton<IOAuthTokenGenerator, OAuthTokenGenerator>();
            services.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();
            services.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();
            DIProvider.Init(services);

            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString(),
                ConfigurationName = "Batch",
                MigrationPlatform = MigrationPlatformExport.Google,
                MigrationPlatformImport = MigrationPlatformImport.ExchangeOffice365,
                ExchangeWsDomainName = "contoso.com",
                ExchangeWsAdminName = "admin@contoso.com",
                ExchangeWsAdminPassword = "secret",
                ExchangeWsDirectEWSUrl = _store,
            };
            var user = new UserConfiguration(configuration)
            {
                ExportName = "alice", ImportName = "alice", ObjectType = UserType.User,
                ProcessCalendar = true, ProcessContacts = true, ProcessTasks = true,
            };
            configuration.UserConfigurations.Add(user);
            FolderStructure.CreateRequiredFolders(configuration, true);

            var statistics = DIProvider.Resolve<IStatisticsManager>().GetUserStatistics(configuration, "alice");
            using var import = new ImportMonitorFactory().GetImportMonitor(configuration, user, statistics, false);
            import.PreProcess(statistics, true);

            // The folders the import's items go to, made by the monitor's own folder migrator as
            // its importers ask for them: a slash-separated mail path, and a calendar, contacts and
            // tasks folder by name; asked again, each is found in the migrator's caches.
            var migrator = import.GetType().GetField("_folderMigrator", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(import)!;
            object Call(string method, params object[] args) => migrator.GetType().GetMethod(method)!.Invoke(migrator, args)!;
            var mail = Call("GetOrCreateMailFolder", "Projects/2024", BasicFolderType.MailItems);
            var calendar = Call("GetMainCalendarFolder", "Team");
            var contacts = Call("GetContactsFolder", "Clients");
            var tasks = Call("GetTasksFolder", "Chores");
            Assert.Equal(Id(mail), Id(Call("GetOrCreateMailFolder", "projects/2024", BasicFolderType.MailItems)));
            Assert.Equal(Id(calendar), Id(Call("GetMainCalendarFolder", "Team")));

            var folders = Folders();
            string ClassOf(string name) => (string)folders.Single(f => (string)f["DisplayName"] == name)["FolderClass"];
            Assert.Equal("IPF.Note", ClassOf("Projects"));
            Assert.Equal("IPF.Note", ClassOf("2024"));
            Assert.Equal("IPF.Appointment", ClassOf("Team"));
            Assert.Equal("IPF.Contact", ClassOf("Clients"));
            Assert.Equal("IPF.Task", ClassOf("Chores"));
        }

        private static string Id(object folderId) => ((Independentsoft.Exchange.FolderId)folderId).Id;

        // Every folder the stand-in keeps, as its JSON files hold them.
        private JObject[] Folders() => Directory.EnumerateFiles(_store, "*.json", SearchOption.AllDirectories)
            .Select(f => JObject.Parse(File.ReadAllText(f))["Folder"] as JObject)
            .Where(o => o != null)
            .ToArray();
    }
}
