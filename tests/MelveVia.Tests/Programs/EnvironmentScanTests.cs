/*
 * Runs the built EnvironmentScan program as a child process for one item, then reads what it
 * stored through the same database classes the engine uses. The constructor lays out a small file
 * tree and writes an NLog.config into the program's output folder. Scan writes a batch
 * configuration, builds the job with EnvironmentScanService.BuildArguments and hands it over as
 * JSON in one environment variable. It then waits for the exit and reloads the configuration so
 * the stores can be opened. The file test checks a generated CSV report, the mail tests run
 * against a local IMAP server, and Dispose removes the temp folder and the NLog.config.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;
using MelveVia.Tests.Shared;
using Newtonsoft.Json;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.MasterService.EnvironmentScan;
using Xunit;

namespace MelveVia.Tests.Programs
{
    // The scan process (003), started as the migration service starts it: its job in PBSArguments,
    // its report folder made as the service makes it. It logs only through NLog, whose NLog.config
    // the program reads beside it; the test writes one that keeps the log in the test's folder. What
    // it records for the item is read back from its stores as the engine's report writers read them.
    public sealed class EnvironmentScanTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder for the
        /// tree, the configuration files, the report and the log.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "scan_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is the program's build output. Its path is the same for every test instance, so the
        /// NLog.config written into it is shared and is deleted in Dispose.
        /// </summary>
        private readonly string _program = ProgramRun.OutputFolder("EnvironmentScan");

        private string NLogFile => Path.Combine(_program, "NLog.config");

        /// <summary>
        /// The written NLog.config names this file. Scan returns an empty string when the program
        /// never logged.
        /// </summary>
        private string Log => Path.Combine(_folder, "scan.log");

        public EnvironmentScanTests()
        {
            // Two files, one of them in a subfolder, give the report a file at each depth and a
            // folder row to look for.
            Directory.CreateDirectory(Path.Combine(_folder, "files", "sub"));
            File.WriteAllText(Path.Combine(_folder, "files", "a.txt"), "hello");
            File.WriteAllText(Path.Combine(_folder, "files", "sub", "b.docx"), "world");
            // The $$ raw string leaves NLog's single-brace ${...} layouts literal and fills in
            // only {{Log}}. The Info minimum level admits the messages the tests search for.
            File.WriteAllText(NLogFile, $$"""
                <nlog><targets><target name="file" type="File" fileName="{{Log}}" layout="${level} ${message} ${exception:format=tostring}" /></targets>
                <rules><logger name="*" minlevel="Info" writeTo="file" /></rules></nlog>
                """);
        }

        /// <summary>
        /// Each call makes a new batch id, so configuration files and the stores they name never
        /// clash between calls. Without batchSettings, the batch is a FileSystem export.
        /// </summary>
        private (int ExitCode, string Log, Configuration Configuration) Scan(ItemToScan item, EnvironmentScanReportType reportType, Configuration? batchSettings = null)
        {
            var batch = Guid.NewGuid();
            var configurationFile = Path.Combine(_folder, batch + ".xml");
            // The configuration is serialized under the batch id and passed by path. The test
            // loads the same file again after the run to reach the stores the program used.
            File.WriteAllText(configurationFile, ConfigurationUtils.SerializeConfiguration(batchSettings ?? new Configuration { MigrationPlatform = MigrationPlatformExport.FileSystem }, batch));
            // MaxThreads of 1 keeps the scan to one worker. The report folder is created first and
            // passed as a full path.
            var arguments = EnvironmentScanService.BuildArguments(configurationFile, Guid.NewGuid(), batch,
                new BaseScanEnvironmentOptions { ReportType = reportType, MaxThreads = 1 }, item, Directory.CreateDirectory(Path.Combine(_folder, "report")).FullName);
            // No command-line arguments are passed; the whole job travels as JSON in the variable
            // named by EnvironmentScanService.ArgumentsVariable.
            var (exitCode, _) = ProgramRun.Run(Path.Combine(_program, "EnvironmentScan.dll"), _folder, [],
                new Dictionary<string, string> { [EnvironmentScanService.ArgumentsVariable] = JsonConvert.SerializeObject(arguments) });
            // Load followed by InitStorageContext sets up the storage context that the report
            // manager and DbAccessCreator below open.
            var configuration = new Configuration();
            configuration.Load(configurationFile, true, true, DebugLevel.Detail.ToString());
            configuration.InitStorageContext();
            return (exitCode, File.Exists(Log) ? File.ReadAllText(Log) : string.Empty, configuration);
        }

        [Fact]
        public void A_local_files_scan_records_the_items_folders_and_files_which_its_report_lists()
        {
            // ScanFiles with the LocalFiles report type is the combination that gets scanned. The
            // log line names the export user and the report type.
            var (exitCode, log, configuration) = Scan(new ItemToScan { ItemKey = Guid.NewGuid(), ExportUserName = "ann", Folder = Path.Combine(_folder, "files"), ScanFiles = true }, EnvironmentScanReportType.LocalFiles);

            Assert.Equal(0, exitCode);
            Assert.Contains($"Scanning ann ({EnvironmentScanReportType.LocalFiles})", log);
            // The item's report, as the engine writes it from the rows the scan stored.
            var report = Path.Combine(_folder, "report.csv");
            // GenerateReport returns true once it has written the CSV. It is given the mapping for
            // file-system rows and the one export name that was scanned.
            Assert.True(new ScanReportUnitsManager<FileSystemEnvironmentScanUnit>(configuration, new DbAccessCreator())
                .GenerateReport(report, new FileSystemEnvironmentScanUnitCsvMapping(), ["ann"]));
            var rows = File.ReadAllLines(report);
            Assert.Contains(rows, r => r.Contains(Path.Combine(_folder, "files", "a.txt")));
            Assert.Contains(rows, r => r.Contains(Path.Combine(_folder, "files", "sub", "b.docx")));
            // The trailing comma matches the subfolder's path as a whole CSV field, so the longer
            // path of b.docx cannot satisfy this check.
            Assert.Contains(rows, r => r.Contains(Path.Combine(_folder, "files", "sub") + ","));
        }

        [Fact]
        public void An_imap_mail_scan_records_the_mailboxs_messages_and_folders()
        {
            // One account is seeded with three messages, two in INBOX and one in Projects; the
            // statistics and folder rows below count these.
            using var imap = new DovecotServer(("cid", "cid-pass"));
            imap.Append("cid", "cid-pass", "INBOX", DovecotServer.Message("ann@example.com", "cid@example.com", "Agenda", "Monday at ten."),
                DovecotServer.Message("bob@example.com", "cid@example.com", "Minutes", "Attached."));
            imap.Append("cid", "cid-pass", "Projects", DovecotServer.Message("cid@example.com", "ann@example.com", "Plan", "Draft one."));
            // LoginUser signs in with the item's own password over plain IMAP on the server's
            // local port. The date window runs from a year ago to today.
            var settings = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Imap, ImapServerAddress = "127.0.0.1", ImapServerPort = imap.Port, ImapSSL = false,
                ImapAuthentication = ImapAuthentication.LoginUser, EmailFromDate = DateTime.Today.AddYears(-1), EmailToDate = DateTime.Today
            };

            // The report type is Undefined, yet the mail scan still runs because ScanEmails is
            // set, unlike the file scan in the last test.
            var (exitCode, log, configuration) = Scan(new ItemToScan { ItemKey = Guid.NewGuid(), ExportUserName = "cid", Password = "cid-pass", ScanEmails = true }, EnvironmentScanReportType.Undefined, settings);

            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("Unable to connect", log);
            // The mail report's rows, read as the report generator reads them.
            var statistics = Assert.Single(new DbAccessCreator().Create(configuration, typeof(EmailScanStatisticsEntity), configuration.ApplicationName, true, false)
                .GetObjectsDeferred<EmailScanStatisticsEntity>());
            // There is exactly one statistics row for the mailbox, counting 3 messages across both
            // folders. Its Id is the UserId key of the folder rows read next.
            Assert.Equal(3, statistics.TotalEmails);
            var folders = new DbAccessCreator().Create(configuration, typeof(EmailScanFolderEntity), configuration.ApplicationName, true, false)
                .GetObjects<EmailScanFolderEntity>(new Dictionary<string, object> { ["UserId"] = statistics.Id });
            // The names are sorted before comparing, so the order in which the store returns
            // folders does not matter.
            Assert.Equal(["INBOX", "Projects"], folders.Select(f => f.Name).Order());
        }

        [Fact]
        public void An_imap_mail_scan_by_master_login_stops_when_the_server_refuses_to_impersonate_the_user()
        {
            // Dovecot knows no PROXYAUTH, so it refuses the impersonation after the admin's login.
            using var imap = new DovecotServer(("admin", "admin-pass"), ("cid", "cid-pass"));
            // The only message sits in the admin's mailbox, so a scan that counted it would be
            // reading the wrong account.
            imap.Append("admin", "admin-pass", "INBOX", DovecotServer.Message("ann@example.com", "admin@example.com", "Admin only", "Not cid's."));
            // LoginMaster signs in with the admin's name and password and then asks to act as the
            // item's user; the item carries no password of its own.
            var settings = new Configuration
            {
                MigrationPlatform = MigrationPlatformExport.Imap, ImapServerAddress = "127.0.0.1", ImapServerPort = imap.Port, ImapSSL = false,
                ImapAuthentication = ImapAuthentication.LoginMaster, ImapAdminName = "admin", ImapAdminPassword = "admin-pass",
                EmailFromDate = DateTime.Today.AddYears(-1), EmailToDate = DateTime.Today
            };

            var (exitCode, log, _) = Scan(new ItemToScan { ItemKey = Guid.NewGuid(), ExportUserName = "cid", ScanEmails = true }, EnvironmentScanReportType.Undefined, settings);

            // The refusal is logged and the process still exits with 0, so the failure shows only
            // in the log.
            Assert.Equal(0, exitCode);
            Assert.Contains("Unable to connect to email account", log);
        }

        [Fact]
        public void A_file_scan_of_no_known_report_type_is_logged_and_ends()
        {
            // No ItemKey is set, and the Undefined type matches no file report, so the program
            // logs the type and returns 0.
            var (exitCode, log, _) = Scan(new ItemToScan { ExportUserName = "bob", Folder = Path.Combine(_folder, "files"), ScanFiles = true }, EnvironmentScanReportType.Undefined);

            Assert.Equal(0, exitCode);
            Assert.Contains("Unknown Environment scan type: Undefined", log);
        }

        public void Dispose()
        {
            // NLog.config lives outside the temp folder, so it is removed on its own. The
            // recursive delete then takes the log, the tree, the report and the configuration
            // files.
            File.Delete(NLogFile);
            Directory.Delete(_folder, true);
        }
    }
}
