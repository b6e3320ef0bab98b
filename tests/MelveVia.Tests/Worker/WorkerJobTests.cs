/*
 * Runs the built worker as a separate process against a batch configuration saved to a temporary
 * XML file. Each test then checks the worker's console output, its exit code and, for items that
 * reached an exporter, the state stored for the item. SaveConfiguration writes a batch with one
 * item whose export and import names match. RunWorker starts the worker with the launcher's
 * arguments and waits for it, and RecordedState reads the item's statistics back through the same
 * configuration. Every case ends with the Failed result, either at the exporter's licence check or
 * before any exporter runs.
 */
using System.Diagnostics;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationProcess.Models;
using MelveVia.Tests.Programs;
using MelveVia.Tests.Shared;
using Xunit;

namespace MelveVia.Tests.Worker
{
    // The worker (006) started from its output folder as 005's process wrapper starts it
    // (ProcessUtils.CreateProcessWithPath, ChildProcessArgs, the launcher's arguments), on a batch
    // configuration that the engine's Configuration saved. Not beside the migration service's
    // tests: a starting primary kills every MigrationWorker.exe process on the machine.
    [Collection("MigrationServiceProcess")]
    public class WorkerJobTests
    {
        /// <summary>
        /// Resolved once for the class; both the process path and its working directory point here.
        /// </summary>
        private static readonly string Folder = ProgramRun.OutputFolder("MelveVia.MigrationWorker");

        private static (string Path, Configuration Configuration) SaveConfiguration(MigrationPlatformExport source, MigrationPlatformImport destination, string item, Action<Configuration, UserConfiguration>? setUp = null)
        {
            // A new Guid for ApplicationName on each call gives every saved batch a distinct
            // application name.
            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString(), ConfigurationName = "Batch", MigrationPlatform = source, MigrationPlatformImport = destination
            };
            var user = new UserConfiguration(configuration) { ExportName = item, ImportName = item };
            configuration.UserConfigurations.Add(user);
            // The callback runs after the item is added and before saving, so it can change both
            // the batch and its item.
            setUp?.Invoke(configuration, user);
            var path = Path.Combine(Directory.CreateTempSubdirectory("worker-job").FullName, "configuration.xml");
            // The stream is disposed when the method returns, after SaveXml has written the batch
            // into it.
            using var file = File.Create(path);
            configuration.SaveXml(file);
            return (path, configuration);
        }

        // The item's state as the worker recorded it, read back from the batch's statistics store.
        private static UserStatistics RecordedState(Configuration configuration, string item) => new(item, configuration, false);

        private static (int ExitCode, string Output) RunWorker(string item, string configurationFile, bool dummyPlatformEnabled = true)
        {
            // The item name and the saved file go in as Name and File, and
            // ParallelMigrationType.All is used for every run.
            var arguments = new Dictionary<string, string>
            {
                ["Name"] = item,
                ["File"] = configurationFile,
                ["AssemblyName"] = "MelveVia.Library",
                [Args.ParallelMigrationType] = ParallelMigrationType.All.ToString()
            };
            if (dummyPlatformEnabled)
            {
                // The flag takes an empty value; leaving it out is how a run switches the dummy
                // platform off.
                arguments["FeatureDummyPlatformEnabled"] = string.Empty;
            }

            using Process process = ProcessUtils.CreateProcessWithPath(Folder, ChildProcessArgs.MigrationProcessTypeParallel, arguments);
            process.StartInfo.WorkingDirectory = Folder;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();
            // Standard error is drained asynchronously while standard output is read to the end,
            // so neither pipe can fill and stall the worker. Both are then joined into one text
            // for the assertions.
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            // The worker gets two minutes; a run that does not end fails the test instead of
            // hanging it.
            Assert.True(process.WaitForExit(120_000), "The worker did not end.");
            return (process.ExitCode, output + error.Result);
        }

