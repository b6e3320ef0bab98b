/*
 * Starts the migration service as a separate dotnet process for a test class and stops it
 * afterwards, next to the attribute that skips console tests when the environment cannot run them.
 * The constructor creates a fresh PostgreSQL database on the server that the environment variable
 * names. It passes that database's encrypted connection string and three free ports to the service
 * on its command line, and sets the same values as environment variables so the console's
 * container in this process reads them. It then waits until the service's output reports its
 * secondary on this machine. Dispose kills the process and drops the database. When the variable
 * is unset, neither does anything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Npgsql;
using ObbeNo.DataAccess;
using Xunit;

namespace MelveVia.Console.Tests
{
    // Runs where the console can: a display (DISPLAY) and the PostgreSQL server that
    // MELVEVIA_TEST_DATABASE names.
    public sealed class ConsoleFactAttribute : FactAttribute
    {
        /// <summary>
        /// Skip is set in the constructor, so xUnit reports these tests as skipped instead of
        /// running them: first on Unix without a DISPLAY, then on any platform without the database
        /// variable.
        /// </summary>
        public ConsoleFactAttribute()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) && Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Skip = "DISPLAY is not set.";
            }
            else if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(MigrationServiceRun.DatabaseVariable)))
            {
                Skip = $"{MigrationServiceRun.DatabaseVariable} is not set.";
            }
        }
    }

    // The migration service (037) on free ports against a new, empty database, as the primary with
    // its own secondary; the console's container is pointed at it through its settings.
    public sealed class MigrationServiceRun : IDisposable
    {
        public const string DatabaseVariable = "MELVEVIA_TEST_DATABASE";
        private readonly StringBuilder _output = new StringBuilder();
        private readonly Process _process;
        private readonly string _server = Environment.GetEnvironmentVariable(DatabaseVariable);
        /// <summary>
        /// The "N" format gives 32 hexadecimal digits with no dashes, so the name is a plain
        /// identifier that can be put straight into the CREATE and DROP statements, and it differs
        /// on every run.
        /// </summary>
        private readonly string _database = "console_" + Guid.NewGuid().ToString("N");

        public MigrationServiceRun()
        {
            if (string.IsNullOrEmpty(_server))
            {
                // Without a server the fixture stays idle and _process stays null, so Dispose does
                // nothing; ConsoleFact skips the tests in that case.
                return;
            }

            Execute($"CREATE DATABASE {_database}");
            var connectionString = new NpgsqlConnectionStringBuilder(_server) { Database = _database }.ConnectionString;
            // The connection string is encrypted with a provider built on an empty configuration,
            // and that encrypted text is what both the service and the console receive.
            var encrypted = new ConnectionStringProvider(new ConfigurationBuilder().Build()).Encrypt(connectionString);
            // Each port is one the operating system just assigned to a loopback listener, released
            // again for the service to bind.
            int primary = FreePort(), secondary = FreePort(), resultsLogs = FreePort();
            // BaseDirectory is the test project's output folder, for example bin/Debug/net10.0/,
            // so three levels up is the project folder. The service's net10.0 output is then
            // looked up under the same configuration name, Debug in that example, because that is
            // the name of BaseDirectory's parent folder.
            var testProject = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
            var folder = Path.GetFullPath(Path.Combine(testProject, "..", "..", "MelveVia.MigrationService", "bin",
                new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net10.0"));
            var info = new ProcessStartInfo("dotnet",
                $"MelveVia.MigrationService.dll \"--ConnectionStrings:SqlConnection={encrypted}\" --GrpcServicePortsConfig:PrimaryServicePort={primary} " +
                $"--GrpcServicePortsConfig:SecondaryServicePort={secondary} --GrpcServicePortsConfig:ResultsLogsServicePort={resultsLogs} --ServiceConfig:MaxUsersPerNode=0")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            _process = Process.Start(info);
            // Both streams append to one buffer under its lock, since these handlers run on other
            // threads while the constructor and Output read the buffer.
            _process.OutputDataReceived += (s, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.ErrorDataReceived += (s, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            // The console's settings: its container's file, overridden from the environment.
            Environment.SetEnvironmentVariable("ConnectionStrings__SqlConnection", encrypted);
            Environment.SetEnvironmentVariable("components__2__properties__PrimaryServicePort", primary.ToString());
            Environment.SetEnvironmentVariable("components__2__properties__ResultsLogsServicePort", resultsLogs.ToString());

            var end = DateTime.UtcNow.AddSeconds(60);
            // The service counts as ready once its output names the secondary on this machine;
            // after 60 seconds the assertion fails and its message carries everything the service
            // printed.
            while (!Output.Contains("Secondary service " + Environment.MachineName))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for the service's secondary to report." + Environment.NewLine + Output);
                Thread.Sleep(100);
            }
        }

        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        public void Dispose()
        {
            if (_process != null)
            {
                // The process is killed and waited for so that its connections end, and
                // ClearAllPools closes this process's pooled ones. Even so, WITH (FORCE) ends any
                // session still open before the database is dropped.
                _process.Kill();
                _process.WaitForExit();
                _process.Dispose();
                NpgsqlConnection.ClearAllPools();
                Execute($"DROP DATABASE IF EXISTS {_database} WITH (FORCE)");
            }
        }

        private void Execute(string sql)
        {
            // Each statement opens its own connection to the database named by the server's
            // connection string, never to the test database, so that database can be created and
            // dropped from here.
            using (var connection = new NpgsqlConnection(_server))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static int FreePort()
        {
            // Port 0 asks the operating system to choose a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
