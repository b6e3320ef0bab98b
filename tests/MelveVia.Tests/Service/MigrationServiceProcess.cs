using System.Diagnostics;
using System.Text;
using Dapper;
using MelveVia.Grpc.Clients.Factories;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Tests.DataAccess;
using MelveVia.Tests.Programs;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.PostgreRepositories;
using ObbeNo.Domain.PrimaryServiceRegistry;
using Xunit;

namespace MelveVia.Tests.Service
{
    // The migration service (037) started as its README says, from its own output folder, on an
    // empty database of its own (the service sets up the schema) and free ports, as primary with
    // its own secondary. MaxUsersPerNode is 0, so the secondary takes no items and a started
    // migration keeps its items waiting. The tests call it through the gRPC clients (015) that the
    // web API uses, which find the primary through the master registry.
    public class MigrationServiceProcess : IDisposable
    {
        private readonly StringBuilder _output = new();
        private readonly Process? _process;

        public MigrationServiceProcess() : this(new Dictionary<string, string>())
        {
        }

        // More settings for the service, as its command line takes them.
        protected MigrationServiceProcess(params string[] settings) : this(new Dictionary<string, string>(), settings)
        {
        }

        // And environment variables of its own.
        protected MigrationServiceProcess(Dictionary<string, string> environment, params string[] settings)
        {
            Database = new EmptyPostgresDatabase();
            if (Database.ConnectionString == null)
            {
                return;
            }

            Ports = new GrpcServicePortsConfig
            {
                PrimaryServicePort = ServiceControllerProcess.FreePort(),
                SecondaryServicePort = ServiceControllerProcess.FreePort(),
                ResultsLogsServicePort = ServiceControllerProcess.FreePort()
            };
            var encrypted = new ConnectionStringProvider(new ConfigurationBuilder().Build()).Encrypt(Database.ConnectionString);
            _process = ProgramRun.Start(Path.Combine(OutputFolder, "MelveVia.MigrationService.dll"), OutputFolder,
            [
                "--ConnectionStrings:SqlConnection=" + encrypted,
                "--GrpcServicePortsConfig:PrimaryServicePort=" + Ports.PrimaryServicePort,
                "--GrpcServicePortsConfig:SecondaryServicePort=" + Ports.SecondaryServicePort,
                "--GrpcServicePortsConfig:ResultsLogsServicePort=" + Ports.ResultsLogsServicePort,
                "--ServiceConfig:MaxUsersPerNode=0",
                ..settings
            ], new Dictionary<string, string>(environment) { ["MELVEVIA_MIGRATION_WORKER_PATH"] = ProgramRun.OutputFolder("MelveVia.MigrationWorker") });
            _process.OutputDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.ErrorDataReceived += (_, e) => { lock (_output) { _output.AppendLine(e.Data); } };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            WaitFor(() => Output.Contains("Secondary service " + Environment.MachineName), "its secondary to report");

            var guard = new PrimaryServiceGuard(new MasterRegistryRepositoryPostgre(Database.ConnectionFactory));
            Clients = new GrpcClientsFactory(guard, Options.Create(Ports), Options.Create(new GrpcServiceRetryConfig { MaxAttempts = 2 }));
        }

        public static string OutputFolder => ProgramRun.OutputFolder("MelveVia.MigrationService");

        public PostgresDatabase Database { get; }

        public GrpcServicePortsConfig Ports { get; } = new();

        public IGrpcClientsFactory Clients { get; } = null!;

        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        public void WaitFor(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, $"Timed out waiting for {what}.{Environment.NewLine}{Output}");
                Thread.Sleep(100);
            }
        }

        // A customer's project with a batch of the given items (export name = import name), all
        // marked to migrate; returns the batch id.
        public (Guid CustomerId, Guid ProjectId, Guid ConfigurationId) AddBatch(params string[] items)
        {
            var ids = new { CustomerId = Guid.NewGuid(), ProjectId = Guid.NewGuid(), ConfigurationId = Guid.NewGuid() };
            using var connection = Database.ConnectionFactory.CreateConnection();
            connection.Execute("INSERT INTO Customers (Id, Name) VALUES (@CustomerId, 'Customer')", ids);
            connection.Execute("INSERT INTO Projects (Id, CustomerId, Domain, CreatedBy) VALUES (@ProjectId, @CustomerId, 'example.com', @CustomerId)", ids);
            connection.Execute(@"INSERT INTO Configurations (Id, ProjectId, Name, Configuration, CreatedBy)
VALUES (@ConfigurationId, @ProjectId, 'Batch', '<MelveVia version=""1""/>', @CustomerId)", ids);
            foreach (var item in items)
            {
                connection.Execute("INSERT INTO MigrationItems (ConfigurationId, ExportName, ImportName, Migrate) VALUES (@configurationId, @item, @item, true)",
                    new { configurationId = ids.ConfigurationId, item });
            }

            return (ids.CustomerId, ids.ProjectId, ids.ConfigurationId);
        }

        // The batch's configuration as the engine saves it (the web API stores it so): its item, a
        // source and a destination, and this test database as the statistics store.
        public void SaveConfiguration(Guid configurationId, MigrationPlatformExport source, MigrationPlatformImport destination, params string[] items)
        {
            var configuration = new Configuration
            {
                ApplicationName = configurationId.ToString(), ConfigurationName = "Batch", MigrationPlatform = source, MigrationPlatformImport = destination,
                SqlConnectionString = Database.ConnectionString, DatabaseProvider = DatabaseProvider.Postgre
            };
            foreach (var item in items)
            {
                configuration.UserConfigurations.Add(new UserConfiguration(configuration) { ExportName = item, ImportName = item });
            }

            SaveConfiguration(configurationId, configuration);
        }

        public void SaveConfiguration(Guid configurationId, Configuration configuration)
        {
            using var stream = new MemoryStream();
            configuration.SaveXml(stream);
            using var connection = Database.ConnectionFactory.CreateConnection();
            connection.Execute("UPDATE Configurations SET Configuration = @xml WHERE Id = @configurationId",
                new { xml = Encoding.UTF8.GetString(stream.ToArray()), configurationId });
        }

        public virtual void Dispose()
        {
            if (_process != null)
            {
                _process.Kill(true);
                _process.WaitForExit();
                _process.Dispose();
            }

            Database.Dispose();
        }
    }
}
