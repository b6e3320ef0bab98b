/*
 * Runs the built installer utilities from a private copy for each test and checks two results: the
 * sc commands they issue, in order, and the appsettings.json they rewrite. The constructor copies
 * the program and its settings into a temp folder, links the other libraries, and writes an
 * executable sh script named sc. Run puts that script's folder first on PATH so the program finds
 * it there. The script appends each call to a calls file and answers query from a state file that
 * ServiceIs seeds, so a test sets the service's starting state and then compares ScCalls with the
 * expected sequence. Settings are read back as JSON, and the connection string through
 * ConnectionStringProvider.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using ObbeNo.DataAccess;
using Xunit;

namespace MelveVia.Tests.Programs
{
    // The installer utilities (039) run as the installer runs them: in a folder of their own, with
    // the appsettings.json they rewrite beside them. Windows' sc.exe is replaced on the PATH by a
    // script that keeps one service's state in a file and records each call.
    public sealed class InstallerUtilsTests : IDisposable
    {
        /// <summary>
        /// Every run passes this version; A_missing_mode_fails_and_another_version_changes_nothing
        /// shows that a different one leaves the settings untouched.
        /// </summary>
        private const string Version = "0.0.0.0";
        /// <summary>
        /// The tests give this only as input, then assert that the settings file never holds it as
        /// plain text and that ConnectionStringProvider still returns it.
        /// </summary>
        private const string ConnectionString = "Host=127.0.0.1;Username=melvevia;Password=secret;Database=melvevia";

        /// <summary>
        /// The script records each call's arguments in calls. query exits with 36 when no state
        /// file exists, and otherwise prints the name and the STATE line with \r\n endings. create
        /// writes STOPPED and start writes RUNNING. stop rewrites the state only if one exists, and
        /// delete removes it.
        /// </summary>
        private const string FakeSc = """
            #!/bin/sh
            dir="$(dirname "$0")"
            echo "$*" >> "$dir/calls"
            case "$1" in
            query) [ -f "$dir/state" ] || { echo "[SC] EnumQueryServicesStatus:OpenService FAILED 1060:"; exit 36; }
                printf 'SERVICE_NAME: %s\r\n        STATE              : %s\r\n' "$2" "$(cat "$dir/state")";;
            create) echo "1  STOPPED" > "$dir/state";;
            start) echo "4  RUNNING" > "$dir/state";;
            stop) [ -f "$dir/state" ] && echo "1  STOPPED" > "$dir/state";;
            delete) rm -f "$dir/state";;
            esac
            """;

        /// <summary>
        /// Each instance gets its own folder, so parallel tests never share settings, logs or sc
        /// state.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "installer_utils_" + Guid.NewGuid().ToString("N"));
        private readonly string _sc;

        public InstallerUtilsTests()
        {
            var output = ProgramRun.OutputFolder("MelveVia.Installer.Utils");
            Directory.CreateDirectory(_folder);
            // The program writes beside its own assembly: that and its settings are copies, the
            // libraries links.
            foreach (var file in Directory.GetFiles(output))
            {
                var name = Path.GetFileName(file);
                // Copying these keeps the rewritten appsettings.json and the logs the program
                // writes beside its assembly inside this test's folder; the build output stays as
                // it was.
                if (name.StartsWith("MelveVia.Installer.Utils.", StringComparison.Ordinal) || name == "appsettings.json")
                {
                    File.Copy(file, Path.Combine(_folder, name));
                }
                else
                {
                    File.CreateSymbolicLink(Path.Combine(_folder, name), file);
                }
            }

            // The script finds its calls and state files through its own directory, so they live
            // in this folder too, apart from the program's files.
            _sc = Path.Combine(_folder, "sc-bin");
            Directory.CreateDirectory(_sc);
            // Line endings are forced to \n because a shebang line ending in \r would not run
            // under sh; the mode bits then make the script executable for its owner.
            File.WriteAllText(Path.Combine(_sc, "sc"), FakeSc.Replace("\r\n", "\n"));
            File.SetUnixFileMode(Path.Combine(_sc, "sc"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        private string Settings => Path.Combine(_folder, "appsettings.json");

        private (int ExitCode, string Output) Run(params string[] arguments)
        {
            // Prepending puts this sc ahead of any other on PATH, while the rest of PATH stays for
            // anything else the program starts.
            var path = _sc + ":" + Environment.GetEnvironmentVariable("PATH");
            return ProgramRun.Run(Path.Combine(_folder, "MelveVia.Installer.Utils.dll"), _folder, arguments, new Dictionary<string, string> { ["PATH"] = path });
        }

        /// <summary>
        /// The trailing newline matches what the script's own echo writes when it changes the
        /// state.
        /// </summary>
        private void ServiceIs(string state) => File.WriteAllText(Path.Combine(_sc, "state"), state + "\n");

        /// <summary>
        /// This returns an empty array when the script never ran, so a test can assert that no sc
        /// call was made at all.
        /// </summary>
        private string[] ScCalls() => File.Exists(Path.Combine(_sc, "calls")) ? File.ReadAllLines(Path.Combine(_sc, "calls")) : [];

        private JsonNode ReadSettings() => JsonNode.Parse(File.ReadAllText(Settings))!;

        /// <summary>
        /// The file's stored text differs from the plain value, and only this provider turns it
        /// back, so the tests compare its result with ConnectionString.
        /// </summary>
        private string ReadConnectionString() => new ConnectionStringProvider(new ConfigurationBuilder().AddJsonFile(Settings).Build()).GetConnectionString();

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void InstallService_replaces_a_running_service_and_writes_its_settings_first()
        {
            // The service starts out running, so the program must stop and delete it before
            // creating the new one. The expected calls show a query after each stop, delete and
            // start, and a binPath that points beside the copied program.
            ServiceIs("4  RUNNING");

            // --primary True becomes true, while --secondary yes is asserted false below, so only
            // a boolean spelling counts. The capacity of 7 lands in MaxUsersPerNode and the port
            // in PrimaryServicePort.
            var run = Run("-m", "InstallService", "-v", Version, "-n", "CloudMigrationService", "-c", ConnectionString,
                "--primary", "True", "--secondary", "yes", "--capacity", "7", "--primaryPort", "31061");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[]
            {
                "query CloudMigrationService", "stop CloudMigrationService", "query CloudMigrationService",
                "delete CloudMigrationService", "query CloudMigrationService",
                $"create CloudMigrationService binPath= {Path.Combine(_folder, "MelveVia.MigrationService.exe")} start= auto",
                "start CloudMigrationService", "query CloudMigrationService",
            }, ScCalls());
            var settings = ReadSettings();
            Assert.True((bool)settings["ServiceConfig"]!["RunPrimaryService"]!);
            Assert.False((bool)settings["ServiceConfig"]!["RunSecondaryService"]!);
            Assert.Equal(7, (int)settings["ServiceConfig"]!["MaxUsersPerNode"]!);
            Assert.Equal(31061, (int)settings["GrpcServicePortsConfig"]!["PrimaryServicePort"]!);
            Assert.DoesNotContain(ConnectionString, File.ReadAllText(Settings));
            Assert.Equal(ConnectionString, ReadConnectionString());
        }

        [Fact]
        public void InstallServiceController_creates_the_controller_service_and_leaves_the_service_options()
        {
            // No state is seeded, so the first query fails and the program goes straight to
            // create. RunPrimaryService stays false even though --primary true is passed, because
            // this mode leaves the service options alone.
            var run = Run("-m", "InstallServiceController", "-v", Version, "-n", "ServiceController", "-c", ConnectionString,
                "--serviceControllerPort", "31064", "--primary", "true");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[]
            {
                "query ServiceController",
                $"create ServiceController binPath= {Path.Combine(_folder, "MelveVia.ServiceController.exe")} start= auto",
                "start ServiceController", "query ServiceController",
            }, ScCalls());
            var settings = ReadSettings();
            Assert.Equal(31064, (int)settings["GrpcServicePortsConfig"]!["ServiceControllerPort"]!);
            Assert.False((bool)settings["ServiceConfig"]!["RunPrimaryService"]!);
            Assert.Equal(ConnectionString, ReadConnectionString());
        }

        [Fact]
        public void UninstallService_stops_and_deletes_an_installed_service_and_touches_no_settings()
        {
            // A running ServiceController is removed with stop and delete, and each step is
            // followed by a query; the settings text is compared afterwards to prove nothing was
            // written.
            ServiceIs("4  RUNNING");
            var before = File.ReadAllText(Settings);

            var run = Run("-m", "UninstallServiceController", "-v", Version, "-n", "ServiceController");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(new[] { "query ServiceController", "stop ServiceController", "query ServiceController", "delete ServiceController", "query ServiceController" }, ScCalls());
            Assert.Equal(before, File.ReadAllText(Settings));
        }

        [Fact]
        public void IISSiteSetup_writes_the_api_settings_though_appcmd_is_missing_here()
        {
            // appcmd is not on this machine, yet the mode exits with 0 after writing the port and
            // the connection string; the missing tool shows only in the Web API log.
            var run = Run("-m", "IISSiteSetup", "-v", Version, "-a", "MelveViaPool", "-s", "Default Web Site", "-c", ConnectionString, "--primaryPort", "31061");

            Assert.Equal(0, run.ExitCode);
            var settings = ReadSettings();
            Assert.Equal(31061, (int)settings["GrpcServicePortsConfig"]!["PrimaryServicePort"]!);
            Assert.Equal(ConnectionString, ReadConnectionString());
            Assert.Contains("appcmd", File.ReadAllText(Path.Combine(_folder, "logs", "Installer.Utils.Web.API.log")));
        }

        [Fact]
        public void StatsProcessor_writes_only_the_encrypted_connection_string()
        {
            // --primaryPort 31061 is passed, but the asserted port is 30061, so this mode does not
            // apply the port; it also issues no sc call.
            var run = Run("-m", "StatsProcessor", "-v", Version, "-c", ConnectionString, "--primaryPort", "31061");

            Assert.Equal(0, run.ExitCode);
            Assert.Empty(ScCalls());
            Assert.Equal(30061, (int)ReadSettings()["GrpcServicePortsConfig"]!["PrimaryServicePort"]!);
            Assert.Equal(ConnectionString, ReadConnectionString());
        }

        [Fact]
        public void A_missing_mode_fails_and_another_version_changes_nothing()
        {
            var before = File.ReadAllText(Settings);

            // Without -m, the argument parser rejects the run with exit code 1 and names the
            // option in its output.
            var missing = Run("-v", Version, "-c", ConnectionString);
            Assert.Equal(1, missing.ExitCode);
            Assert.Contains("Required option 'm, mode' is missing", missing.Output);

            // A version other than Version still exits with 0, but the settings text stays as it
            // was and Installer.Utils.log records the cancellation.
            var otherVersion = Run("-m", "StatsProcessor", "-v", "9.9.9.9", "-c", ConnectionString);
            Assert.Equal(0, otherVersion.ExitCode);
            Assert.Equal(before, File.ReadAllText(Settings));
            Assert.Contains("custom action cancelled", File.ReadAllText(Path.Combine(_folder, "logs", "Installer.Utils.log")));
        }

        [Fact]
        public void Installing_skips_the_stop_of_a_stopped_service_and_the_delete_of_a_missing_one()
        {
            // A stopped service needs no stop, so the calls begin with query, delete, query. After
            // both files are removed, uninstalling finds nothing at the first query and issues no
            // further calls.
            ServiceIs("1  STOPPED");
            Assert.Equal(0, Run("-m", "InstallService", "-v", Version, "-n", "Svc", "-c", ConnectionString).ExitCode);
            Assert.Equal(new[] { "query Svc", "delete Svc", "query Svc" }, ScCalls().Take(3));

            File.Delete(Path.Combine(_sc, "calls"));
            File.Delete(Path.Combine(_sc, "state"));
            Assert.Equal(0, Run("-m", "UninstallService", "-v", Version, "-n", "Svc").ExitCode);
            Assert.Equal(new[] { "query Svc" }, ScCalls());
        }

        [Fact]
        public void Settings_sections_are_written_only_where_they_exist_and_the_log_name_is_set_once()
        {
            // The file is cut down to a single section. After the install it still holds only that
            // section, so the program fills keys only in sections that exist, and without
            // --primaryPort the port goes from 1 to 30061.
            File.WriteAllText(Settings, """{ "GrpcServicePortsConfig": { "PrimaryServicePort": 1 } }""");

            Assert.Equal(0, Run("-m", "InstallService", "-v", Version, "-n", "Svc", "-c", ConnectionString).ExitCode);
            var settings = ReadSettings().AsObject();
            Assert.Equal(new[] { "GrpcServicePortsConfig" }, settings.Select(p => p.Key));
            Assert.Equal(30061, (int)settings["GrpcServicePortsConfig"]!["PrimaryServicePort"]!);

            // The first run put its log name into the settings file; a later mode keeps it.
            Assert.Equal(0, Run("-m", "StatsProcessor", "-v", Version, "-c", ConnectionString).ExitCode);
            // Only Installer.Utils.Service.log exists after both runs, so the StatsProcessor run
            // logged under the name the install run had stored.
            Assert.Equal(new[] { "Installer.Utils.Service.log" }, Directory.GetFiles(Path.Combine(_folder, "logs")).Select(Path.GetFileName));
        }
    }
}
