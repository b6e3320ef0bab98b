using System.Diagnostics;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationProcess.Models;
using MelveVia.Tests.Programs;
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
        private static readonly string Folder = ProgramRun.OutputFolder("006_Utils");

        private static string SaveConfiguration(MigrationPlatformExport source, MigrationPlatformImport destination, string item)
        {
            var configuration = new Configuration
            {
                ApplicationName = Guid.NewGuid().ToString(), ConfigurationName = "Batch", MigrationPlatform = source, MigrationPlatformImport = destination
            };
            configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = item, ImportName = item });
            var path = Path.Combine(Directory.CreateTempSubdirectory("worker-job").FullName, "configuration.xml");
            using var file = File.Create(path);
            configuration.SaveXml(file);
            return path;
        }

        private static (int ExitCode, string Output) RunWorker(string item, string configurationFile, bool dummyPlatformEnabled = true)
        {
            var arguments = new Dictionary<string, string>
            {
                ["Name"] = item,
                ["File"] = configurationFile,
                ["AssemblyName"] = "MelveVia.Library",
                [Args.ParallelMigrationType] = ParallelMigrationType.All.ToString()
            };
            if (dummyPlatformEnabled)
            {
                arguments["FeatureDummyPlatformEnabled"] = string.Empty;
            }

            using Process process = ProcessUtils.CreateProcessWithPath(Folder, ChildProcessArgs.MigrationProcessTypeParallel, arguments);
            process.StartInfo.WorkingDirectory = Folder;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120_000), "The worker did not end.");
            return (process.ExitCode, output + error.Result);
        }

        [Fact]
        public void One_item_runs_from_the_workers_start_into_its_exporter()
        {
            var file = SaveConfiguration(MigrationPlatformExport.DummyPlatform, MigrationPlatformImport.AzureStorage, "erin@example.com");

            var (exitCode, output) = RunWorker("erin@example.com", file);

            // The runner loads the batch, finds the item and hands it to the dummy platform's
            // exporter; here the exporter's statistics store (MutexLocker's Windows ACL) stops the
            // run, and the worker exits with Failed.
            Assert.Contains("Export User:     erin@example.com", output);
            Assert.Contains("Import Platform: Azure", output);
            Assert.Contains("|DummyArchiveUserExporter|Start time UTC", output);
            Assert.Contains("at MelveVia.Migrate.Migration.Core.UserExporterBase.Process", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);
        }

        [Fact]
        public void A_missing_configuration_file_ends_the_worker_with_failed()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "configuration.xml");

            var (exitCode, output) = RunWorker("erin@example.com", missing);

            Assert.Contains("Could not find", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);
        }

        [Fact]
        public void The_runner_picks_the_exporter_by_source_platform_and_refuses_what_it_may_not_run()
        {
            // An item that is not in the batch, and the dummy platform while its feature is off,
            // end before any exporter runs; a file-system source gets the file-system exporter.
            var dummy = SaveConfiguration(MigrationPlatformExport.DummyPlatform, MigrationPlatformImport.AzureStorage, "erin@example.com");
            var (exitCode, output) = RunWorker("nobody@example.com", dummy);
            Assert.Contains("Could not find user nobody@example.com in the configuration", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);

            (exitCode, output) = RunWorker("erin@example.com", dummy, dummyPlatformEnabled: false);
            Assert.Contains("Dummy platform is disabled", output);
            Assert.DoesNotContain("|DummyArchiveUserExporter|", output);
            Assert.Equal((int)ResultStatus.Failed, exitCode);

            var fileSystem = SaveConfiguration(MigrationPlatformExport.FileSystem, MigrationPlatformImport.AzureStorage, "erin@example.com");
            (_, output) = RunWorker("erin@example.com", fileSystem);
            Assert.Contains("Using userExporter for FileSystem for user: erin@example.com", output);
            Assert.Contains("|Start time UTC", output);
            Assert.DoesNotContain("|DummyArchiveUserExporter|", output);
        }
    }
}
