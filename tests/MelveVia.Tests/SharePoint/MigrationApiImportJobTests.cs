using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.AzureUtils;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.ExchangeWS.Credentials;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.AzureServiceWrapper;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.ManifestReader;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;
using UserType = MelveVia.Migrate.Migration.Core.UserType;

namespace MelveVia.Tests.SharePoint
{
    // A OneDrive file through the SharePoint Migration API: the parts of 018's import service, as
    // it joins them for a library, pack the file into the containers the site provisions on a
    // blob server of the test's own (Azurite, which .ci/run installs) and follow the job that the
    // CSOM stand-in runs; the file and its list item are read back from the user's drive. (The
    // worker's OneDrive import reaches these parts only after Microsoft Graph has named the
    // user's drive, a service that has no counterpart here.) And the other way: a site's library
    // read through 018's export service, whose manifest container is on the same blob server
    // (AZURE_BLOB_EMULATOR_HOST), as the OneDrive exporter runs it for a library.
    [Collection("DIProvider")]
    public class MigrationApiImportJobTests : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("sp-migration-").FullName;
        private readonly Process _blobServer;

        public MigrationApiImportJobTests()
        {
            _blobServer = Process.Start(new ProcessStartInfo("azurite-blob", $"--blobHost 127.0.0.1 --blobPort 0 --location {_root}/blobs --silent --skipApiVersionCheck --loose")
            {
                RedirectStandardOutput = true,
            })!;
            string line;
            while ((line = _blobServer.StandardOutput.ReadLine()) != null && !line.Contains("listens on "))
            {
            }

            var endpoint = Regex.Match(line ?? string.Empty, @"http://\S+").Value;
            Environment.SetEnvironmentVariable("SHAREPOINT_LOCAL_ROOT", Path.Combine(_root, "sites"));
            Environment.SetEnvironmentVariable("SHAREPOINT_MIGRATION_STORAGE",
                $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={DevelopmentKey};BlobEndpoint={endpoint}/devstoreaccount1;");
            Environment.SetEnvironmentVariable("AZURE_BLOB_EMULATOR_HOST", endpoint);
        }

        // The key of Azurite's development account, devstoreaccount1.
        private const string DevelopmentKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("AZURE_BLOB_EMULATOR_HOST", null);
            _blobServer.Kill();
            _blobServer.WaitForExit();
            Directory.Delete(_root, true);
        }

        // The worker's services that these parts resolve.
        private static void Services()
        {
            var services = new ServiceCollection();
            services.AddSingleton<IStatisticsManager, StatisticsManager>();
            services.AddSingleton<IMicrosoftTokenManagerFactory, MicrosoftTokenManagerFactory>();
            services.AddSingleton<IOAuthTokenGenerator, OAuthTokenGenerator>();
            services.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();
            services.AddSingleton<IRepositoryFactory, RepositoryFactoryPostgre>();
            DIProvider.Init(services);
        }

        [Fact]
        public void A_onedrive_file_packed_into_a_migration_job_lands_in_the_drive_with_its_list_item()
        {
            Services();
            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString(),
                ConfigurationName = "Batch",
                MigrationPlatform = MigrationPlatformExport.DropboxStorage,
                ExchangeWsDomainName = "contoso.com",
                ExchangeWsAdminName = "admin@contoso.com",
                ExchangeWsAdminPassword = "secret",
                ExchangeWsAuthenticationMethod = ExchangeWSAuthenticationMethod.AzureAppCertificateAuthentication,
                MicrosoftGraphClientId = "app-1",
                MicrosoftGraphPfxCertificatePath = "app-1.pfx",
                SharePointAdminUrl = "https://contoso-admin.sharepoint.com",
                SharePointOnlineMigrationApi = true,
                SharePointOnlineMigrationApiStorage = SharePointMigrationApiStorage.Office365,
            };
            var user = new UserConfiguration(configuration) { ExportName = "alice@source.example", ImportName = "alice", ProcessDocuments = true };
            configuration.UserConfigurations.Add(user);
            FolderStructure.CreateRequiredFolders(configuration, true);

            // The user's drive: a personal site whose Documents library the stand-in makes on first use.
            const string drive = "https://contoso-my.sharepoint.com/personal/alice_contoso_com";
            Directory.CreateDirectory(Path.Combine(_root, "sites", "contoso-my.sharepoint.com", "personal", "alice_contoso_com", "Documents"));