        [Fact]
        public void An_imap_item_runs_from_the_workers_start_to_the_licence_check_which_fails_it_and_records_its_state()
        {
            // A test-local IMAP server with one account holding two INBOX messages gives the
            // exporter real mail to reach.
            using var imap = new DovecotServer(("erin", "erin-pass"));
            imap.Append("erin", "erin-pass", "INBOX", DovecotServer.Message("ann@example.com", "erin@example.com", "Agenda", "Monday at ten."),
                DovecotServer.Message("bob@example.com", "erin@example.com", "Minutes", "Attached."));
            var (file, configuration) = SaveConfiguration(MigrationPlatformExport.ImapImport, MigrationPlatformImport.AzureStorage, "erin", (c, u) =>
            {
                // The batch points at the loopback server on the server's own port, without SSL
                // and with login authentication; the item's password is the account's.
                c.ImapServerAddress = "127.0.0.1";
                c.ImapServerPort = imap.Port;
                c.ImapSSL = false;
                c.ImapAuthentication = ImapAuthentication.LoginUser;
                u.Password = "erin-pass";
            });

            var (exitCode, output) = RunWorker("erin", file);

            // The runner loads the batch, finds the item and hands it to the IMAP exporter, whose
            // licence check refuses it (no licence tracker): the item is recorded as failed.
            Assert.Contains($"Using userExporter for {MigrationPlatformExport.ImapImport} for user: erin", output);
            Assert.Contains("There is no license key", output);
            // The process exit code is compared with the numeric value of ResultStatus.Failed.
            Assert.Equal((int)ResultStatus.Failed, exitCode);
            var state = RecordedState(configuration, "erin");
            Assert.Equal(MigrationState.Failed, state.State);
            Assert.Contains("licence", state.Status);
        }

        [Fact]
        public void A_file_system_item_runs_from_the_workers_start_to_the_licence_check_which_fails_it_and_records_its_state()
        {
            var folder = Directory.CreateTempSubdirectory("worker-files").FullName;
            // One file in the item's documents folder, with ProcessDocuments on, gives the file
            // system exporter something to read.
            File.WriteAllText(Path.Combine(folder, "report.txt"), "figures");
            var (file, configuration) = SaveConfiguration(MigrationPlatformExport.FileSystem, MigrationPlatformImport.AzureStorage, "erin", (_, u) =>
            {
                u.DocumentsPath = folder;
                u.ProcessDocuments = true;
            });

            var (exitCode, output) = RunWorker("erin", file);

            Assert.Contains("Using userExporter for FileSystem for user: erin", output);
            Assert.Contains("There is no license key", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);
            var state = RecordedState(configuration, "erin");
            Assert.Equal(MigrationState.Failed, state.State);
            Assert.Contains("licence", state.Status);
        }

        [Fact]
        public void A_missing_configuration_file_ends_the_worker_with_failed()
        {
            // A random folder name under the temporary directory makes a path that does not exist.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "configuration.xml");

            var (exitCode, output) = RunWorker("erin@example.com", missing);

            Assert.Contains("Could not find", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);
        }

        [Fact]
        public void The_runner_refuses_an_item_not_in_the_batch_and_the_dummy_platform_while_its_feature_is_off()
        {
            // Both end before any exporter runs.
            var (dummy, _) = SaveConfiguration(MigrationPlatformExport.DummyPlatform, MigrationPlatformImport.AzureStorage, "erin@example.com");
            // The name given to the worker is not the batch's item, so the run ends at the item
            // lookup.
            var (exitCode, output) = RunWorker("nobody@example.com", dummy);
            Assert.Contains("Could not find user nobody@example.com in the configuration", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);

            (exitCode, output) = RunWorker("erin@example.com", dummy, dummyPlatformEnabled: false);
            Assert.Contains("Dummy platform is disabled", output);
            Assert.DoesNotContain("|DummyArchiveUserExporter|", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);
        }
    }
}
