/*
 * Checks WorkerOptions.ParseArgs against arguments that have gone through the real launch path.
 * AsStarted formats a dictionary with ProcessUtils, starts a shell script in place of the worker,
 * and reads the arguments back one per line; Parse then binds them. The second test passes raw
 * strings to show which names, values and forms the parser throws on. Two of the options are
 * static, so the binding test resets them in a finally block.
 */
using System.Diagnostics;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationProcess.Models;
using Xunit;

namespace MelveVia.Tests.Worker
{
    // How the worker reads the arguments that the process wrapper starts it with.
    public class WorkerArgumentTests
    {
        /// <summary>
        /// A new WorkerOptions per call keeps instance options from carrying over between cases;
        /// the static SkipId and IsRestarted are not covered by this.
        /// </summary>
        private static WorkerOptions Parse(params string[] args)
        {
            var options = new WorkerOptions();
            options.ParseArgs(args);
            return options;
        }

        // The arguments as the worker's Main gets them: the process wrapper's dictionary, formatted
        // by ProcessUtils and split by the operating system (a script under the worker's name prints them).
        private static string[] AsStarted(Dictionary<string, string> arguments)
        {
            var folder = Directory.CreateTempSubdirectory("worker-args").FullName;
            // The script is given the parallel worker's process name, so CreateProcessWithPath,
            // given this folder and that name, starts the script.
            var script = Path.Combine(folder, ChildProcessArgs.MigrationProcessTypeParallel);
            File.WriteAllText(script, "#!/bin/sh\nfor a in \"$@\"; do printf '%s\\n' \"$a\"; done\n");
            // File.SetUnixFileMode is not supported on Windows, so this helper runs only on
            // Unix-like systems, where /bin/sh runs the script.
            File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            using var process = ProcessUtils.CreateProcessWithPath(folder, ChildProcessArgs.MigrationProcessTypeParallel, arguments);
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            // Output is read to the end before WaitForExit so that a full pipe cannot block the
            // child. RemoveEmptyEntries drops the empty piece after the final newline, and it
            // would also drop an argument that is an empty string.
            var lines = process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            process.WaitForExit();
            return lines;
        }

        [Fact]
        public void The_launchers_arguments_bind_to_the_options_the_worker_reads()
        {
            // The path containing a space checks that it arrives as a single argument. The flags
            // are given empty values and still bind as true below.
            var args = AsStarted(new Dictionary<string, string>
            {
                ["Name"] = "alice@example.org",
                ["File"] = "/tmp/batch one/config.xml",
                ["AssemblyName"] = "MelveVia.Migrate.Migration.MigrationProcess",
                ["redisMetricsLoggingIntervalSeconds"] = "45",
                ["ramMetricsLoggingIntervalSeconds"] = "120",
                ["FeatureDummyPlatformEnabled"] = string.Empty,
                ["skipId"] = "item-7",
                ["ProcessSystemAddressBook"] = string.Empty,
                ["IsRestarted"] = string.Empty,
                [Args.RetryFailedItems] = string.Empty,
                ["LogLevel"] = DebugLevel.Trace.ToString(),
                [Args.ParallelMigrationType] = ParallelMigrationType.RegularContent.ToString()
            });

            try
            {
                var options = Parse(args);

                Assert.Equal("alice@example.org", options.Name);
                Assert.Equal("/tmp/batch one/config.xml", options.File);
                Assert.Equal(45, options.RedisMetricsLoggingIntervalSeconds);
                Assert.Equal(120, options.RamMetricsLoggingIntervalSeconds);
                Assert.True(options.FeatureDummyPlatformEnabled);
                // Passing RetryFailedItems does not switch on FeatureFailureItemsRetryEnabled;
                // they are separate options.
                Assert.False(options.FeatureFailureItemsRetryEnabled);
                Assert.Equal("item-7", WorkerOptions.SkipId);
                Assert.True(WorkerOptions.IsRestarted);
                Assert.True(options.ProcessSystemAddressBook);
                Assert.True(options.RetryFailedItems);
                Assert.Equal("Trace", options.LogLevel);
                Assert.Equal(ParallelMigrationType.RegularContent, options.ParallelMigrationType);
            }
            finally
            {
                // SkipId and IsRestarted are static, so they are reset even when an assertion
                // fails; otherwise later tests would see this run's values.
                WorkerOptions.SkipId = null;
                WorkerOptions.IsRestarted = false;
            }
        }

        [Fact]
        public void Arguments_the_options_do_not_hold_or_cannot_read_are_refused()
        {
            // The launcher's former names: the worker must not start with an unbound user or file.
            Assert.Contains("Unknown command line argument", Assert.ThrowsAny<Exception>(() => Parse("/userId:alice", "/configFile:/tmp/c.xml")).Message);
            // A value of the wrong kind fails during parsing: text for an integer option here, and
            // a name that is no ParallelMigrationType member in the next case.
            Assert.Contains("Integer value expected", Assert.ThrowsAny<Exception>(() => Parse("/ramMetricsLoggingIntervalSeconds:often")).Message);
            Assert.Contains("Unable to convert", Assert.ThrowsAny<Exception>(() => Parse("/ParallelMigrationType:Everything")).Message);
            // Without the leading slash, the argument is refused with ArgumentException rather
            // than an unknown-name error.
            Assert.Throws<ArgumentException>(() => Parse("Name:alice"));
        }
    }
}