            // The Migration API's parts as MigrationApiImportService joins them for the library.
            var resolver = new ConfigurationResolver(configuration, Direction.Import);
            var csom = new OneDriveSharePointObjectFactory(resolver).CreateOneDriveCsom();
            var library = csom.GetMigrationApiConfiguration(drive, "Documents");
            var statistics = DIProvider.Resolve<IStatisticsManager>().GetUserStatistics(configuration, "alice");
            var retry = new RetryExecuterBase(new RetryExecuterManualConfiguration(1, 1000, 10000));
            var containers = new AzureContainerOffice365Manager(configuration, csom, new AzureServiceWrapperO365(), retry);
            containers.SetCurrentSite(drive);
            var builder = new MigrationApiManifestBuilder(containers, configuration.SharePointOnlineMigrationApiMaxPackageSize, configuration.SharePointOnlineMigrationApiMaxPackageItems);
            builder.SetConfiguration(library);
            var jobStore = DbAccessFactory.Create(configuration, typeof(InternalSharePointMigrationApiImportJob), "alice", true, true, false);
            jobStore.CheckSchema();
            var jobs = new MigrationApiJobManager(resolver, statistics, containers, jobStore, csom, retry, "alice");
            // The progress monitor's own TrackJob makes a record whose kind is a hidden string
            // (020's ResourceStrings, whose resource is not in the repository): a recorder stands
            // in for it and keeps the job it is handed.
            var progress = DispatchProxy.Create<IMigrationProgressMonitor, TeamsTests.Answering>();
            builder.Initialise(jobs);
            jobs.Initialise(builder, progress, library, false, UserType.User, "alice");

            // One file as ImportFileInternal packs it: its content encrypted into the package's data
            // container, its manifest entry queued for the package.
            var content = Encoding.UTF8.GetBytes("Quarterly figures, second draft.");
            var package = builder.GetCreateManifestContainer(false, content.Length, "drive/doc-1", false);
            var iv = containers.UploadObject(package.DataContainer.GetBlockBlobReference("f-1"), new MemoryStream(content), package.EncryptionKey, "doc-1");
            builder.RecordItem("drive/doc-1", 200);
            var uniqueId = Guid.NewGuid();
            builder.Containers.Add(new PackageWrapper
            {
                Container = package,
                ManifestArguments = new ManifestArguments
                {
                    Id = "f-1", AzureId = "f-1", InitializationVector = iv, ListItemUniqueId = uniqueId.ToString(), ListItemId = 7,
                    Path = "figures.txt", Name = "figures.txt", Title = "Figures", OriginalLocation = "drive/doc-1", SpObjectType = SPObjectType.SPFile,
                    ParentFolderId = library.RootFolderId.ToString(), Version = "1.0", TimeCreated = new DateTime(2024, 3, 1, 9, 0, 0), TimeLastModified = new DateTime(2024, 3, 2, 10, 30, 0),
                },
            });

            // Closed as DrainPendingJobsQueue closes them: the package becomes a job, which the
            // stand-in runs as it is created; its log reads as MigrationProgressEventRouter reads it.
            builder.Close(builder.ThrowIfError);
            jobs.Close(jobs.ThrowIfError);
            var tracked = ((TeamsTests.Answering)(object)progress).Calls.Single(c => c.Name == "TrackJob");
            Assert.Equal(drive, tracked.Args[1]);
            var log = MigrationProgressEventRouter.ParseLogs(csom.GetMigrationJobProgress(drive, (Guid)tracked.Args[0], string.Empty).Logs);
            Assert.Equal(new[] { MigrationStatus.JobQueued, MigrationStatus.JobStart, MigrationStatus.JobEnd }, log.Select(m => m.Event));
            Assert.Equal(0, log.Last().TotalErrors);

