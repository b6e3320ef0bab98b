using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using MelveVia.Web.API;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.DbManager.Postgre;
using ObbeNo.DataAccess.Models;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The web API's tests run the program against a PostgreSQL server: MELVEVIA_TEST_DATABASE holds
    // a connection string of a role that may create databases (.ci/run sets it). Without it they
    // are skipped.
    public sealed class PostgresFactAttribute : FactAttribute
    {
        public const string Variable = "MELVEVIA_TEST_DATABASE";

        public PostgresFactAttribute()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(Variable)))
            {
                Skip = $"{Variable} is not set.";
            }
        }
    }

    // The started web API on a new database with the main schema (its roles included) and one
    // system administrator, dropped afterwards.
    public class WebApiHost : WebApplicationFactory<Program>
    {
        public const string AdminLogin = "admin@example.com";
        public const string AdminPassword = "Admin-Passw0rd-1";

        private readonly string _serverConnectionString = Environment.GetEnvironmentVariable(PostgresFactAttribute.Variable) ?? string.Empty;
        private readonly string _databaseName = "webapi_test_" + Guid.NewGuid().ToString("N");
        private readonly string _connectionString;

        public WebApiHost()
        {
            if (_serverConnectionString.Length == 0)
            {
                return;
            }

            // The product instance's id (connection files, Dropbox's OAuth data), which the
            // installer writes into the Windows registry, is read here from its setting.
            Environment.SetEnvironmentVariable("MELVEVIA_INSTANCE_ID", "webapi-tests");
            Execute(_serverConnectionString, $"CREATE DATABASE {_databaseName}");
            _connectionString = new NpgsqlConnectionStringBuilder(_serverConnectionString) { Database = _databaseName }.ConnectionString;
            Execute(_connectionString, MainDatabaseSchema.Script);

            using var scope = Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<UserManager<UserEntry>>();
            var admin = new UserEntry { UserName = AdminLogin, Email = AdminLogin, FirstName = "First", LastName = "Admin", CustomerId = Guid.NewGuid() };
            Check(users.CreateAsync(admin, AdminPassword).Result);
            Check(users.AddToRoleAsync(admin, "SystemAdmin").Result);
        }

        /// <summary>
        /// Log-ins allowed per minute (the program's hidden rate-limit keys, as the stand-in names them).
        /// </summary>
        protected virtual int LoginLimit => 1000;

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Development: the container checks at start that every registered service can be built.
            builder.UseEnvironment("Development");
            builder.UseSetting("ConnectionStrings:SqlConnection", new ConnectionStringProvider(new Microsoft.Extensions.Configuration.ConfigurationBuilder().Build()).Encrypt(_connectionString));
            builder.UseSetting(e.sp(1650957726), LoginLimit.ToString());
            builder.ConfigureServices(services => services.AddSingleton<IStartupFilter, LoopbackClient>());
        }

        public string ConnectionString => _connectionString;

        public void Execute(string sql) => Execute(_connectionString, sql);

        /// <summary>
        /// A project of the administrator's customer with one batch, written straight into the
        /// database; returns the batch's id.
        /// </summary>
        public Guid AddBatch(string configuration = null)
        {
            var projectId = Guid.NewGuid();
            var configurationId = Guid.NewGuid();
            using var connection = new NpgsqlConnection(_connectionString);
            connection.Open();
            using var command = new NpgsqlCommand(@"
INSERT INTO Projects (Id, CustomerId, Domain, CreatedBy) SELECT @project, ""CustomerId"", @name, ""Id"" FROM ""AspNetUsers"" WHERE ""UserName"" = @admin;
INSERT INTO Configurations (Id, ProjectId, Name, Configuration, CreatedBy) SELECT @configuration, @project, 'Batch', @data, ""Id"" FROM ""AspNetUsers"" WHERE ""UserName"" = @admin", connection);
            command.Parameters.AddWithValue("project", projectId);
            command.Parameters.AddWithValue("configuration", configurationId);
            command.Parameters.AddWithValue("name", "Project " + projectId.ToString("N"));
            command.Parameters.AddWithValue("admin", AdminLogin);
            command.Parameters.AddWithValue("data", (object)configuration ?? DBNull.Value);
            command.ExecuteNonQuery();
            return configurationId;
        }

        public T Scalar<T>(string sql)
        {
            using var connection = new NpgsqlConnection(_connectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            return (T)command.ExecuteScalar();
        }

        public async Task<HttpResponseMessage> LogIn(HttpClient client, string login, string password)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, "/api/Account/login") { Content = JsonContent.Create(new { userEmail = login, password }) };
            request.Headers.UserAgent.ParseAdd("tests");
            return await client.SendAsync(request);
        }

        /// <summary>
        /// A client that sends the access token of a fresh log-in.
        /// </summary>
        public async Task<HttpClient> SignedIn(string login = AdminLogin, string password = AdminPassword)
        {
            var client = CreateClient();
            var response = await LogIn(client, login, password);
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadFromJsonAsync<JsonElement>();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", body.GetProperty("accessToken").GetString());
            client.DefaultRequestHeaders.UserAgent.ParseAdd("tests");
            return client;
        }

        /// <summary>
        /// The refresh token a response set as its cookie.
        /// </summary>
        public static string RefreshCookie(HttpResponseMessage response)
        {
            var cookie = response.Headers.GetValues("Set-Cookie").Single(c => c.StartsWith("refreshToken="));
            return cookie.Substring("refreshToken=".Length).Split(';')[0];
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && _connectionString != null)
            {
                NpgsqlConnection.ClearAllPools();
                Execute(_serverConnectionString, $"DROP DATABASE IF EXISTS {_databaseName} WITH (FORCE)");
            }
        }

        private static void Execute(string connectionString, string sql)
        {
            using var connection = new NpgsqlConnection(connectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            command.ExecuteNonQuery();
        }

        // The test server's requests have no remote address; here they come from this machine, as
        // a browser's would.
        private sealed class LoopbackClient : IStartupFilter
        {
            public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
            {
                app.Use((context, nextMiddleware) =>
                {
                    context.Connection.RemoteIpAddress = System.Net.IPAddress.Loopback;
                    return nextMiddleware();
                });
                next(app);
            };
        }

        private static void Check(IdentityResult result)
        {
            if (!result.Succeeded)
            {
                throw new InvalidOperationException(string.Join("; ", result.Errors.Select(e => e.Description)));
            }
        }
    }
}
