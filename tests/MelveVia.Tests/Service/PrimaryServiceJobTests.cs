using System.Net;
using System.Net.Sockets;
using System.Text;
using Dapper;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Tests.DataAccess;
using MimeKit;
using Xunit;

namespace MelveVia.Tests.Service
{
    // The migration service with its e-mail notifications sent to an SMTP listener of the test's own.
    public sealed class PrimaryServiceProcess : MigrationServiceProcess
    {
        public PrimaryServiceProcess() : this(new SmtpListener())
        {
        }

        private PrimaryServiceProcess(SmtpListener smtp) : base("--NotificationConfiguration:SmtpHost=127.0.0.1",
            "--NotificationConfiguration:SmtpPort=" + smtp.Port, "--NotificationConfiguration:SenderAddress=service@example.com")
        {
            Smtp = smtp;
        }

        public SmtpListener Smtp { get; }

        // A batch's configuration as the engine saves it, between the given platforms, as the web
        // API stores it.
        public Configuration SaveConfiguration(Guid configurationId, MigrationPlatformExport source, MigrationPlatformImport destination, Action<Configuration> settings)
        {
            var configuration = new Configuration
            {
                ApplicationName = configurationId.ToString(), ConfigurationName = "Batch", MigrationPlatform = source, MigrationPlatformImport = destination,
                SqlConnectionString = Database.ConnectionString, DatabaseProvider = DatabaseProvider.Postgre
            };
            settings(configuration);
            using var stream = new MemoryStream();
            configuration.SaveXml(stream);
            using var connection = Database.ConnectionFactory.CreateConnection();
            connection.Execute("UPDATE Configurations SET Configuration = @xml WHERE Id = @configurationId",
                new { xml = Encoding.UTF8.GetString(stream.ToArray()), configurationId });
            return configuration;
        }

        public override void Dispose()
        {
            base.Dispose();
            Smtp.Dispose();
        }
    }

    // A plain SMTP server on a free local port: it takes every mail and keeps it.
    public sealed class SmtpListener : IDisposable
    {
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly List<MimeMessage> _messages = [];

        public SmtpListener()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Task.Run(AcceptAsync);
        }

        public int Port { get; }

        public MimeMessage WaitForMessage(Func<MimeMessage, bool> match)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                lock (_messages)
                {
                    if (_messages.FirstOrDefault(match) is { } message)
                    {
                        return message;
                    }
                }

