/*
 * Runs Google migration steps end to end against local Google APIs whose data lives under a
 * temporary root named by GOOGLE_APIS_LOCAL_ROOT. A test builds a batch with key files from
 * Connections, fills both domains' directories through GoogleToGoogle where needed, then boots the
 * worker through Worker, which saves the batch, builds the container and returns the loaded
 * configuration and user. Run opens the destination's import monitor and calls an account step
 * that the Vault or Google subclass exposes. Results are then read back from the destination's
 * local store. Dispose restores the environment and resets the DI container shared through the
 * collection.
 */
using System.Text;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using DocumentFormat.OpenXml.Packaging;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Vault;
using MelveVia.Migrate.Migration.Google.Export;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Tests.DataAccess;
using Dapper;
using MelveVia.Migrate.Migration.Google.LinkParser;
using MelveVia.Migrate.Migration.MigrationWorker.Core.Utils;
using Microsoft.Extensions.DependencyInjection;
using MelveVia.Migrate.Migration.MigrationWorker.Core;
using Stubs.GoogleApis;
using MelveVia.Tests.Programs;
using Xunit;
using static MelveVia.Tests.Storage.BackupRestoreTests;
using A = DocumentFormat.OpenXml.Drawing;
using Cal = Google.Apis.Calendar.v3.Data;
using P = DocumentFormat.OpenXml.Presentation;
using W = DocumentFormat.OpenXml.Wordprocessing;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace MelveVia.Tests.Google
{
    // Google jobs from the worker's runner, behind the licence check: the exporter that
    // MigrationRunner picks for the source, its account step with the import monitor that
    // UserExporterBase.Process builds for the destination after the check, on data put into the
    // Google stand-ins (GOOGLE_APIS_LOCAL_ROOT), read back from the destination's stand-in.
    [Collection("DIProvider")]
    public class GoogleJobTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and so its own temporary root; data put there by one
        /// test's services is not seen by another.
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("google-job").FullName;
        /// <summary>
        /// The value that was set before this test, put back in Dispose so later tests see the
        /// environment as it was.
        /// </summary>
        private readonly string _previousRoot = Environment.GetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT");

        /// <summary>
        /// Data of the local APIs lands under this root, as the paths the tests read show: the
        /// directory records and the storage bucket are folders below it.
        /// </summary>
        public GoogleJobTests() => Environment.SetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT", _root);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GOOGLE_APIS_LOCAL_ROOT", _previousRoot);
            // Worker replaced the shared container with the worker's own; an empty one takes its
            // place. RegisterStatistics, imported statically from BackupRestoreTests, is then
            // called again for the tests that follow.
            DIProvider.Init(new ServiceCollection());
            RegisterStatistics();
        }

        // The worker's start for one item of a saved batch: its container (007 DIRegistration, as
        // Program.Main builds it; with GOOGLE_APIS_LOCAL_ROOT set Google's sign-in is the local
        // one, no token server is reached), the batch as MigrationRunner loads it, and its folders.
        private (Configuration, UserConfiguration) Worker(Configuration batch, string item)
        {
            // The batch goes through a file because the worker options take it by path after
            // /File:; a fresh GUID name keeps repeated saves in one test from overwriting each
            // other.
            var file = Path.Combine(_root, Guid.NewGuid().ToString("N") + ".xml");
            using (var stream = File.Create(file))
            {
                batch.SaveXml(stream);
            }
            // The two arguments are read as the worker's command line: /Name: picks the item to
            // process and /File: the saved batch.
            var services = DIRegistration.Build(MigrationWorkerRunner.GetWorkerOptions(new[] { "/Name:" + item, "/File:" + file }));
            DIProvider.Init(services);
            // The configuration comes from the registered provider, not the batch passed in, so
            // the tests go on with the copy the worker itself loaded.
            var configuration = DIProvider.Resolve<MelveVia.Migrate.Migration.Core.ConfigProvider.IConfigurationProvider>().GetConfiguration();
            FolderStructure.CreateRequiredFolders(configuration, true);
            // The item is found by its import name; the tests use the same name for export and
            // import, so either would fit.
            return (configuration, configuration.LocateProcessingUser(item));
        }

        // As UserExporterBase.Process goes on past the licence check: the import monitor for the
        // destination (isInitial false), then the account step.
        private static IUserStatistics Run(Action<UserConfiguration, IImportMonitor, IUserStatistics> account, Configuration configuration, UserConfiguration user)
        {
            // A new statistics object per run, returned so the test can read the counts that the
            // account step added.
            var statistics = new UserStatistics();
            // The using disposes the monitor when Run returns, after the account step has finished
            // with it.
            using var monitor = new ImportMonitorFactory().GetImportMonitor(configuration, user, statistics, false);
            account(user, monitor, statistics);
            return statistics;
        }

        private sealed class Vault(Configuration configuration) : GoogleVaultUserExporter(configuration)
        {
            public void Account(UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics)
            {
                // The exporter's user and monitor fields are set by hand before ProcessAccount,
                // which then works for this user against this monitor.
                _user = user;
                _monitor = monitor;
                ProcessAccount(statistics);
            }
        }

        // Process sets up the source's services before the licence check (InitTests does the same
        // for the connection test), and ProcessAccount sets them up again for the user.
        private sealed class Google(Configuration configuration) : GoogleUserExporter(configuration)
        {
            public void Account(UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics)
            {
                _user = user;
                _monitor = monitor;
                InitTests();
                ProcessAccount(statistics);
            }
        }

        // The service account's key files, as the connections name them (a JSON key and a .p12);
        // the local sign-in reads them and signs nothing.
        private Configuration Connections(MigrationPlatformExport source, MigrationPlatformImport destination)
        {
            // One 2048-bit RSA key backs both files, so the JSON key and the .p12 certificate hold
            // the same private key.
            using var rsa = System.Security.Cryptography.RSA.Create(2048);
            var json = Path.Combine(_root, "key.json");
            // The JSON holds only private_key, as PKCS#8 PEM, and no other field of a service
            // account key.
            File.WriteAllText(json, new Newtonsoft.Json.Linq.JObject { ["private_key"] = rsa.ExportPkcs8PrivateKeyPem() }.ToString());
            var p12 = Path.Combine(_root, "key.p12");
            var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=migration", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
            // The self-signed certificate is valid from one day before now to one day after, and
            // is exported as PFX under a fixed password.
            File.WriteAllBytes(p12, request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1)).Export(System.Security.Cryptography.X509Certificates.X509ContentType.Pfx, "notasecret"));
            // Every export and import key path, for the Google accounts and for Cloud Storage
            // alike, points at the same two files, so any platform pair built here finds its keys.
            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString("N"),
                MigrationPlatform = source,
                MigrationPlatformImport = destination,
                ExportGoogleJsonPath = json, ImportGoogleJsonPath = json, ExportGoogleCertificatePath = p12, ImportGoogleCertificatePath = p12,
                GoogleCloudStorageJsonKeyPathImport = json, GoogleCloudStorageJsonKeyPathExport = json,
                GoogleCloudStoragePrivateKeyPathImport = p12, GoogleCloudStoragePrivateKeyPathExport = p12,
            };
            return configuration;
        }

        // A Google-to-Google batch (source.example to dest.example) whose two domains' directories
        // hold the named users.
        private Configuration GoogleToGoogle(params string[] names)
        {
            var configuration = Connections(MigrationPlatformExport.Google, MigrationPlatformImport.GoogleApps);
            configuration.GoogleExportDomain = "source.example";
            // The admin account doubles as the account the source connection is tested with.
            configuration.GoogleExportAdminName = configuration.GoogleExportTestName = "admin@source.example";
            // The source account and the source Cloud Storage sign in with the JSON key; the
            // destination does too, two lines on.
            configuration.GoogleExportAuthenticationMethod = configuration.GoogleCloudStorageAuthenticationMethodExport = GoogleAuthenticationMethod.JSON;
            configuration.GMailDomain = "dest.example";
            configuration.GMailAdminName = "admin@dest.example";
            configuration.GoogleImportAuthenticationMethod = GoogleAuthenticationMethod.JSON;
            // A directory client built with an empty initializer; the users it inserts are the
            // ones the batch's directory lookups later find.
            var directory = new global::Google.Apis.Admin.Directory.directory_v1.DirectoryService(new global::Google.Apis.Services.BaseClientService.Initializer());
            // Each name gets an account in both domains; for names admin and ann that makes four
            // users, two in each domain.
            foreach (var email in names.SelectMany(n => new[] { n + "@source.example", n + "@dest.example" }))
            {
                directory.Users.Insert(new global::Google.Apis.Admin.Directory.directory_v1.Data.User
                {
                    // CustomerId comes from the domain's length, so one domain's users share an id
                    // and the two domains differ: source.example gives C14, dest.example gives
                    // C12.
                    PrimaryEmail = email, CustomerId = "C" + email.Split('@')[1].Length,
                    Name = new global::Google.Apis.Admin.Directory.directory_v1.Data.UserName { GivenName = email.Split('@')[0], FamilyName = "Example" },
                }).Execute();
            }
            return configuration;
        }

        // The link updater's mapping of migrated files, as GoogleDriveLinksImporter takes one
        // handed in: one source file and its copy.
        private sealed class Mapping : ILinkMappingProvider
        {
            public int Count => 1;

            /// <summary>
            /// Only the one source id maps to the copy; any other id returns false and a null
            /// entry.
            /// </summary>
            public bool TryGetMapping(string sourceFileId, out DocumentMappingEntry mapping)
            {
                mapping = sourceFileId == "1SourceFileIdAbCdEfGhIjKlMn" ? new DocumentMappingEntry { SourceId = sourceFileId, DestinationId = "9CopyFileIdZyXwVuTsRqPoNm" } : null;
                return mapping != null;
            }

            /// <summary>
            /// Lets the updater recognise the copy's id as one already at the destination.
            /// </summary>
            public bool IsDestinationId(string fileId) => fileId == "9CopyFileIdZyXwVuTsRqPoNm";
        }

        // A Word, an Excel and a PowerPoint file, each with a link to the source file.
        private static IEnumerable<(byte[] content, string type)> OfficeFilesLinkingTo(string url)
        {
            // Each package is written into a MemoryStream and read with ToArray only after its
            // using block has disposed it, so the bytes hold the complete package.
            var docx = new MemoryStream();
            using (var word = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = word.AddMainDocumentPart();
                // The hyperlink element refers to the URL through the id of an external
                // relationship added to the main document part.
                main.Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("See")),
                    new W.Hyperlink(new W.Run(new W.Text("the plan"))) { Id = main.AddHyperlinkRelationship(new Uri(url), true).Id })));
            }
            yield return (docx.ToArray(), "document");

            var xlsx = new MemoryStream();
            using (var excel = SpreadsheetDocument.Create(xlsx, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var book = excel.AddWorkbookPart();
                var sheet = book.AddNewPart<WorksheetPart>();
                // Cell B2 holds inline text, and the sheet's hyperlink list points from B2 to the
                // external relationship of the worksheet part.
                sheet.Worksheet = new X.Worksheet(
                    new X.SheetData(new X.Row(new X.Cell(new X.InlineString(new X.Text("the plan"))) { CellReference = "B2", DataType = X.CellValues.InlineString }) { RowIndex = 2 }),
                    new X.Hyperlinks(new X.Hyperlink { Reference = "B2", Id = sheet.AddHyperlinkRelationship(new Uri(url), true).Id }));
                // The workbook's sheet list refers to the worksheet part by its relationship id,
                // so the sheet is reachable from the workbook.
                book.Workbook = new X.Workbook(new X.Sheets(new X.Sheet { Name = "Plans", SheetId = 1, Id = book.GetIdOfPart(sheet) }));
            }
            yield return (xlsx.ToArray(), "spreadsheet");

            var pptx = new MemoryStream();
            using (var deck = PresentationDocument.Create(pptx, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
            {
                var part = deck.AddPresentationPart();
                var slide = part.AddNewPart<SlidePart>();
                // The link sits in the run properties of the title shape's text as a click
                // hyperlink, through the slide part's own external relationship.
                slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(new P.Shape(
                    new P.NonVisualShapeProperties(new P.NonVisualDrawingProperties { Id = 2, Name = "Title" }),
                    new P.TextBody(new A.Paragraph(new A.Run(new A.RunProperties(new A.HyperlinkOnClick { Id = slide.AddHyperlinkRelationship(new Uri(url), true).Id }), new A.Text("the plan"))))))));
                // The slide is listed with id 256, the lowest id a slide may have in a
                // presentation, and refers to the slide part by relationship id.
                part.Presentation = new P.Presentation(new P.SlideIdList(new P.SlideId { Id = 256, RelationshipId = part.GetIdOfPart(slide) }));
            }
            yield return (pptx.ToArray(), "presentation");
        }

        [Fact]
        public void Links_to_migrated_files_are_rewritten_in_Office_files_converted_on_upload_to_Drive()
        {
            // Only the destination side is configured: the test uploads and rewrites directly, and
            // no exporter runs.
            var configuration = Connections(MigrationPlatformExport.Google, MigrationPlatformImport.GoogleApps);
            configuration.GMailDomain = "dest.example";
            configuration.GoogleImportAuthenticationMethod = GoogleAuthenticationMethod.JSON;
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" });
            // Worker is called for its container and the loaded batch; the user it also returns is
            // not needed here.
            var (batch, _) = Worker(configuration, "ann");
            using var services = new GoogleServiceFactory(batch);
            // The destination Drive's stored data for the user, read directly after the update to
            // see the rewritten content.
            var drive = LocalStore.For(new Uri("https://www.googleapis.com/"), "drive", "ann@dest.example");
            foreach (var (content, type) in OfficeFilesLinkingTo("https://docs.google.com/document/d/1SourceFileIdAbCdEfGhIjKlMn/edit"))
            {
                // As GoogleDriveFileImporter uploads it: converted to the Google type.
                var upload = services.Drive("ann@dest.example", false).Files.Insert(new global::Google.Apis.Drive.v2.Data.File { Title = "plan", MimeType = "application/vnd.google-apps." + type },
                    new MemoryStream(content), "application/octet-stream");
                // Convert makes Drive turn the Office file into the Google type named in MimeType,
                // so the link updater works on a converted file.
                upload.Convert = true;
                upload.Upload();

                var mapping = new Mapping();
                // The scanner and the updater share the one mapping, so a link the scanner finds
                // is replaced with the copy's id.
                var result = new GoogleLinkUpdater(services, mapping, batch, new GoogleLinkUrlScanner(mapping))
                    .UpdateLinks(upload.ResponseBody.Id, "application/vnd.google-apps." + type, "ann@dest.example");

                // The type goes into the message so a failure names which of the three files
                // failed and why.
                Assert.False(result.Failed, type + ": " + result.FailureReason);
                // Each file holds exactly one link to the source file, so exactly one replacement
                // is expected per file.
                Assert.Equal(1, result.LinksReplaced);
                // The stored content of the converted file must now contain the copy's id.
                Assert.Contains("9CopyFileIdZyXwVuTsRqPoNm", Encoding.UTF8.GetString(drive.ReadMedia(new[] { "files", upload.ResponseBody.Id })));
            }
        }

        [Fact]
        public void Two_Google_users_Drive_files_are_kept_apart_at_the_destination()
        {
            // admin is among the names so the admin accounts named in the batch exist in both
            // directories.
            var configuration = GoogleToGoogle("admin", "ann", "bob");
            foreach (var name in new[] { "ann", "bob" })
            {
                // Only documents are processed, so each run touches Drive alone.
                configuration.UserConfigurations.Add(new UserConfiguration(configuration)
                {
                    ExportName = name, ImportName = name, ProcessDocuments = true,
                    ProcessMail = false, ProcessContacts = false, ProcessCalendar = false, ProcessTasks = false, ProcessGoogleChat = false,
                });
            }
            foreach (var name in new[] { "ann", "bob" })
            {
                // The worker is rebuilt for each user, as a separate item of the same saved batch.
                var (batch, user) = Worker(configuration, name);
                // The source files are put in once, during the first pass, for both users, before
                // either user's step runs.
                if (name == "ann")
                {
                    // Each user's own file in their source Drive, put there as that user.
                    using var services = new GoogleServiceFactory(batch);
                    foreach (var owner in new[] { "ann", "bob" })
                    {
                        // Each owner's own Drive client at the source writes the file into that
                        // owner's Drive.
                        services.Drive(owner + "@source.example", true).Files.Insert(new global::Google.Apis.Drive.v2.Data.File { Title = owner + "-notes.txt" },
                            new MemoryStream(Encoding.UTF8.GetBytes("Notes of " + owner)), "text/plain").Upload();
                    }
                }
                // Runs the Google exporter's account step for this user, writing to the user's
                // destination Drive.
                Run(new Google(batch).Account, batch, user);
            }

            // Each pair checks one user's destination Drive for that user's own file and for the
            // absence of the other user's file.
            foreach (var (name, other) in new[] { ("ann", "bob"), ("bob", "ann") })
            {
                var drive = LocalStore.For(new Uri("https://www.googleapis.com/"), "drive", name + "@dest.example");
                var files = drive.List(new[] { "files" });
                // Exactly one file with the user's title is expected, and its content must be that
                // user's own notes.
                var file = Assert.Single(files, f => (string)f["title"] == name + "-notes.txt");
                Assert.Equal("Notes of " + name, Encoding.UTF8.GetString(drive.ReadMedia(new[] { "files", (string)file["id"] })));
                Assert.DoesNotContain(files, f => (string)f["title"] == other + "-notes.txt");
            }
        }

        [Fact]
        public void Two_secondary_calendars_with_the_same_title_are_both_exported()
        {
            var configuration = GoogleToGoogle("admin", "ann");
            // All of the user's calendars are migrated, not only the primary, and the appointment
            // window ends a day after today so the meetings fall inside it.
            configuration.MigrateAllCalendars = true;
            configuration.AppointmentsFromDate = new DateTime(2020, 1, 1);
            configuration.AppointmentsToDate = DateTime.Today.AddDays(1);
            configuration.UserConfigurations.Add(new UserConfiguration(configuration)
            {
                ExportName = "ann", ImportName = "ann", ProcessCalendar = true,
                ProcessMail = false, ProcessContacts = false, ProcessDocuments = false, ProcessTasks = false, ProcessGoogleChat = false,
            });
            var (batch, user) = Worker(configuration, "ann");
            // Two calendars of hers, both titled "Team", with a meeting each.
            using (var services = new GoogleServiceFactory(batch))
            {
                var calendars = services.Calendar("ann@source.example", true);
                foreach (var meeting in new[] { "Monday meeting", "Friday meeting" })
                {
                    // Each pass inserts a new calendar with the same summary, so two distinct
                    // calendars share one title.
                    var team = calendars.Calendars.Insert(new Cal.Calendar { Summary = "Team" }).Execute();
                    // An owner rule for the user on each calendar makes both calendars the user's
                    // own.
                    calendars.Acl.Insert(new Cal.AclRule
                    {
                        Role = "owner", Scope = new Cal.AclRule.ScopeData { Type = "user", Value = "ann@source.example" },
                    }, team.Id).Execute();
                    // Each meeting gets its own iCalUID, derived from its summary with hyphens for
                    // spaces, so the two events do not collide.
                    calendars.Events.Import(new Cal.Event
                    {
                        Summary = meeting, ICalUID = meeting.Replace(' ', '-') + "@source.example",
                        Start = new Cal.EventDateTime { DateTimeRaw = "2024-06-03T10:00:00Z" },
                        End = new Cal.EventDateTime { DateTimeRaw = "2024-06-03T11:00:00Z" },
                    }, team.Id).Execute();
                }
            }

            var statistics = Run(new Google(batch).Account, batch, user);

            // Two exported appointments mean that neither of the two same-titled calendars was
            // dropped.
            Assert.Equal(2, statistics.AppointmentExportSuccess);
        }

        [Fact]
        public void A_directory_failure_while_checking_a_user_is_an_error_and_not_cached_as_a_missing_user()
        {
            var configuration = GoogleToGoogle("admin", "ann");
            // With no retries a failing directory lookup is reported on the first attempt.
            configuration.GMailRetryCount = 0;
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" });
            var (batch, _) = Worker(configuration, "ann");
            // The admin service of the destination domain, signing in as its admin.
            var admin = GoogleAdminServiceFactory.GetAdminService(batch, "dest.example", "admin@dest.example", false);

            // While one record of the destination's directory can't be read, every lookup there
            // fails as the directory's server fails (not a 404).
            var unreadable = Path.Combine(_root, "directory", "users", "unreadable.json");
            // An unparsable record among the stored directory users makes every lookup in that
            // directory fail while it stays there.
            File.WriteAllText(unreadable, "{");
            Assert.Equal(UserCheckState.Error, admin.UserExists("ann"));
            // The cached check returns false during the failure and true once the record is
            // removed, so the failed lookup was not cached as a missing user.
            Assert.False(admin.UserExistsAndNotSuspendedCached("ann", "ann"));

            File.Delete(unreadable);
            Assert.True(admin.UserExistsAndNotSuspendedCached("ann", "ann"));
            // With the directory readable again, an absent user is reported as DoesNotExist rather
            // than Error.
            Assert.Equal(UserCheckState.DoesNotExist, admin.UserExists("nobody"));
        }

        [Fact]
        public void An_exported_form_is_read_from_its_start_with_its_page_and_responses()
        {
            var configuration = GoogleToGoogle("admin", "ann");
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" });
            var (batch, _) = Worker(configuration, "ann");
            // Her form in the Forms stand-in, with one response.
            var forms = LocalStore.For(new Uri("https://forms.googleapis.com/"), "forms");
            // The form has one text question with id q1, and the single response answers q1 with
            // one text value.
            forms.Write(new[] { "forms", "form-1" }, Newtonsoft.Json.Linq.JObject.Parse(
                "{\"formId\":\"form-1\",\"info\":{\"title\":\"Lunch\",\"documentTitle\":\"Lunch\"},\"items\":[{\"title\":\"Dish\",\"questionItem\":{\"question\":{\"questionId\":\"q1\",\"textQuestion\":{}}}}]}"));
            forms.Write(new[] { "forms", "form-1", "responses", "r1" }, Newtonsoft.Json.Linq.JObject.Parse(
                "{\"responseId\":\"r1\",\"answers\":{\"q1\":{\"questionId\":\"q1\",\"textAnswers\":{\"answers\":[{\"value\":\"Soup\"}]}}}}"));

            var document = new InternalDocument { Id = "form-1" };
            // The test reads the returned stream from its current position without seeking, so the
            // export must leave it at its start.
            using var stream = GoogleFormExporter.ExportForm(batch, document, "ann@source.example", "form-1");

            // As an importer reads it: from where the stream stands.
            var content = new MemoryStream();
            stream.CopyTo(content);
            using var zip = new System.IO.Compression.ZipArchive(content);
            // The archive holds a CSV of the responses, named after the form title, and an HTML
            // file.
            Assert.Contains(zip.Entries, e => e.Name == "Lunch (Responses).csv");
            Assert.Contains(zip.Entries, e => e.Name.EndsWith(".html"));
        }

        [PostgresFact]
        public void The_SQL_Vault_semaphores_on_a_PostgreSQL_database_take_their_slot_in_that_database()
        {
            // A database of its own for this test, disposed when the test ends.
            using var database = new PostgresDatabase();
            var configuration = new Configuration
            {
                DatabaseProvider = DatabaseProvider.Postgre, SqlConnectionString = database.ConnectionString, ExportGoogleServiceAccountEmail = "vault@project.example",
                GoogleVaultSemaphoreDatastoreMethod = GoogleVaultSemaphoreDatastoreMethod.SQLServer, GoogleVaultExportConcurrentExportLimit = 2
            };

            // The SQL manager, and the one the factory gives for the SQL Server method (which runs
            // as PostgreSql), each take one export slot.
            Assert.Single(new VaultSemaphoreManagerSQL(configuration).GetSemaphoreLocks(VaultRequestType.Export));
            // The factory is given the SQLServer method while the database provider is Postgre.
            Assert.Single(VaultSemaphoreManagerFactory.GetVaultSemaphoreManager(configuration).GetSemaphoreLocks(VaultRequestType.Export));

            using var connection = database.ConnectionFactory.CreateConnection();
            // The lock names come from the service account email; the export name picks the
            // semaphore's row, whose CurrentCount must read 2 after both managers took a slot.
            Assert.Equal(2, connection.QuerySingle<int>(@"SELECT ""CurrentCount"" FROM ""DistributedSemaphore"" WHERE ""Name"" = @name",
                new { name = VaultSemaphoreManagerPostgreSql.BuildLockNames("vault@project.example").exportName }));
        }

        [Fact]
        public void A_Google_Vault_export_of_a_users_mail_and_Drive_files_lands_in_the_destination_bucket()
        {
            // A local storage server on a free port; STORAGE_EMULATOR_HOST points Cloud Storage
            // clients at it and is cleared in finally.
            using var storage = new LocalApiServer(new LocalStorageApi(), "storage.googleapis.com", ServiceControllerProcess.FreePort());
            Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", storage.Address);
            try
            {
                // The user's mailbox in the Gmail stand-in: one message that she sent.
                var gmail = new GmailService(new global::Google.Apis.Services.BaseClientService.Initializer());
                // A raw message with CRLF line ends, as Gmail takes it.
                var raw = "From: ann@source.example\r\nTo: bob@source.example\r\nSubject: Quarterly figures\r\n"
                    + "Date: Tue, 4 Jun 2024 10:00:00 +0000\r\nMessage-ID: <q2@source.example>\r\n\r\nThe figures are in.\r\n";
                // Gmail's raw field takes base64url without padding, hence the trimmed '=' and '+'
                // and '/' swapped for '-' and '_'.
                gmail.Users.Messages.Send(new Message { Raw = Convert.ToBase64String(Encoding.UTF8.GetBytes(raw)).TrimEnd('=').Replace('+', '-').Replace('/', '_') }, "ann@source.example").Execute();

                var configuration = Connections(MigrationPlatformExport.GoogleVault, MigrationPlatformImport.GoogleCloudStorageImport);
                configuration.GoogleExportDomain = "source.example";
                configuration.GoogleExportAdminName = "admin@source.example";
                configuration.GoogleExportAuthenticationMethod = GoogleAuthenticationMethod.JSON;
                configuration.GoogleCloudStorageBucketNameImport = "archive-bucket";
                configuration.GoogleCloudStorageDomainNameImport = "archive.example";
                configuration.GoogleCloudStorageServiceAccountEmailImport = "archiver@project.example";
                // Mail and document windows run from a fixed start to a day after today, so items
                // made during the test fall inside them.
                configuration.EmailFromDate = configuration.DocumentsFromDate = new DateTime(2020, 1, 1);
                configuration.EmailToDate = configuration.DocumentsToDate = DateTime.Today.AddDays(1);
                // Settings with no default, which the batch and the connection give.
                configuration.DocumentsThreadCount = 2;
                // 1 << 30 is 1,073,741,824 bytes, far above the few bytes of the test's items.
                configuration.GoogleCloudStorageMaxFileSizeImport = 1 << 30;
                configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann", ProcessMail = true, ProcessDocuments = true });
                var (batch, user) = Worker(configuration, "ann");
                // And a file in her Drive.
                using (var services = new GoogleServiceFactory(batch))
                {
                    services.Drive("ann@source.example", true).Files.Insert(new global::Google.Apis.Drive.v2.Data.File { Title = "budget.txt" },
                        new MemoryStream(Encoding.UTF8.GetBytes("The budget is set.")), "text/plain").Upload();
                }

                // The Vault exporter's account step exports the user's mail and Drive files, and
                // the destination monitor puts them in the bucket.
                Run(new Vault(batch).Account, batch, user);

                // The storage server keeps each object's content as a .media file under
                // storage/b/<bucket> in the root.
                var objects = Directory.GetFiles(Path.Combine(_root, "storage", "b", "archive-bucket"), "*.media", SearchOption.AllDirectories);
                // The mail object holds the whole message with its headers, so only containment is
                // checked; the Drive file must match its content exactly.
                Assert.Contains(objects, o => File.ReadAllText(o).Contains("The figures are in."));
                Assert.Contains(objects, o => File.ReadAllText(o) == "The budget is set.");
            }
            finally
            {
                // Cleared so later tests do not send storage calls to this test's server, which is
                // disposed by then.
                Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", null);
            }
        }

        [Fact]
        public void A_group_chat_message_from_a_sender_without_a_destination_account_names_its_sender_once()
        {
            var configuration = GoogleToGoogle("admin", "ann");
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann", ProcessChannels = true });
            var (batch, user) = Worker(configuration, "ann");
            // Her group chat with bob, who has no account at the destination, and his message in it.
            new InternalSpace(batch, "ann")
            {
                Id = "space-1", SourceId = "spaces/GROUP", SpaceType = SpaceType.GROUP_CHAT,
                Members = { new InternalSpaceMember { Email = "ann@source.example" }, new InternalSpaceMember { Email = "bob@source.example" } },
            }.Save();
            new InternalSpaceMessage(batch, "ann")
            {
                Id = "spaces/GROUP/messages/m1", SourceId = "spaces/GROUP", Sender = "bob@source.example", Text = "Lunch at noon?",
                Type = SpaceUserTypeEnum.HUMAN,
            }.Save();
            var statistics = new UserStatistics();
            using var monitor = new ImportMonitorFactory().GetImportMonitor(batch, user, statistics, false);

            // CheckImport registers the stored space by id, and ProcessStoredIds then imports it
            // with its messages to Chat.
            monitor.CheckImport("space-1", 0, statistics, MessageType.GoogleSpace);
            monitor.ProcessStoredIds(statistics, MessageType.GoogleSpace);

            var chat = LocalStore.For(new Uri("https://chat.googleapis.com/"), "chat");
            // One space is created at the destination, holding one message.
            var space = Assert.Single(chat.List(new[] { "spaces" }));
            // Messages are listed under the space's own name path with messages appended.
            var message = Assert.Single(chat.List(((string)space["name"]).Split('/').Append("messages")));
            var text = ((string)message["text"]).Replace("\r\n", "\n");
            // The sender has no destination account, so the text carries the original sender once,
            // in bold, above the message.
            Assert.Equal("*Original sender: bob@source.example*\n\nLunch at noon?", text.TrimEnd('\n'));
        }

        // A Google Cloud Storage import of ann's items, as the worker's import monitor runs it, into
        // the bucket of the storage stand-in on the given port.
        private (Configuration, UserConfiguration) StorageImport(int port, Action<UserConfiguration> items)
        {
            // Source Google and destination Cloud Storage; the key files come from Connections.
            var configuration = Connections(MigrationPlatformExport.Google, MigrationPlatformImport.GoogleCloudStorageImport);
            configuration.GoogleCloudStorageBucketNameImport = "archive-bucket";
            configuration.GoogleCloudStorageDomainNameImport = "archive.example";
            configuration.GoogleCloudStorageServiceAccountEmailImport = "archiver@project.example";
            var user = new UserConfiguration(configuration) { ExportName = "ann", ImportName = "ann" };
            // The caller switches on the kinds of items before the user is added and the batch
            // saved.
            items(user);
            configuration.UserConfigurations.Add(user);
            // Set before Worker so the services built from the container reach the storage server
            // on this port.
            Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", $"http://127.0.0.1:{port}");
            return Worker(configuration, "ann");
        }

        /// <summary>
        /// Every file the storage server wrote under the bucket's folder.
        /// </summary>
        private string[] Bucket() => Directory.GetFiles(Path.Combine(_root, "storage", "b", "archive-bucket"), "*", SearchOption.AllDirectories);

        [Fact]
        public void A_storage_import_whose_key_could_not_be_read_when_a_kind_began_reads_it_when_the_kind_is_asked_again()
        {
            var port = ServiceControllerProcess.FreePort();
            using var storage = new LocalApiServer(new LocalStorageApi(), "storage.googleapis.com", port);
            try
            {
                var (configuration, user) = StorageImport(port, u => u.ProcessCalendar = true);
                // The calendar that the export stored for her.
                new InternalCalendar(configuration, "ann") { Id = "team-calendar", Name = "Team" }.Save();
                var statistics = new UserStatistics();
                using var monitor = new ImportMonitorFactory().GetImportMonitor(configuration, user, statistics, false);

                // The service account's keys are out of reach when her calendars begin, and back
                // when they are asked again.
                var keys = new[] { "key.json", "key.p12" }.Select(k => Path.Combine(_root, k)).ToArray();
                // Both key files are moved out of reach, so the first call fails.
                Array.ForEach(keys, k => File.Move(k, k + ".away"));
                Assert.ThrowsAny<Exception>(() => monitor.ProcessCalendar(statistics));
                Array.ForEach(keys, k => File.Move(k + ".away", k));
                // With the keys back, the same monitor imports the calendar, so the key is read
                // again on this call.
                monitor.ProcessCalendar(statistics);

                // The calendar's objects lie under a Calendars folder of the bucket.
                Assert.Contains(Bucket(), o => o.Contains("Calendars"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", null);
            }
        }

        [Fact]
        public void A_space_stored_for_a_storage_import_is_uploaded_and_leaves_her_pending_spaces()
        {
            var port = ServiceControllerProcess.FreePort();
            using var storage = new LocalApiServer(new LocalStorageApi(), "storage.googleapis.com", port);
            try
            {
                var (configuration, user) = StorageImport(port, u => u.ProcessChannels = true);
                // The space that the export stored for her.
                new InternalSpace(configuration, "ann") { Id = "space-1", SourceId = "spaces/AAAA", Name = "Planning" }.Save();
                var statistics = new UserStatistics();
                using var monitor = new ImportMonitorFactory().GetImportMonitor(configuration, user, statistics, false);

                // The same two steps as for a Chat space, but with MessageType.Channel.
                monitor.CheckImport("space-1", 0, statistics, MessageType.Channel);
                monitor.ProcessStoredIds(statistics, MessageType.Channel);

                Assert.Contains(Bucket(), o => o.Contains("GoogleSpaces"));
                // As every importer does with an item it has imported, the space leaves the ones
                // stored for her.
                Assert.False(new InternalSpace(configuration, "ann").Load("space-1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("STORAGE_EMULATOR_HOST", null);
            }
        }
    }
}
