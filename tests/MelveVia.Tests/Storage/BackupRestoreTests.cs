/*
 * Tests the backup restore: the exporter that runs each content kind, the mail restore's paging
 * and failed-items rerun, BackupItemsProvider's posting and retries, Gmail label handling,
 * document permission inheritance, BackupFileService's hash check, and content read back from
 * encrypted files. Interfaces are answered by Proxy<T>, whose lambda sees each method and its
 * arguments; Clients and Secrets give BackupItemsProvider its HTTP answers and identity token. The
 * static constructor registers the statistics manager in DIProvider once, and TeamsTests calls the
 * same method. Backup exposes the protected ProcessAccount so a restore can run without a full
 * user export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.DI.MaaS;
using MelveVia.Migrate.Migration.Backup;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Exceptions;
using MelveVia.Migrate.Migration.Backup.Models;
using MelveVia.Migrate.Migration.Backup.Services;
using MelveVia.Migrate.Migration.Backup.Utils;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelveVia.Tests.Storage
{
    // Backup restore (028): every restore exporter pages its items from the backup API through
    // BackupItemsProvider, restores mail with the Gmail labels of the backup, gives documents their
    // parents' permissions, and reads file content back from the bucket through BackupFileService.
    // Registers services in the global DIProvider: one class of this collection at a time.
    [Collection("DIProvider")]
    public class BackupRestoreTests
    {
        /// <summary>
        /// Passed as the API endpoint, and expected back in each request the exporter makes.
        /// </summary>
        private const string Endpoint = "https://backup.test/mails";

        /// <summary>
        /// Runs once before the class is first used, so every test here finds the statistics
        /// manager registered.
        /// </summary>
        static BackupRestoreTests() => RegisterStatistics();

        // A user exporter asks the service locator for the statistics manager, as the worker
        // registers it; another test class may have registered it already.
        internal static void RegisterStatistics()
        {
            // Init is called only when nothing is registered yet, so a registration from the other
            // test class is kept.
            if (DIProvider.Resolve<IStatisticsManager>() == null)
            {
                DIProvider.Init(new ServiceCollection().AddSingleton<IStatisticsManager, StatisticsManager>());
            }
        }

        [Fact]
        public void A_restore_runs_each_kind_the_user_asks_for_in_order_and_stops_at_the_first_that_fails()
        {
            var steps = new List<string>();
            string failAt = null;
            // Records each step and throws BackupRestoreException at the step named in failAt,
            // standing in for a failing exporter.
            object Step(string name, object result = null)
            {
                steps.Add(name);
                return name == failAt ? throw new BackupRestoreException(name) : result;
            }
            // Every exporter the factory builds is a proxy whose every call is one Step; the
            // calendar exporter returns calendar ids ["c1"].
            var factory = Proxy<IBackupDependencyFactory>.Create((method, args) => method.Name switch
            {
                nameof(IBackupDependencyFactory.BuildBackupRestoreMailsExporter) => Proxy<IBackupRestoreMailsExporter>.Create((_, _) => Step("mail")),
                nameof(IBackupDependencyFactory.BuildBackupRestoreDocumentExporter) => Proxy<IBackupRestoreDocumentExporter>.Create((_, _) => Step("documents")),
                nameof(IBackupDependencyFactory.BuildBackupRestoreCalendarsExporter) => Proxy<IBackupRestoreCalendarExporter>.Create((_, _) => Step("calendars", new List<string> { "c1" })),
                nameof(IBackupDependencyFactory.BuildBackupRestoreAppointmentsExporter) => Proxy<IBackupRestoreAppointmentExporter>.Create((_, a) => Step("appointments of " + string.Join(",", (List<string>)a[0]))),
                nameof(IBackupDependencyFactory.BuildBackupRestoreContactsExporter) => Proxy<IBackupRestoreContactExporter>.Create((_, _) => Step("contacts")),
                nameof(IBackupDependencyFactory.BuildBackupRestoreChatAttachmentsExporter) => Proxy<IBackupRestoreChatAttachmentsExporter>.Create((_, _) => Step("chat")),
                _ => null
            });
            // Of the monitor's calls, only ProcessCalendar is recorded.
            var monitor = Proxy<IImportMonitor>.Create((method, _) => method.Name == nameof(IImportMonitor.ProcessCalendar) ? Step("monitor calendar") : null);
            var configuration = new Configuration(false);
            UserConfiguration User(UserType type) => new(configuration)
            {
                ObjectType = type, ProcessMail = true, ProcessDocuments = true, ProcessCalendar = true, ProcessContacts = true, ProcessChatAttachments = true
            };

            new Backup(configuration, factory).Account(User(UserType.User), monitor);
            // For a user, all six kinds run in this order, with the monitor's calendar step
            // between appointments and contacts.
            Assert.Equal(new[] { "mail", "documents", "calendars", "appointments of c1", "monitor calendar", "contacts", "chat" }, steps);

            steps.Clear();
            new Backup(configuration, factory).Account(User(UserType.MailMoveGroup), monitor);
            // A MailMoveGroup account runs only documents, although every kind is turned on.
            Assert.Equal(new[] { "documents" }, steps);

            steps.Clear();
            failAt = "calendars";
            Assert.Throws<BackupRestoreException>(() => new Backup(configuration, factory).Account(User(UserType.User), monitor));
            // A failure at calendars propagates, and nothing after it runs.
            Assert.Equal(new[] { "mail", "documents", "calendars" }, steps);
        }

        [Fact]
        public void A_mail_restore_pages_until_no_token_restores_each_mail_once_and_a_failed_items_run_only_the_recorded_ones()
        {
            var configuration = new Configuration(false)
            {
                MigrationPlatform = MigrationPlatformExport.BackupAmazonStorage,
                AmazonStorageBucketNameExport = "backups",
                AmazonStorageDomainNameExport = "source.test",
                BackupExportThreadCount = 1,
            };
            configuration.BackupRestoreSettings.RestoreIdentifier = "R1";
            configuration.BackupRestoreSettings.SourceUserName = "bob";
            configuration.BackupRestoreSettings.MailsRestoreId = "restore-7";
            configuration.BackupRestoreSettings.MailsEndpoint = Endpoint;
            // Checked at the end: the restore rewrites this label to "+in:mail/R1 bob/Old", from
            // the restore identifier and source user name.
            configuration.Deprovisioning.GoogleMailLabel = "Old";
            var user = new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" };

            var asked = new List<string>();
            // Pages are keyed by their request token; the first request has a null token, looked
            // up as "".
            var pages = new Dictionary<string, BackupItemsResults<BackupMailItem>>
            {
                [""] = new() { NextPageToken = "p2", Items = new List<BackupMailItem> { Mail("m1", "g1"), Mail("m2", "g1") } },
                ["p2"] = new() { Items = new List<BackupMailItem> { Mail("m3", "g3") } },
            };
            var api = Proxy<IBackupItemsProvider>.Create((_, args) =>
            {
                var request = (BackupItemsRequest)args[0];
                asked.Add($"{args[1]} {request.BucketName} {request.UserId} {request.RestoreId} {request.NextPageToken}");
                return Task.FromResult(new BackupItemsResponse<BackupMailItem> { Result = pages[request.NextPageToken ?? ""] });
            });
            var read = new List<string>();
            var storage = Proxy<ICloudStorageService>.Create((method, args) =>
            {
                if (method.Name == nameof(ICloudStorageService.DownloadObject)) read.Add((string)args[0]);
                // Any download gets an empty stream wrapper.
                return method.Name == nameof(ICloudStorageService.DownloadObject) ? new HashedMemoryStreamWrapper(FileHashType.None, FileHashType.None) : null;
            });
            var imported = new List<string>();
            var monitor = Proxy<IImportMonitor>.Create((method, args) => { imported.Add(method.Name); return null; });
            var recorded = new List<FailedItemRetry>();
            var failedItems = Proxy<IFailedItemManager>.Create((method, args) =>
            {
                // Argument 4 of CreateFailedItemRetry is taken as the retry's source ids.
                if (method.Name == nameof(IFailedItemManager.CreateFailedItemRetry)) recorded.Add(new FailedItemRetry { SourceIds = (Dictionary<string, string>)args[4] });
                // GetFailedItems hands back only the recorded retries whose source ids include m3.
                return method.Name == nameof(IFailedItemManager.GetFailedItems) ? recorded.Where(r => r.SourceIds.ContainsValue("m3")) : null;
            });
            void Restore() => new BackupRestoreMailsExporter(Proxy<ICloudStorageItemExporterFactory>.Create(), configuration, user, new UserStatistics(), storage, monitor, api, failedItems).Process();

            Restore();

            // The first request carries no token (hence the trailing space); the second carries
            // p2, and no third is made because page p2 has no token.
            Assert.Equal(new[] { $"{Endpoint} backups ann@source.test restore-7 ", $"{Endpoint} backups ann@source.test restore-7 p2" }, asked);
            Assert.Equal(new[] { "meta/m1", "meta/m3" }, read);
            // ProcessStoredIds is called twice during this run.
            Assert.Equal(new[] { "ProcessStoredIds", "ProcessStoredIds" }, imported);
            Assert.Equal("+in:mail/R1 bob/Old", configuration.Deprovisioning.GoogleMailLabel);

            read.Clear();
            // In a failed-items run, only mails listed by the failed item manager are read, here
            // m3.
            configuration.MigrationType = Migrate.Migration.Core.Enums.MigrationType.FailedItems;
            Restore();
            Assert.Equal(new[] { "meta/m3" }, read);
        }

        [Fact]
        public void A_mail_restore_goes_on_past_an_empty_page_that_carries_a_token()
        {
            var configuration = new Configuration(false) { MigrationPlatform = MigrationPlatformExport.BackupAmazonStorage, BackupExportThreadCount = 1 };
            configuration.BackupRestoreSettings.MailsEndpoint = Endpoint;
            var user = new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" };
            var pages = new Dictionary<string, BackupItemsResults<BackupMailItem>>
            {
                [""] = new() { NextPageToken = "p2", Items = new List<BackupMailItem>() },
                ["p2"] = new() { Items = new List<BackupMailItem> { Mail("m1", "g1") } },
            };
            var asked = new List<string>();
            var api = Proxy<IBackupItemsProvider>.Create((_, args) =>
            {
                asked.Add(((BackupItemsRequest)args[0]).NextPageToken ?? "");
                // A request that does not move on asks for the empty first page again and again.
                Assert.True(asked.Count <= 2, "pages asked: " + string.Join(",", asked));
                // Each request is answered with the page for the token it carried.
                return Task.FromResult(new BackupItemsResponse<BackupMailItem> { Result = pages[asked[^1]] });
            });
            var read = new List<string>();
            var storage = Proxy<ICloudStorageService>.Create((method, args) =>
            {
                if (method.Name != nameof(ICloudStorageService.DownloadObject)) return null;
                read.Add((string)args[0]);
                return new HashedMemoryStreamWrapper(FileHashType.None, FileHashType.None);
            });

            new BackupRestoreMailsExporter(Proxy<ICloudStorageItemExporterFactory>.Create(), configuration, user, new UserStatistics(), storage, Proxy<IImportMonitor>.Create(), api, Proxy<IFailedItemManager>.Create()).Process();

            // The empty first page's token is still followed, and its one mail is read from the
            // next page.
            Assert.Equal(new[] { "", "p2" }, asked);
            Assert.Equal(new[] { "meta/m1" }, read);
        }

        /// <summary>
        /// The metadata reference "meta/" + id is what the restore downloads from storage.
        /// </summary>
        private static BackupMailItem Mail(string id, string mailItemId) => new() { Id = id, MailItemId = mailItemId, MetadataReference = "meta/" + id };

        [Fact]
        public void A_page_is_posted_with_the_bearer_token_and_a_failed_status_is_asked_again()
        {
            var sent = new List<(string Authorization, string Body)>();
            // The first send gets 503, the second a page with one mail, its labels and blob
            // reference, and a next token.
            var answers = new Queue<HttpResponseMessage>(new[]
            {
                new HttpResponseMessage(HttpStatusCode.ServiceUnavailable),
                new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StringContent("{\"StatusCode\":200,\"Result\":{\"Items\":[{\"Id\":\"m1\",\"MailItemId\":\"g1\",\"Labels\":[\"INBOX\",\"Work\"],\"BlobReference\":\"contents/ab\"}],\"NextPageToken\":\"p2\"}}")
                }
            });
            // Retry count 2, so up to three attempts in all.
            var provider = new BackupItemsProvider(new Clients(request =>
            {
                // Keeps each send's Authorization header and body so the retry can be compared
                // with the first attempt.
                sent.Add((request.Headers.Authorization.ToString(), request.Content.ReadAsStringAsync().Result));
                return answers.Dequeue();
            }), new Secrets("token-1"), 2);

            var response = provider.GetAsync<BackupMailItem>(new BackupItemsRequest { RestoreId = "r1", UserId = "ann@contoso.test", NextPageToken = "p1" }, Endpoint).Result;

            // The 503 is asked again, and the second send succeeds.
            Assert.Equal(2, sent.Count);
            Assert.All(sent, s => Assert.Equal("Bearer token-1", s.Authorization));
            // The JSON body carries the request's restore id and page token under their property
            // names.
            Assert.Contains("\"RestoreId\":\"r1\"", sent[1].Body);
            Assert.Contains("\"NextPageToken\":\"p1\"", sent[1].Body);
            var item = Assert.Single(response.Result.Items);
            Assert.Equal(("m1", "g1", "contents/ab"), (item.Id, item.MailItemId, item.BlobReference));
            Assert.Equal(new[] { "INBOX", "Work" }, item.Labels);
            Assert.Equal("p2", response.Result.NextPageToken);
        }

        [Fact]
        public void Only_backup_failures_are_asked_again_and_the_last_one_reaches_the_exporter()
        {
            // No identity token: a backup failure, asked again up to the retry count.
            var secrets = new Secrets(null);
            // A null identity token is a backup failure; the handler throws if anything is sent,
            // so no request is made.
            var noToken = new BackupItemsProvider(new Clients(_ => throw new InvalidOperationException("not sent")), secrets, 2);
            // Wait wraps the failure in an AggregateException, hence the check on InnerException.
            var failure = Assert.ThrowsAny<Exception>(() => noToken.GetAsync<BackupMailItem>(new BackupItemsRequest(), Endpoint).Wait());
            Assert.IsType<BackupRestoreException>(failure.InnerException);
            // Three token requests: the first attempt plus two retries.
            Assert.Equal(3, secrets.Asked);

            // A transport failure is not a backup failure: it is not asked again.
            int calls = 0;
            // Here the send itself throws HttpRequestException.
            var unreachable = new BackupItemsProvider(new Clients(_ => { calls++; throw new HttpRequestException("refused"); }), new Secrets("t"), 2);
            failure = Assert.ThrowsAny<Exception>(() => unreachable.GetAsync<BackupMailItem>(new BackupItemsRequest(), Endpoint).Wait());
            Assert.IsType<HttpRequestException>(failure.InnerException);
            // One call: the transport failure reaches the caller without a retry.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void Restored_gmail_labels_set_the_message_flags_and_only_user_labels_stay_labels()
        {
            IInternalMailMessage unread = new InternalMailMessage();
            // INBOX, UNREAD, STARRED and IMPORTANT set flags (STARRED as IsFlagged) and are not
            // kept as labels; Work and Travel stay, in their order.
            GmailLabelUtil.ProcessLabels(new List<string> { "INBOX", "UNREAD", "STARRED", "Work", "IMPORTANT", "Travel" }, ref unread);
            IInternalMailMessage read = new InternalMailMessage();
            // Without UNREAD a message is read, and SENT sets IsSent.
            GmailLabelUtil.ProcessLabels(new List<string> { "SENT" }, ref read);

            Assert.False(unread.IsRead);
            Assert.True(unread.IsInbox && unread.IsFlagged && unread.IsImportant);
            Assert.False(unread.IsSent || unread.IsTrash || unread.IsSpam || unread.IsDraft);
            Assert.Equal(new[] { "Work", "Travel" }, unread.Labels);
            Assert.True(read.IsRead && read.IsSent);
            Assert.Empty(read.Labels);
        }

        [Fact]
        public void A_document_takes_the_entries_of_its_parents_for_users_it_does_not_list_and_readers_are_dropped()
        {
            var processor = new BackupRestoreDocumentProcessor(Proxy<IDbAccessCreator>.Create(), Proxy<IImportMonitor>.Create(), new UserStatistics(), new Configuration(false), "ann");
            // root gives ann writer and bob reader; sub, below root, gives dan writer; loop is its
            // own parent.
            var folders = new Dictionary<string, BackupItemMapping>
            {
                ["root"] = new() { Id = "root", AclList = Acl(("ann", "writer"), ("bob", "reader")) },
                ["sub"] = new() { Id = "sub", Parent = "root", AclList = Acl(("dan", "writer")) },
                // A parent chain that comes back to itself ends where it repeats.
                ["loop"] = new() { Id = "loop", Parent = "loop", AclList = Acl(("eve", "commenter")) },
            };

            var inherits = new BackupItemMapping { Parent = "sub", AclList = Acl(("ann", "owner"), ("cat", "reader")) };
            // Each call gets a new empty set.
            processor.FixDocumentPermissions(folders, inherits, inherits.Parent, new HashSet<string>());
            var own = new BackupItemMapping { Parent = "sub", AclChangedItemSpecific = true, AclList = Acl(("cat", "reader"), ("fay", "writer")) };
            processor.FixDocumentPermissions(folders, own, own.Parent, new HashSet<string>());
            var looped = new BackupItemMapping { Parent = "loop", AclList = Acl() };
            processor.FixDocumentPermissions(folders, looped, looped.Parent, new HashSet<string>());

            // ann keeps her own owner entry over root's writer one, dan's writer comes from sub,
            // and every reader, cat's and bob's, is dropped.
            Assert.Equal(new[] { "ann:owner", "dan:writer" }, inherits.AclList.Select(a => a.User + ":" + a.Role));
            // With AclChangedItemSpecific set, no parent entries are taken, and cat's reader entry
            // is still dropped.
            Assert.Equal(new[] { "fay:writer" }, own.AclList.Select(a => a.User + ":" + a.Role));
            // The self-referencing parent gives its entry once, and the walk then stops.
            Assert.Equal(new[] { "eve:commenter" }, looped.AclList.Select(a => a.User + ":" + a.Role));
        }

        [Fact]
        public void A_downloaded_file_must_match_the_hash_recorded_at_backup_and_empty_files_and_folders_are_not_downloaded()
        {
            int downloads = 0;
            // Source hash by MD5 and destination hash by SHA-1 over the 17 bytes of "quarterly
            // figures".
            var content = new HashedMemoryStreamWrapper(FileHashType.Md5, FileHashType.Sha1);
            content.Stream.Write(Encoding.UTF8.GetBytes("quarterly figures"));
            var storage = Proxy<ICloudStorageService>.Create((method, args) =>
            {
                Assert.Equal(nameof(ICloudStorageService.DownloadObject), method.Name);
                Assert.Equal("contents/ab", args[0]);
                downloads++;
                return content;
            });
            var files = new BackupFileService(new Configuration(false), storage);

            // A zero-size file gives an empty stream and a folder gives null, both without a
            // download.
            Assert.Equal(0, files.GetFileStream(new InternalDocument { FileSize = 0 }, "t").Length);
            Assert.Null(files.GetFileStream(new InternalDocument { FileSize = 5, IsFolder = true }, "t"));
            Assert.Equal(0, downloads);

            var tampered = new InternalDocument { FileSize = 17, CloudStorageObjectReference = "contents/ab", DestinationContentHash = "00" };
            // A DestinationContentHash that differs from the downloaded content's source hash
            // raises InvalidSignatureException.
            Assert.Throws<InvalidSignatureException>(() => files.GetFileStream(tampered, "t"));

            var intact = new InternalDocument { FileSize = 17, CloudStorageObjectReference = "contents/ab", DestinationContentHash = content.SourceHash };
            Assert.Same(content.Stream, files.GetFileStream(intact, "t"));
            // On a match the downloaded stream comes back as is, and DestinationContentHash is
            // replaced by the destination hash.
            Assert.Equal(content.DestinationHash, intact.DestinationContentHash);
        }

        [Fact]
        public void An_archived_mail_restored_in_deprovisioning_mode_keeps_its_downloaded_content_for_the_import()
        {
            // A new temporary folder holds the storage, and is deleted at the end.
            var root = Directory.CreateTempSubdirectory("restore").FullName;
            // A unique application name keeps this run's storage apart from any other.
            var configuration = new Configuration(false) { ApplicationName = Guid.NewGuid().ToString(), StorageLocation = StorageLocation.OtherFolder, StorageLocationFolder = root };
            // The storage context must exist before its temp folder can be named and created.
            configuration.InitStorageContext();
            configuration.Deprovisioning.Enabled = true;
            Directory.CreateDirectory(configuration.StorageContext.GetTempFolder(configuration.ApplicationName));
            var content = Encoding.UTF8.GetBytes("Subject: Minutes\r\n\r\nAgreed.\r\n");
            // As the storage services download a raw object: into an encrypted file of the name they are given.
            var storage = Proxy<ICloudStorageService>.Create((_, args) =>
            {
                // Argument 2 is the file name the exporter chose; the content is written there
                // encrypted, and CompleteWrite finishes the file.
                var raw = new HashedRfc822CryptoStreamWrapper((string)args[2], FileHashType.None, FileHashType.None, false);
                raw.Stream.Write(content);
                ((Rfc822CryptoStream)raw.Stream).CompleteWrite();
                return raw;
            });
            var mail = new InternalMailMessage { Id = "m1", MessageId = "<m1@source.test>" };

            // The content step that the mail restore hands to SaveMail for each backed-up mail.
            CloudStorageMailExporter.SetMessageContent(true, configuration, storage, "contents/m1", mail);

            // The mail importer reads the message's content back from that file with its key.
            using (var stream = MailMessageUtils.GetDataStream(configuration, mail))
            {
                var read = new MemoryStream();
                stream.CopyTo(read);
                // The bytes read back through the importer's stream equal those written, so the
                // deprovisioning restore kept the downloaded file.
                Assert.Equal(content, read.ToArray());
            }
            Directory.Delete(root, true);
        }

        [Theory]
        [InlineData(MigrationPlatformImport.AmazonStorage)]
        [InlineData(MigrationPlatformImport.AzureStorage)]
        [InlineData(MigrationPlatformImport.GoogleCloudStorage)]
        public void A_readiness_check_of_a_storage_destination_reports_its_domain_and_users_as_destination_data(MigrationPlatformImport destination)
        {
            // The destination's collector as the readiness scan takes it from the factory, and the
            // message the scan stores once the users are read (the storage is not reached here).
            var configuration = new Configuration(false) { MigrationPlatformImport = destination };
            // The factory is given proxies for groups, PowerShell and repositories; none of them
            // is called here.
            var collector = new ObbeNo.ToolsService.DomainItems.DomainItemsCollectorFactory(Proxy<MelveVia.Migrate.Migration.Core.Groups.IGroupExporterHelperFactory>.Create(),
                Proxy<MelveVia.Migrate.Migration.Core.PowerShell.IPowerShellExecuterFactory>.Create(), Proxy<MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces.IRepositoryFactory>.Create())
                .Create(configuration, PlatformType.Destination, CancellationToken.None);

            var message = collector.FormatResultMessageFunc(new MelveVia.Migrate.Common.MigrationReadiness.DomainItemsResult { Domain = "dest.test", Users = new HashSet<string> { "ann", "bob" } });

            // The message is the localized destination success text with the domain and the count
            // of users, 2.
            Assert.Equal(string.Format(ObbeNo.Localization.MigrationReadinessTests.DestinationData_Success, "dest.test", 2), message);
        }

        // As UserExporterBase.Process hands the user and the import monitor to the account step;
        // the storage service is the one each backup platform's exporter opens.
        private sealed class Backup(Configuration configuration, IBackupDependencyFactory factory) : BackupUserExporter(configuration, factory)
        {
            // Each backup platform's exporter names the shared exporter logger, as the base's
            // subclasses do.
            static Backup() => _logger = NLog.LogManager.GetLogger(nameof(Backup));

            /// <summary>
            /// Every account gets a storage proxy whose calls all return null.
            /// </summary>
            protected override ICloudStorageService GetCloudStorageServiceForExport(Configuration configuration, UserConfiguration user) => Proxy<ICloudStorageService>.Create();

            /// <summary>
            /// Sets the protected user and monitor that ProcessAccount reads, then runs it with new
            /// statistics.
            /// </summary>
            public void Account(UserConfiguration user, IImportMonitor monitor)
            {
                _user = user;
                _monitor = monitor;
                ProcessAccount(new UserStatistics());
            }
        }

        /// <summary>
        /// Builds an ACL list in the given order, one AclItem per user and role.
        /// </summary>
        private static List<AclItem> Acl(params (string User, string Role)[] entries) =>
            entries.Select(e => new AclItem { User = e.User, Role = e.Role }).ToList();

        private sealed class Secrets(string token) : ISecretManager
        {
            /// <summary>
            /// Counts identity token requests, one per attempt of the provider.
            /// </summary>
            public int Asked;
            public string ServiceAccountJson => null;
            public bool UseApplicationDefaultCredentials => false;
            public string JsonCredentialsOrNull => null;
            public void SetEnvironmentCredentials() { }
            /// <summary>
            /// Hands back the same token each time, null included.
            /// </summary>
            public Task<string> GetIdentityTokenAsync(string endpoint) { Asked++; return Task.FromResult(token); }
            public Task<string> GetScopedAccessTokenAsync(IEnumerable<string> scopes) => Task.FromResult<string>(null);
        }

        // The backup API: each request is answered by the test's function.
        private sealed class Clients(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler, IHttpClientFactory
        {
            /// <summary>
            /// disposeHandler is false, so disposing one client leaves this handler usable for the
            /// next.
            /// </summary>
            public HttpClient CreateClient(string name) => new HttpClient(this, false);
            /// <summary>
            /// Answers synchronously; an exception from the answer is thrown out of SendAsync.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.FromResult(answer(request));
        }

        // An interface the code under test is handed but only calls where the test says.
        public class Proxy<T> : DispatchProxy where T : class
        {
            private Func<MethodInfo, object[], object> _answer;
            public static T Create(Func<MethodInfo, object[], object> answer = null)
            {
                T proxy = DispatchProxy.Create<T, Proxy<T>>();
                ((Proxy<T>)(object)proxy)._answer = answer ?? ((_, _) => null);
                return proxy;
            }
            /// <summary>
            /// Every call on the proxy goes to the answer; with none given, every call returns
            /// null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => _answer(targetMethod, args);
        }
    }
}