                Assert.True(DateTime.UtcNow < end, "No such mail arrived.");
                Thread.Sleep(100);
            }
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using var _ = client;
            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.ASCII);
            using var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            writer.WriteLine("220 localhost SMTP");
            while (reader.ReadLine() is { } line)
            {
                var command = line.Split(' ')[0].ToUpperInvariant();
                if (command is "EHLO" or "HELO")
                {
                    writer.WriteLine("250 localhost");
                }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 go on");
                    var data = new StringBuilder();
                    while (reader.ReadLine() is { } dataLine && dataLine != ".")
                    {
                        data.Append(dataLine.StartsWith("..") ? dataLine[1..] : dataLine).Append("\r\n");
                    }

                    lock (_messages)
                    {
                        _messages.Add(MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(data.ToString()))));
                    }

                    writer.WriteLine("250 kept");
                }
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    return;
                }
                else
                {
                    writer.WriteLine("250 OK");
                }
            }
        }

        public void Dispose() => _listener.Stop();
    }

    // The primary service's jobs that the web API and the engine hand it: token saves, reports,
    // the history export, readiness scans, co-existence, large file uploads, e-mail notifications.
    [Collection(nameof(MigrationServiceProcess))]
    public sealed class PrimaryServiceJobTests(PrimaryServiceProcess service) : IClassFixture<PrimaryServiceProcess>
    {
        [PostgresFact]
        public async Task A_project_schedule_summary_is_mailed_from_its_template_and_a_reloaded_template_is_used()
        {
            var (_, projectId, configurationId) = service.AddBatch("anna@example.com");
            using var connection = service.Database.ConnectionFactory.CreateConnection();
            connection.Execute("INSERT INTO MigrationSchedulings (ConfigurationId, ScheduleType, Data) VALUES (@configurationId, 1, '{}')", new { configurationId });
            var templateId = connection.ExecuteScalar<int>(@"INSERT INTO EmailNotifications (ProjectId, Enable, Type, Address, Subject, Body)
VALUES (@projectId, true, 3, 'ops@example.com; lead@example.com', 'Schedule of {{ project }}', '<p>{{schedule}}</p>') RETURNING Id", new { projectId });
            var emails = service.Clients.BuildEmailNotificationsClientService();

            await emails.ProjectScheduleSummarySendEmail(projectId);

            var mail = service.Smtp.WaitForMessage(m => m.Subject == "Schedule of example.com");
            Assert.Equal(["ops@example.com", "lead@example.com"], mail.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("service@example.com", mail.From.Mailboxes.Single().Address);
            Assert.Contains("<p>Batch: WhenSpecificMigrationCompleted</p>", mail.HtmlBody);

            connection.Execute("UPDATE EmailNotifications SET Subject = 'Plan of {{ project }}' WHERE Id = @templateId", new { templateId });
            await emails.ReloadEmailTemplate(templateId);
            await emails.ProjectScheduleSummarySendEmail(projectId);

            service.Smtp.WaitForMessage(m => m.Subject == "Plan of example.com");
        }

        [PostgresFact]
        public async Task A_delegated_Microsoft_Graph_token_is_saved_for_the_batch_destination_connection()
        {
            var (customerId, _, configurationId) = service.AddBatch("anna@example.com");
            var configuration = service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleApps, MigrationPlatformImport.Office365, c =>
            {
                c.MultiServerMigration = true;
                c.DestinationConnectionId = 7;
                c.Key = "batch key";
            });

            await service.Clients.BuildPrimaryMigrationServiceClient().MicrosoftGraphTokenOAuth2Save(customerId.ToString(), configurationId.ToString(), "delegated-1",
                "{\"access_token\":\"at-1\",\"refresh_token\":\"rt-1\",\"expires_in\":3600,\"scope\":\"Files.Read.All\",\"token_type\":\"Bearer\"}");

            var token = new MicrosoftGraphTokenProvider(new RepositoryFactoryPostgre()).GetToken(configuration, PlatformType.Destination, "delegated-1");
            Assert.Equal(("rt-1", "Files.Read.All"), (token.RefreshToken, token.Scope));
        }

        [PostgresFact]
        public async Task A_co_existence_set_up_records_its_domain_pair_state_and_stops()
        {
            var (customerId, projectId, configurationId) = service.AddBatch("anna@example.com");
            var certificate = Path.GetTempFileName();
            File.WriteAllBytes(certificate, [1, 2, 3]);
            service.SaveConfiguration(configurationId, MigrationPlatformExport.GoogleAppsMigration, MigrationPlatformImport.Office365, c =>
            {
                c.GoogleExportDomain = "gmail.example.com";
                c.ExchangeWsDomainName = "example.com";
                c.MicrosoftGraphClientId = "app-1";
                c.MicrosoftGraphPfxCertificatePath = certificate;
            });
            var client = service.Clients.BuildPrimaryMigrationServiceClient();
            using var connection = service.Database.ConnectionFactory.CreateConnection();

            await client.StartOfficeCoExistenceProcess(new StartOfficeCoExistence { CustomerId = customerId, ProjectId = projectId, ConfigurationId = configurationId });

            // Its PowerShell scripts are not in the repository, so the first step fails: the pair
            // is Idle again, with no completion date.
            service.WaitFor(() => service.Output.Contains("Co-existence of gmail.example.com_example.com failed"), "the set-up to end");
            Assert.Equal((0, (DateTime?)null), connection.QuerySingle<(int, DateTime?)>("SELECT Status, CompletedOn FROM OfficeCoExistence WHERE Id = 'gmail.example.com_example.com'"));

            await client.StopOfficeCoExistenceProcess(new StopOfficeCoExistence { ConfigurationId = configurationId });
            await Assert.ThrowsAsync<global::Grpc.Core.RpcException>(() => client.StartOfficeCoExistenceProcess(new StartOfficeCoExistence { ConfigurationId = service.AddBatch("bert@example.com").ConfigurationId }));
        }
    }
}
