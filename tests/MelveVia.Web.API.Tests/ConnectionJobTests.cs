using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API, over HTTP: the platform connections (api/<Platform>Connections)
    // and the connection catalogue (api/Connections).
    public class ConnectionJobTests : IClassFixture<WebApiHost>
    {
        private const int Source = 0;

        private readonly WebApiHost _host;

        public ConnectionJobTests(WebApiHost host)
        {
            _host = host;
        }

        [PostgresFact]
        public async Task An_imap_source_is_created_read_back_without_its_secret_and_updated_keeping_it()
        {
            var client = await _host.SignedIn();

            var created = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Mail server", connectionType = Source, settings = Imap("imap.example.com", "secret-1") });

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            var read = await client.GetFromJsonAsync<JsonElement>($"/api/ImapConnections/{id}");
            Assert.Equal("imap.example.com", read.GetProperty("settings").GetProperty("serverAddress").GetString());
            Assert.Equal("", read.GetProperty("settings").GetProperty("testPassword").GetString());
            Assert.Equal(["testPassword"], read.GetProperty("setSecrets").EnumerateArray().Select(s => s.GetString()));

            var updated = await client.PutAsJsonAsync("/api/ImapConnections", new { id, name = "Mail server", settings = Imap("mail.example.com", "") });

            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Equal(["testPassword"], (await updated.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("setSecrets").EnumerateArray().Select(s => s.GetString()));
            Assert.Equal("mail.example.com", _host.Scalar<string>($"SELECT Domain FROM PlatformConnections WHERE Id = {id}"));
        }

        [PostgresFact]
        public async Task A_connection_name_that_exists_and_an_empty_required_field_are_refused()
        {
            var client = await _host.SignedIn();
            await client.PostAsJsonAsync("/api/FileSystemConnections", new { name = "Shares", connectionType = Source, settings = new { migrateTopLevelFolder = true } });

            var duplicate = await client.PostAsJsonAsync("/api/FileSystemConnections", new { name = "SHARES", connectionType = Source, settings = new { } });
            var empty = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "No server", connectionType = Source, settings = Imap("", "x") });
            var destination = await client.PostAsJsonAsync("/api/FileSystemConnections", new { name = "Shares as target", connectionType = 1, settings = new { } });

            Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, destination.StatusCode);
            Assert.True(await client.GetFromJsonAsync<bool>("/api/Connections/check-if-connection-name-exists?connectionName=shares&connectionType=0"));
        }

        [PostgresFact]
        public async Task The_catalogue_lists_platforms_and_the_customers_connections_and_deletes_an_unused_one()
        {
            var client = await _host.SignedIn();
            var created = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Listed server", connectionType = Source, settings = Imap("listed.example.com", "p") });
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

            var platforms = await client.GetFromJsonAsync<JsonElement>("/api/Connections/platforms?connectionType=1");
            var connections = await client.GetFromJsonAsync<JsonElement>("/api/Connections/existing-connections?connectionType=0");
            var withProjects = await client.GetFromJsonAsync<JsonElement>("/api/Connections/connections-with-projects");

            var platformIds = platforms.GetProperty("platforms").EnumerateArray().Select(p => p.GetProperty("id").GetInt32()).ToList();
            Assert.Equal(platformIds.Distinct(), platformIds);
            Assert.Contains(platforms.GetProperty("platforms").EnumerateArray(), p => p.GetProperty("id").GetInt32() == 0 && p.GetProperty("name").GetString() == "Google Workspace");
            Assert.Contains(connections.GetProperty("connections").EnumerateArray(), c => c.GetProperty("id").GetInt32() == id && c.GetProperty("platformId").GetInt32() == 18);
            Assert.Contains(withProjects.GetProperty("connections").EnumerateArray(), c => c.GetProperty("id").GetInt32() == id && c.GetProperty("numberOfConnectedProjects").GetInt32() == 0);
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Connections?connectionId={id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Connections?connectionId={id}")).StatusCode);
        }

        private static object Imap(string server, string password) => new { serverAddress = server, serverPort = 993, startTls = true, testUsername = "tester", testPassword = password };
    }
}
