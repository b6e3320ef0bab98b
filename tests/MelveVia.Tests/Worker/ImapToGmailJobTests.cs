using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Auth;
using MelveVia.Migrate.Migration.Imap;
using MelveVia.Migrate.Migration.MigrationWorker.Core;
using MelveVia.Migrate.Migration.MigrationWorker.Core.Utils;
using MelveVia.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelveVia.Tests.Worker
{
    // One item's export and import behind the licence check, which stays in force (no key is made):
    // the worker's container and configuration, the IMAP exporter the runner picks for the source
    // and the import monitor its factory builds for a Google destination, joined as the exporter's
    // Process joins them once the check has passed. The mailbox is Dovecot's; Google's APIs are the
    // stand-ins' local store ($GOOGLE_APIS_LOCAL_ROOT), from which the import is read back.
    [Collection("DIProvider")]
    public sealed class ImapToGmailJobTests : IDisposable
    {
        private readonly string _google = Directory.CreateTempSubdirectory("google-apis").FullName;

        public ImapToGmailJobTests() => Environment.SetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT", _google);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT", null);
            Directory.Delete(_google, true);
        }

        // The part of UserExporterBase.Process that runs once the licence check has passed.
        private sealed class ExporterPastLicenceCheck(Configuration configuration) : ImapUserExporter(configuration)
        {
            public IUserStatistics Run(UserConfiguration user)
            {
                _user = user;
                var statistics = _statisticsManager.GetUserStatistics(_configuration, user.ImportName);
                GetFailedItemProvider().ToSqlite(_configuration, user.ImportName, statistics);
                _monitor = DIProvider.Resolve<IImportMonitorFactory>().GetImportMonitor(_configuration, user, statistics, false);
                statistics.UserExportName = user.ExportName;
                ProcessAccount(statistics);
                _monitor.PostExportComplete(statistics);
                _monitor.PostProcess(statistics);
                return statistics;
            }
        }

        [Fact]
        public void An_imap_mailbox_is_imported_into_gmail_where_its_messages_are_read_back()
        {
            using var imap = new DovecotServer(("erin", "erin-pass"));
            imap.Append("erin", "erin-pass", "INBOX", DovecotServer.Message("ann@example.com", "erin@example.com", "Agenda", "Monday at ten."));
            imap.Append("erin", "erin-pass", "Projects", DovecotServer.Message("erin@example.com", "bob@example.com", "Plan", "Draft one."));
            foreach (var folder in new[] { "Drafts", "Junk", "Sent", "Trash" })
            {
                imap.Append("erin", "erin-pass", folder);
            }

            // The destination's service account key, as the customer downloads it.
            var key = Path.Combine(_google, "service-account.json");
            using (var rsa = System.Security.Cryptography.RSA.Create(2048))
            {
                File.WriteAllText(key, new Newtonsoft.Json.Linq.JObject { ["client_email"] = "migration@example.iam.gserviceaccount.com", ["private_key"] = rsa.ExportPkcs8PrivateKeyPem() }.ToString());
            }

            var configuration = new Configuration
            {
                GoogleImportAuthenticationMethod = GoogleAuthenticationMethod.JSON, ImportGoogleJsonPath = key,
                ImportGoogleServiceAccountEmail = "migration@example.iam.gserviceaccount.com",
                ApplicationName = Guid.NewGuid().ToString(), ConfigurationName = "Batch",
                MigrationPlatform = MigrationPlatformExport.ImapImport, MigrationPlatformImport = MigrationPlatformImport.GoogleApps,
                ImapServerAddress = "127.0.0.1", ImapServerPort = imap.Port, ImapSSL = false, ImapAuthentication = ImapAuthentication.LoginUser,
                EmailFromDate = DateTime.Today.AddYears(-1), EmailToDate = DateTime.Today.AddDays(1), GMailDomain = "example.com", GMailAdminName = "admin@example.com"
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "erin", ImportName = "erin@example.com", Password = "erin-pass" });
            var file = Path.Combine(Directory.CreateTempSubdirectory("imap-gmail").FullName, "configuration.xml");
            using (var stream = File.Create(file))
            {
                configuration.SaveXml(stream);
            }

            // As MigrationWorkerRunner starts: the worker's container over its arguments, the
            // configuration it loads, the runner's folders and its exporter for the source.
            string[] arguments = ["/Name:erin@example.com", "/File:" + file, "/AssemblyName:MelveVia.Library", "/ParallelMigrationType:All"];
            var services = DIRegistration.Build(MigrationWorkerRunner.GetWorkerOptions(arguments));
            DIProvider.Init(services);
            var loaded = DIProvider.Resolve<MelveVia.Migrate.Migration.Core.ConfigProvider.IConfigurationProvider>().GetConfiguration();
            FolderStructure.CreateRequiredFolders(loaded, true);
            var user = loaded.LocateProcessingUser("erin@example.com");

            var statistics = new ExporterPastLicenceCheck(loaded).Run(user);

            // Read back from the destination: each message once, the folder as a label.
            var gmail = new GoogleServiceFactory(loaded).Gmail("erin@example.com", false);
            var imported = gmail.Users.Messages.List("erin@example.com").Execute().Messages
                .Select(m => gmail.Users.Messages.Get("erin@example.com", m.Id).Execute()).ToList();
            Assert.Equal(["Agenda", "Plan"], imported.Select(m => m.Payload.Headers.Single(h => h.Name == "Subject").Value).Order());
            var projects = gmail.Users.Labels.List("erin@example.com").Execute().Labels.Single(l => l.Name == "Projects");
            Assert.Contains(projects.Id, imported.Single(m => m.Payload.Headers.Any(h => h.Value == "Plan")).LabelIds);
            Assert.Equal(2, statistics.EmailExportSuccess);
        }
    }
}
