using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.MasterService.EnvironmentScan;
using Xunit;

namespace MelveVia.Tests.Programs
{
    // The scan process (003), started as the migration service starts it: its job in PBSArguments.
    // It logs only through NLog, whose NLog.config the program reads beside it; the test writes one
    // that keeps the log in the test's folder. On Linux a local-files or mail scan
    // stops where it opens its first SQLite store: that store takes a Windows-only named mutex
    // (MutexLocker), left as written.
    public sealed class EnvironmentScanTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "scan_" + Guid.NewGuid().ToString("N"));
        private readonly string _program = ProgramRun.OutputFolder("003_part");

        private string NLogFile => Path.Combine(_program, "NLog.config");

        private string Log => Path.Combine(_folder, "scan.log");

        public EnvironmentScanTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "files", "sub"));
            File.WriteAllText(Path.Combine(_folder, "files", "a.txt"), "hello");
            File.WriteAllText(Path.Combine(_folder, "files", "sub", "b.docx"), "world");
            File.WriteAllText(NLogFile, $$"""
                <nlog><targets><target name="file" type="File" fileName="{{Log}}" layout="${level} ${message} ${exception:format=tostring}" /></targets>
                <rules><logger name="*" minlevel="Info" writeTo="file" /></rules></nlog>
                """);
        }

        private (int ExitCode, string Log) Scan(ItemToScan item, EnvironmentScanReportType reportType, MigrationPlatformExport platform = MigrationPlatformExport.FileSystem)
        {
            var batch = Guid.NewGuid();
            var configurationFile = Path.Combine(_folder, batch + ".xml");
            File.WriteAllText(configurationFile, ConfigurationUtils.SerializeConfiguration(new Configuration { MigrationPlatform = platform }, batch));
            var arguments = EnvironmentScanService.BuildArguments(configurationFile, Guid.NewGuid(), batch,
                new BaseScanEnvironmentOptions { ReportType = reportType, MaxThreads = 1 }, item, Path.Combine(_folder, "report"));
            var (exitCode, _) = ProgramRun.Run(Path.Combine(_program, "EnvironmentScan.dll"), _folder, [],
                new Dictionary<string, string> { [EnvironmentScanService.ArgumentsVariable] = JsonConvert.SerializeObject(arguments) });
            return (exitCode, File.Exists(Log) ? File.ReadAllText(Log) : string.Empty);
        }

        [Fact]
        public void A_local_files_scan_runs_from_the_start_to_the_scanners_first_store()
        {
            var (exitCode, log) = Scan(new ItemToScan { ExportUserName = "ann", Folder = Path.Combine(_folder, "files"), ScanFiles = true }, EnvironmentScanReportType.LocalFiles);

            Assert.Equal(0, exitCode);
            Assert.Contains($"Scanning ann ({EnvironmentScanReportType.LocalFiles})", log);
            Assert.Contains("FileSystemEnvironmentScanner", log);
            Assert.Contains("MelveVia.Migrate.Common.MutexLocker", log);
        }

        [Fact]
        public void An_imap_mail_scan_runs_from_the_start_to_the_mail_statistics_store()
        {
            var (exitCode, log) = Scan(new ItemToScan { ExportUserName = "cid", ScanEmails = true }, EnvironmentScanReportType.Undefined, MigrationPlatformExport.Imap);

            Assert.Equal(0, exitCode);
            Assert.Contains("EmailStatsAggregator", log);
            Assert.Contains("MelveVia.Migrate.Common.MutexLocker", log);
        }

        [Fact]
        public void A_file_scan_of_no_known_report_type_is_logged_and_ends()
        {
            var (exitCode, log) = Scan(new ItemToScan { ExportUserName = "bob", Folder = Path.Combine(_folder, "files"), ScanFiles = true }, EnvironmentScanReportType.Undefined);

            Assert.Equal(0, exitCode);
            Assert.Contains("Unknown Environment scan type: Undefined", log);
            Assert.DoesNotContain("MutexLocker", log);
        }

        public void Dispose()
        {
            File.Delete(NLogFile);
            Directory.Delete(_folder, true);
        }
    }
}
