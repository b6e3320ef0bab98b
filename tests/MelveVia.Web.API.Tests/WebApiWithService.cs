/*
 * Runs a migration service as a separate dotnet process next to the test web host and stops it
 * when the host is disposed. The constructor picks three loopback ports and passes them to the
 * service as command-line settings, together with the encrypted connection string and the per-node
 * item limit. It then blocks until the service reports its secondary. ConfigureWebHost gives the
 * web API the same three ports, so both sides agree on them.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using ObbeNo.DataAccess;

namespace MelveVia.Web.API.Tests
{
    // The started web API with the migration service (037) started as its README says, from its own
    // output folder, on the same database and free ports that the web API's settings name, with the
    // worker's folder (MELVEVIA_MIGRATION_WORKER_PATH); the web API's gRPC clients find the primary
    // through the master registry.
    public class WebApiWithService : WebApiHost
    {
        /// <summary>
        /// Each port is picked once per instance, before the constructor body runs, and is shared
        /// by the process arguments and ConfigureWebHost.
        /// </summary>
        private readonly int _primaryPort = FreePort(), _secondaryPort = FreePort(), _resultsPort = FreePort();
        private readonly StringBuilder _output = new();
        private Process? _process;

        public WebApiWithService()
        {
            // With no connection string no process starts, so _process stays null and Dispose
            // skips the kill.
            if (ConnectionString == null)
            {
                return;
            }

            var testProject = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));
            // Reuses the test's own output subpath under the service project, e.g. base
            // …/tests/MelveVia.Web.API.Tests/bin/Debug/<framework> gives
            // <root>/MelveVia.MigrationService/bin/Debug/<framework>.
            var folder = Path.GetFullPath(Path.Combine(testProject, "..", "..", "MelveVia.MigrationService", Path.GetRelativePath(testProject, AppContext.BaseDirectory)));
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            // The secondary starts each item's worker (006) from its own output folder.
            info.Environment["MELVEVIA_MIGRATION_WORKER_PATH"] = Path.GetFullPath(Path.Combine(testProject, "..", "..", "MelveVia.MigrationWorker", Path.GetRelativePath(testProject, AppContext.BaseDirectory)));
            info.ArgumentList.Add(Path.Combine(folder, "MelveVia.MigrationService.dll"));
            // Each port becomes an argument such as
            // --GrpcServicePortsConfig:PrimaryServicePort=<port>.
            foreach (var argument in Ports().Select(p => $"--GrpcServicePortsConfig:{p.Key}={p.Value}")
                .Append("--ConnectionStrings:SqlConnection=" + new ConnectionStringProvider(new ConfigurationBuilder().Build()).Encrypt(ConnectionString))
                .Append("--ServiceConfig:MaxUsersPerNode=" + MaxUsersPerNode))
            {
                info.ArgumentList.Add(argument);
            }

            _process = Process.Start(info)!;
            // These handlers run on other threads, so appends and the Output getter share a lock
            // on the builder.
            _process.OutputDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.ErrorDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            var end = DateTime.UtcNow.AddSeconds(60);
            // Polls every 100 ms for the secondary's start line naming this machine.
            while (!Output.Contains("Secondary service " + Environment.MachineName))
            {
                // Fails early if the process exits, and otherwise after 60 seconds, with
                // everything it wrote so far.
                if (DateTime.UtcNow > end || _process.HasExited)
                {
                    throw new TimeoutException("The migration service did not start:" + Environment.NewLine + Output);
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The items the secondary may run at once (none: the jobs that only hand a batch over).
        /// </summary>
        protected virtual int MaxUsersPerNode => 0;

        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            base.ConfigureWebHost(builder);
            foreach (var (key, value) in Ports())
            {
                // The keys and values match the ones passed to the service process.
                builder.UseSetting("GrpcServicePortsConfig:" + key, value.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _process != null)
            {
                // Kills the whole process tree, so workers started by the secondary end too, and
                // waits for the exit before disposing.
                _process.Kill(true);
                _process.WaitForExit();
                _process.Dispose();
                _process = null;
            }

            base.Dispose(disposing);
        }

        private Dictionary<string, int> Ports() => new()
        {
            ["PrimaryServicePort"] = _primaryPort,
            ["SecondaryServicePort"] = _secondaryPort,
            ["ResultsLogsServicePort"] = _resultsPort
        };

        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port; stopping the listener frees it for the
            // service to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