            var libraryFolder = Path.Combine(_root, "sites", "contoso-my.sharepoint.com", "personal", "alice_contoso_com", "Documents");
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(libraryFolder, "figures.txt")));
            var item = JObject.Parse(File.ReadAllText(Path.Combine(libraryFolder, ".splist.json")))["Items"]!.Single(i => (string)i["Path"] == "figures.txt");
            Assert.Equal(uniqueId, (Guid)item["UniqueId"]!);
            Assert.Equal(7, (int)item["Id"]!);
            Assert.Equal("Figures", (string)item["Values"]!["Title"]!["Value"]!);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 0, 0), (DateTime)item["Created"]!);
        }

        [Fact]
        public void A_site_whose_groups_could_not_be_read_fails_the_principal_setup_instead_of_numbering_from_one()
        {
            // The site's groups time out, after the CSOM service's own retries.
            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString(),
                ConfigurationName = "Batch",
                ExchangeWsDomainName = "contoso.com",
                ExchangeWsAdminName = "admin@contoso.com",
                ExchangeWsAdminPassword = "secret",
                ExchangeWsAuthenticationMethod = ExchangeWSAuthenticationMethod.AzureAppCertificateAuthentication,
                MicrosoftGraphClientId = "app-1",
                MicrosoftGraphPfxCertificatePath = "app-1.pfx",
                SharePointAdminUrl = "https://contoso-admin.sharepoint.com",
                SharePointOnlineMigrationApi = true,
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "alice@source.example", ImportName = "alice" });
            FolderStructure.CreateRequiredFolders(configuration, true);
            var csom = DispatchProxy.Create<global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IOneDriveCsom, TeamsTests.Answering>();
            ((TeamsTests.Answering)(object)csom).Answers["GetSiteSharePointGroups"] = _ => throw new System.Net.WebException("The operation has timed out.");
            var manager = new MicrosoftGraphSharePointUserGroupManager(DispatchProxy.Create<global::MelveVia.Migrate.Migration.Microsoft.Interfaces.IGraphService, TeamsTests.Answering>(),
                new ConfigurationResolver(configuration, Direction.Import), csom, null, "alice");

            // As MigrationApiImportService.InitialiseInternal sets it up.
            Assert.Throws<System.Net.WebException>(() => manager.SetAuthenticateUrl("https://contoso.sharepoint.com/sites/team"));
        }

        [Fact]
        public void A_job_log_that_could_not_be_read_is_archived_whole_when_it_is_added_again()
        {
            // The attempt's archive as MigrationApiResultsProcessor makes it, and a job log it
            // downloaded, which another program holds open alone at first.
            var folder = Directory.CreateDirectory(Path.Combine(_root, "logs")).FullName;
            var log = Path.Combine(folder, "download.tmp");
            File.WriteAllText(log, "Job ended with 0 errors.");
            string zipPath;
            using (var archiver = new MigrationApiLogFileArchiver(folder, "Batch", "alice", "2024-06-03-10-00-00"))
            {
                zipPath = archiver.ZipFilePath;
                using (File.Open(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.ThrowsAny<IOException>(() => archiver.AddLogFile(log, "job-1_Import.log"));
                }

                archiver.AddLogFile(log, "job-1_Import.log");
            }

            using var zip = System.IO.Compression.ZipFile.OpenRead(zipPath);
            var entry = Assert.Single(zip.Entries);
            Assert.Equal("Job ended with 0 errors.", new StreamReader(entry.Open()).ReadToEnd());
            Assert.False(File.Exists(log));
        }

        // Reads a package as the export's manifest reader does (ManifestReaderBase: the user and
        // group map, the SPObjects of each manifest) and keeps what it read. The export's own
        // reader, ManifestReaderExport, keeps each item in the batch's store, which 021's
        // ListItemCsomHelper looks up under a column named by a hidden string, so it stops at the
        // first item; this one stands in for its store.
        private sealed class ReadManifests(Configuration configuration) : ManifestReaderBase(configuration, "team", false)
        {
            public readonly List<SPGenericObject> Objects = new();
            public readonly List<ManifestReaderExportOptions> Options = new();

            protected override void SaveManifest(IEnumerable<SPGenericObject> spGenericObjects, IManifestReaderOptions options)
            {
                Objects.AddRange(spGenericObjects);
                Options.Add((ManifestReaderExportOptions)options);
            }
        }

        [Fact]
        public void A_sites_file_and_its_permissions_are_read_through_an_export_job()
        {
            Services();
            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString(),
                ConfigurationName = "Batch",
                MigrationPlatform = MigrationPlatformExport.SharePointOnline,
                ExchangeWsDomainNameExport = "contoso.com",
                ExchangeWsAdminNameExport = "admin@contoso.com",
                ExchangeWsAdminPasswordExport = "secret",
                ExchangeWsAuthenticationMethodExport = ExchangeWSAuthenticationMethod.AzureAppCertificateAuthentication,
                MicrosoftGraphClientIdExport = "app-1",
                MicrosoftGraphPfxCertificatePathExport = "app-1.pfx",
                SharePointAdminUrlExport = "https://contoso-admin.sharepoint.com",
                SharePointOnlineMigrationApiExport = true,
                SharePointOnlineMigrationApiStorage = SharePointMigrationApiStorage.AzureStorage,
                SharePointOnlineMigrationApiStorageAccountNameExport = "devstoreaccount1",
                SharePointOnlineMigrationApiStorageAccountKeyExport = DevelopmentKey,
            };
            var user = new UserConfiguration(configuration) { ExportName = "team", ImportName = "team", ProcessDocuments = true };
            configuration.UserConfigurations.Add(user);
            FolderStructure.CreateRequiredFolders(configuration, true);

            // The team site, made on first use with its groups' permissions, and a file in its
            // library, shared with Bob for contributing (it then has permissions of its own).
            const string site = "https://contoso.sharepoint.com/sites/team";
            var library = Path.Combine(_root, "sites", "contoso.sharepoint.com", "sites", "team", "Shared Documents");
            Directory.CreateDirectory(Path.Combine(library, "Plans"));
            File.WriteAllText(Path.Combine(library, "Plans", "budget.txt"), "The budget is set.");
            using (var context = new global::Microsoft.SharePoint.Client.ClientContext(site))
            {
                context.Load(context.Web);
                context.ExecuteQuery();
                global::Microsoft.SharePoint.Client.Web.ShareObject(context, site + "/Shared Documents/Plans/budget.txt", "bob@contoso.com", "role:1073741827", 0, false, false, false, null, null, false);
                context.ExecuteQuery();
            }

            // The export service as OneDriveSharePointObjectFactory.CreateMigrationApiExportService
            // joins it (its manifest container on the batch's storage account), run for the library
            // as the OneDrive exporter runs it (ProcessLibrary).
            var resolver = new ConfigurationResolver(configuration, Direction.Export);
            var csom = new OneDriveSharePointObjectFactory(resolver).CreateOneDriveCsom();
            var reader = new ReadManifests(configuration);
            var export = new MigrationApiExportService(reader, new AzureServiceWrapper(AzureClientHelper.GetBlobServiceClient(resolver.AzureEnvironment, resolver.AzureAccountName, resolver.AzureAccountKey, resolver.RetryCount)),
                csom, configuration, user.NodeId, new RetryExecuterBase(new RetryExecuterManualConfiguration(1, 1000, 10000)), "team");
            var list = csom.GetMigrationApiConfiguration(site, "Shared Documents");
            export.Process(new MigrationApiExportConfiguration(list.SiteUrl, list.ListId, list.ListUrl));

            var stored = JObject.Parse(File.ReadAllText(Path.Combine(library, ".splist.json")))["Items"]!;
            var fileId = (string)stored.Single(i => (string)i["Path"] == "Plans/budget.txt")["UniqueId"];
            var file = reader.Objects.Select(o => o.Item).OfType<SPFile>().Single();
            Assert.Equal(("budget.txt", "Shared Documents/Plans/budget.txt", fileId, (int)stored.Single(i => (string)i["Path"] == "Plans/budget.txt")["Id"]!, list.ListId.ToString()),
                (file.Name, file.Url, file.Id, file.ListItemIntId, file.ListId));
            Assert.Equal("18", file.AnyAttr.Single(a => a.Name == "Size").Value);
            Assert.Equal(list.ListId.ToString(), reader.Objects.Select(o => o.Item).OfType<SPDocumentLibrary>().Single().Id);
            // Its permissions, as the export reader makes them of its list item's scope.
            var options = Assert.Single(reader.Options);
            string[] Permissions(string scope) => SharePointMigrationApiExportHelper.RoleAssignments(options.DeploymentRoles,
                    options.DeploymentRoleAssignments.SelectMany(a => a.RoleAssignment).Single(a => a.ScopeId == scope), options.UsersGroupsMap)
                .SelectMany(a => a.RoleDefinitionBindings.Select(r => a.Member.Title + ": " + r.RoleTypeKind)).OrderBy(p => p, StringComparer.Ordinal).ToArray();
            var items = reader.Objects.Select(o => o.Item).OfType<SPListItem>().ToList();
            Assert.Equal(new[] { "bob@contoso.com: Contributor", "team Members: Editor", "team Owners: Administrator", "team Visitors: Reader" },
                Permissions(items.Single(i => i.DocId == fileId).ScopeId));
            Assert.Equal(new[] { "team Members: Editor", "team Owners: Administrator", "team Visitors: Reader" },
                Permissions(items.Single(i => i.DocType == ListItemDocType.Folder).ScopeId));
            Assert.Contains(export.UsersGroupsMap.UserCollection, u => u.LoginName.EndsWith("bob@contoso.com"));
        }
    }
}
