/*
 * Runs the service controller program as a child process against a Postgres test database and
 * drives it over gRPC with ServiceControllerClient. ServiceControllerProcess is an xUnit class
 * fixture: it starts the process once, collects stdout and stderr into one buffer, and waits for
 * the start-up line. It then exposes the recorded service state and the output that the tests
 * assert on. Dispose kills the process and removes its temp folder. When no Postgres connection
 * string is available, the process is never started.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Dapper;
using Grpc.Core;
using MelveVia.Grpc.Clients.Services;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Tests.DataAccess;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using ObbeNo.DataAccess;
using Xunit;

namespace MelveVia.Tests.Programs
{
    // The service controller (017) started as its README says, on a database of its own and a free
    // port, called through the gRPC client that the web API uses.
    public sealed class ServiceControllerProcess : IDisposable
    {
        /// <summary>
        /// Appended to from the two output event handlers, which can run on different threads, so
        /// every append and read locks on it.
        /// </summary>
        private readonly StringBuilder _output = new();
        private readonly Process? _process;

        public ServiceControllerProcess()
        {
            Database = new PostgresDatabase();
            // Without a configured database the constructor stops here: _process and Client stay
            // null, and Dispose only disposes the database.
            if (Database.ConnectionString == null)
            {
                return;
            }

            var port = FreePort();
            Directory.CreateDirectory(TempFolder);
            // The controller receives the connection string in encrypted form, produced by
            // ConnectionStringProvider.Encrypt over an empty configuration.
            var encrypted = new ConnectionStringProvider(new ConfigurationBuilder().Build()).Encrypt(Database.ConnectionString);
            var folder = ProgramRun.OutputFolder("MelveVia.ServiceController");
            // The --Section:Key=value arguments set the connection string and the controller port.
            // TMPDIR points the child's temp path at this fixture's own folder, so files it
            // downloads can be found and deleted afterwards.
            _process = ProgramRun.Start(Path.Combine(folder, "MelveVia.ServiceController.dll"), folder,
                ["--ConnectionStrings:SqlConnection=" + encrypted, "--GrpcServicePortsConfig:ServiceControllerPort=" + port],
                new Dictionary<string, string> { ["TMPDIR"] = TempFolder });
            _process.OutputDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.ErrorDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Blocks for up to 60 seconds until the controller logs its gRPC start, then records
            // the state before any test calls the service.
            WaitFor(() => Output.Contains("Started gRPC GrpcServiceController"));

            StateAtStart = State;
            var ports = Options.Create(new GrpcServicePortsConfig { ServiceControllerPort = port });
            Client = new ServiceControllerClient(new GrpcServiceConfig(GrpcServiceType.ServiceController, new NoPrimaryService(), ports, Options.Create(new GrpcServiceRetryConfig()), "127.0.0.1"));
        }

        public PostgresDatabase Database { get; }

        public ServiceControllerClient Client { get; } = null!;

        public string TempFolder { get; } = Path.Combine(Path.GetTempPath(), "service_controller_" + Guid.NewGuid().ToString("N"));

        public short? StateAtStart { get; }

        // The state of this machine's migration service as the controller recorded it.
        public short? State => Database.ConnectionFactory.CreateConnection().QuerySingleOrDefault<short?>(
            "SELECT State FROM MigrationServices WHERE ServiceId = @machine", new { machine = Environment.MachineName });

        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, which is read back and released so the
        /// controller can bind it.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls every 100 ms. After 60 seconds the assert fails, which fails either the test or
        /// the fixture constructor that called it.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out waiting for the service controller.");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Kill(true) ends the whole process tree, and waiting for exit before deleting TempFolder
        /// lets the child release the files in it.
        /// </summary>
        public void Dispose()
        {
            if (_process != null)
            {
                _process.Kill(true);
                _process.WaitForExit();
                _process.Dispose();
                Directory.Delete(TempFolder, true);
            }

            Database.Dispose();
        }

        private sealed class NoPrimaryService : IPrimaryServiceGuard
        {
            public void RegisterPrimaryService(bool updateAliveStatus = true) => throw new NotSupportedException();

            public bool IsThereRunningPrimaryService() => throw new NotSupportedException();

            public string GetPrimaryServiceHost() => throw new NotSupportedException();

            public string GetPrimaryServiceUrl() => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// IClassFixture shares one controller process across all these tests, so later tests see the
    /// database state and output left by earlier ones, and their asserts search the accumulated
    /// output.
    /// </summary>
    public sealed class ServiceControllerTests(ServiceControllerProcess controller) : IClassFixture<ServiceControllerProcess>
    {
        [PostgresFact]
        public void The_heartbeat_finds_no_service_control_manager_here_and_writes_no_state()
        {
            // No state row was written at start-up, and the output holds the matching log message.
            Assert.Null(controller.StateAtStart);
            Assert.Contains("Cannot read the state of s1124920810", controller.Output);
        }

        [PostgresFact]
        public async Task Start_and_restart_record_their_pending_state_then_fail_at_the_service_control_manager()
        {
            // Each call fails at the gRPC level, yet the pending state is written to the database
            // first: StartPending after Start, then StopPending after Restart.
            await Assert.ThrowsAsync<RpcException>(() => controller.Client.Start());
            Assert.Equal((short)MigrationServiceState.StartPending, controller.State);

            await Assert.ThrowsAsync<RpcException>(() => controller.Client.Restart());
            Assert.Equal((short)MigrationServiceState.StopPending, controller.State);
            Assert.Contains("Failed to stop s1124920810", controller.Output);
        }

        [PostgresFact]
        public async Task Reading_the_event_log_checks_the_page_token_before_the_windows_event_log()
        {
            // A token that does not fit the required time pattern is rejected before the event log
            // is read. Null passes that check, after which the read fails with
            // PlatformNotSupportedException; that message is polled for with WaitFor rather than
            // checked directly.
            await Assert.ThrowsAsync<RpcException>(() => controller.Client.GetEventLogs("yesterday"));
            Assert.Contains("The page token does not match the required time pattern.", controller.Output);

            await Assert.ThrowsAsync<RpcException>(() => controller.Client.GetEventLogs(null));
            ServiceControllerProcess.WaitFor(() => controller.Output.Contains(nameof(PlatformNotSupportedException)));
        }

        [PostgresFact]
        public async Task Upgrade_records_the_upgrade_and_downloads_only_a_newer_version()
        {
            // A random body lets the downloaded file be matched to this listener's response byte
            // for byte.
            var installer = Encoding.ASCII.GetBytes("installer " + Guid.NewGuid());
            var requests = 0;
            using var server = new HttpListener();
            var url = $"http://127.0.0.1:{ServiceControllerProcess.FreePort()}/installer/";
            server.Prefixes.Add(url);
            server.Start();
            // Serves the same installer bytes on every request and counts the requests with
            // Interlocked, since the count is read from the test thread.
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    Interlocked.Increment(ref requests);
                    await context.Response.OutputStream.WriteAsync(installer);
                    context.Response.Close();
                }
            });

            // The running version (the build carries none: 0.0.0.0) is not older than this one.
            await controller.Client.Upgrade(url, "0.0.0.0");
            // No request reached the listener and no Upgrade state was written.
            Assert.Equal(0, requests);
            Assert.NotEqual((short)MigrationServiceState.Upgrade, controller.State);

            // The installer address that the global settings hold is on this server; an address on
            // another port is not taken.
            new MelveVia.Migrate.Migration.Core.GlobalSettings(controller.Database.ConnectionString, DatabaseProvider.Postgre) { InstallerUrl = url + "MelveVia-Migrate-1.0.exe" }.Save();
            // Version 1.0 is newer, but the address is on a different port from the stored
            // installer address, so again nothing is downloaded.
            await controller.Client.Upgrade($"http://127.0.0.1:{ServiceControllerProcess.FreePort()}/installer/", "1.0");
            Assert.Equal(0, requests);
            Assert.NotEqual((short)MigrationServiceState.Upgrade, controller.State);

            // The same newer version on the stored server leads to exactly one download, and the
            // Upgrade state is recorded.
            await controller.Client.Upgrade(url, "1.0");
            ServiceControllerProcess.WaitFor(() => controller.Output.Contains("s1124919829"));
            Assert.Equal(1, requests);
            Assert.Equal((short)MigrationServiceState.Upgrade, controller.State);
            // The file lands in the child's TMPDIR, which is TempFolder. The search pattern
            // matches on the end of the file name only, and the contents must equal the served
            // bytes.
            var downloaded = Assert.Single(Directory.GetFiles(controller.TempFolder, "*s1124920186"));
            Assert.Equal(installer, File.ReadAllBytes(downloaded));
        }
    }
}
