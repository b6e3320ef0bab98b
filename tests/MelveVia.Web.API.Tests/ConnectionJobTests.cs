/*
 * Drives the web API over HTTP with a signed-in client from the shared WebApiHost fixture and
 * checks each response's status and JSON body. Where the response alone does not show the effect,
 * it reads the database directly through the host's Scalar helper. Each test signs in, creates the
 * connections, uploads or batches it needs, and then acts on them. Upload builds the multipart
 * form for two endpoints: the general file upload and, when a configuration id is given, the
 * domain replacement upload.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API, over HTTP: the platform connections (api/<Platform>Connections,
    // with Dropbox's OAuth link),
    // the connection catalogue (api/Connections), file uploads (api/FileUpload) and the domain
    // replacement table (api/DomainReplacement).
    public class ConnectionJobTests : IClassFixture<WebApiHost>
    {
        /// <summary>
        /// The connection side sent as connectionType. 0 is the source side; the tests send 1 for
        /// the destination side.
        /// </summary>
        private const int Source = 0;

        /// <summary>
        /// xUnit shares one fixture instance across all tests in this class, so every test talks to
        /// the same started API and database.
        /// </summary>
        private readonly WebApiHost _host;

        public ConnectionJobTests(WebApiHost host)
        {
            _host = host;
        }

        [PostgresFact]
        public async Task A_dropbox_sources_oauth_link_keeps_its_pkce_data_which_the_save_stores_on_the_connection()
        {
            var client = await _host.SignedIn();
            // The settings carry an empty authorisation code with saveWithoutOAuth set. The
            // connection is still created, and its id from the response body is needed for the
            // OAuth calls below.
            var created = await client.PostAsJsonAsync("/api/DropboxConnections", new { name = "Team", connectionType = Source, settings = new { teamAdminEmailAddress = "admin@team.org", testUserName = "anna@team.org", authorisationCode = "", saveWithoutOAuth = true } });
            var connectionId = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

            // generate-oauth returns the authorisation URL and a key. oauth-save later takes that
            // key to store the link's data on the connection.
            var link = await (await client.PostAsJsonAsync("/api/DropboxConnections/generate-oauth", new { connectionId, adminEmail = "admin@team.org" })).Content.ReadFromJsonAsync<JsonElement>();
            var saved = await client.PostAsJsonAsync("/api/DropboxConnections/oauth-save", new { connectionId, key = link.GetProperty("key").GetString() });
            // A key the link call never handed out is expected to be refused with 404.
            var unknown = await client.PostAsJsonAsync("/api/DropboxConnections/oauth-save", new { connectionId, key = "D_unknown" });

            // S256 in the URL shows the link was built with a PKCE code challenge.
            Assert.Contains("code_challenge_method=S256", link.GetProperty("dropBoxAuthUrl").GetString());
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            // Exactly one auth_datas row for the connection shows that the save stored the link's
            // data once.
            Assert.Equal(1L, _host.Scalar<long>($"SELECT count(*) FROM melvevia.auth_datas WHERE ConnectionId = {connectionId}"));
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }

        [PostgresFact]
        public async Task An_imap_source_is_created_read_back_without_its_secret_and_updated_keeping_it()
        {
            var client = await _host.SignedIn();

            // Imap builds the settings body. The password is the secret that reads must not
            // return.
            var created = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Mail server", connectionType = Source, settings = Imap("imap.example.com", "secret-1") });

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            var read = await client.GetFromJsonAsync<JsonElement>($"/api/ImapConnections/{id}");
            Assert.Equal("imap.example.com", read.GetProperty("settings").GetProperty("serverAddress").GetString());
            // Reads return the secret as an empty string and list its field name in setSecrets, so
            // a client can tell a secret is set without seeing it.
            Assert.Equal("", read.GetProperty("settings").GetProperty("testPassword").GetString());
            Assert.Equal(["testPassword"], read.GetProperty("setSecrets").EnumerateArray().Select(s => s.GetString()));

            // The update sends a new server and an empty password. The empty value must leave the
            // stored secret in place, which the response's setSecrets confirms.
            var updated = await client.PutAsJsonAsync("/api/ImapConnections", new { id, name = "Mail server", settings = Imap("mail.example.com", "") });

            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Equal(["testPassword"], (await updated.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("setSecrets").EnumerateArray().Select(s => s.GetString()));
            // The server address is stored in the Domain column of PlatformConnections; reading it
            // directly proves the update reached the database.
            Assert.Equal("mail.example.com", _host.Scalar<string>($"SELECT Domain FROM PlatformConnections WHERE Id = {id}"));
        }

        [PostgresFact]
        public async Task A_connection_name_that_exists_and_an_empty_required_field_are_refused()
        {
            var client = await _host.SignedIn();
            // Seeds a source named Shares so the next requests collide with it.
            await client.PostAsJsonAsync("/api/FileSystemConnections", new { name = "Shares", connectionType = Source, settings = new { migrateTopLevelFolder = true } });

            // The same name in other letter case is expected as 409, so names are compared without
            // regard to case.
            var duplicate = await client.PostAsJsonAsync("/api/FileSystemConnections", new { name = "SHARES", connectionType = Source, settings = new { } });
            // A blank server address leaves a required field empty and is expected as 400.
            var empty = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "No server", connectionType = Source, settings = Imap("", "x") });
            // Its name differs from the seeded one, yet the test expects 409 here too.
            var destination = await client.PostAsJsonAsync("/api/FileSystemConnections", new { name = "Shares as target", connectionType = 1, settings = new { } });

            Assert.Equal(HttpStatusCode.Conflict, duplicate.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            Assert.Equal(HttpStatusCode.Conflict, destination.StatusCode);
            // The name check takes lower-case shares on the source side and reports that it
            // exists.
            Assert.True(await client.GetFromJsonAsync<bool>("/api/Connections/check-if-connection-name-exists?connectionName=shares&connectionType=0"));
        }

        [PostgresFact]
        public async Task The_catalogue_lists_platforms_and_the_customers_connections_and_deletes_an_unused_one()
        {
            var client = await _host.SignedIn();
            var created = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Listed server", connectionType = Source, settings = Imap("listed.example.com", "p") });
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

            // Platforms offered for the destination side; the list must hold no repeated id.
            var platforms = await client.GetFromJsonAsync<JsonElement>("/api/Connections/platforms?connectionType=1");
            // Source-side connections must include the IMAP connection just made.
            var connections = await client.GetFromJsonAsync<JsonElement>("/api/Connections/existing-connections?connectionType=0");
            // Lists connections with their count of linked projects; a connection just made has 0.
            var withProjects = await client.GetFromJsonAsync<JsonElement>("/api/Connections/connections-with-projects");

            var platformIds = platforms.GetProperty("platforms").EnumerateArray().Select(p => p.GetProperty("id").GetInt32()).ToList();
            // A sequence equals its Distinct() form only when no id repeats, because Distinct
            // keeps first occurrences in order.
            Assert.Equal(platformIds.Distinct(), platformIds);
            Assert.Contains(platforms.GetProperty("platforms").EnumerateArray(), p => p.GetProperty("id").GetInt32() == 0 && p.GetProperty("name").GetString() == "Google Workspace");
            Assert.Contains(connections.GetProperty("connections").EnumerateArray(), c => c.GetProperty("id").GetInt32() == id && c.GetProperty("platformId").GetInt32() == 18);
            Assert.Contains(withProjects.GetProperty("connections").EnumerateArray(), c => c.GetProperty("id").GetInt32() == id && c.GetProperty("numberOfConnectedProjects").GetInt32() == 0);
            // The delete takes the connection id as a query parameter.
            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Connections?connectionId={id}")).StatusCode);
            // A deleted connection is no longer the customer's, so reading it is refused.
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/api/Connections?connectionId={id}")).StatusCode);
            // The source-side list no longer carries the deleted id.
            Assert.DoesNotContain((await client.GetFromJsonAsync<JsonElement>("/api/Connections/existing-connections?connectionType=0")).GetProperty("connections").EnumerateArray(), c => c.GetProperty("id").GetInt32() == id);
        }

        [PostgresFact]
        public async Task A_google_workspace_destination_takes_an_uploaded_json_key_and_keeps_the_file()
        {
            var client = await _host.SignedIn();
            // A minimal service-account JSON whose client_email the created connection must report
            // back.
            var key = Encoding.UTF8.GetBytes("{\"type\":\"service_account\",\"client_email\":\"migrator@example.iam.gserviceaccount.com\"}");
            // This upload differs from the accepted one in its .txt name and its missing Platform
            // field, and is expected as 400.
            var wrongKind = await Upload(client, "key.txt", key, ".json");
            var upload = await Upload(client, "key.json", key, ".json", "Google");
            // The accepted upload's relativePath is what the connection settings pass as
            // jsonKeyPath.
            var path = (await upload.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("relativePath").GetString();

            var created = await client.PostAsJsonAsync("/api/GoogleWorkspaceConnections", new { name = "Workspace", connectionType = 1, settings = new { domainName = "example.com", adminUserName = "admin@example.com", googleAuthenticationMethod = 1, jsonKeyPath = path } });

            Assert.Equal(HttpStatusCode.BadRequest, wrongKind.StatusCode);
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var body = await created.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("migrator@example.iam.gserviceaccount.com", body.GetProperty("settings").GetProperty("serviceAccountEmailAddress").GetString());
            var id = body.GetProperty("id").GetInt32();
            // file-size returns the stored file's byte length, which must equal the uploaded key's
            // length.
            Assert.Equal(key.Length, await client.GetFromJsonAsync<long>($"/api/GoogleWorkspaceConnections/{id}/file-size"));
            Assert.Equal("ImportGoogleJsonPath", _host.Scalar<string>($"SELECT Name FROM PlatformConnectionFiles WHERE ConnectionId = {id}"));
            // A path that no upload produced makes the create fail with 404.
            var missing = await client.PostAsJsonAsync("/api/GoogleWorkspaceConnections", new { name = "Workspace 2", connectionType = 1, settings = new { domainName = "example.com", adminUserName = "admin@example.com", googleAuthenticationMethod = 1, jsonKeyPath = "none/key.json" } });
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }

        [PostgresFact]
        public async Task A_domain_replacement_file_is_uploaded_for_a_batch_and_its_rows_are_read()
        {
            var client = await _host.SignedIn();
            // AddBatch returns a configuration id, and the domain replacement upload is tied to
            // it.
            var configurationId = _host.AddBatch();

            // Two CSV rows, the first with an upper-case letter in its old domain. Passing
            // configurationId makes Upload post to the domain replacement endpoint.
            var upload = await Upload(client, "domains.csv", Encoding.UTF8.GetBytes("Old.example.com,new.example.com\nother.example.org,new.example.com\n"), ".csv", configurationId: configurationId);

            Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
            var body = await upload.Content.ReadFromJsonAsync<JsonElement>();
            // items holds one entry per CSV row, so 2.
            Assert.Equal(2, body.GetProperty("items").GetArrayLength());
            // relativePath is escaped because it travels in the query string.
            var rows = await client.GetFromJsonAsync<JsonElement>($"/api/DomainReplacement/get-rows?configurationId={configurationId}&relativePath={Uri.EscapeDataString(body.GetProperty("relativePath").GetString()!)}");
            // The old domain comes back lower-cased, Old.example.com as old.example.com, while the
            // new domain is unchanged.
            Assert.Contains(rows.EnumerateArray(), r => r.GetProperty("name").GetString() == "old.example.com" && r.GetProperty("value").GetString() == "new.example.com");
        }

        /// <summary>
        /// Puts the file under UploadedFile and the accepted extension under Accept, and adds
        /// Platform only when one is given. A configuration id adds ConfigurationId and switches
        /// the target from the general file upload to the domain replacement upload.
        /// </summary>
        internal static Task<HttpResponseMessage> Upload(HttpClient client, string fileName, byte[] content, string accept, string? platform = null, Guid? configurationId = null)
        {
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(content);
            // The file part is sent as generic binary, so the name, Accept and Platform fields are
            // what distinguish one upload from another.
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "UploadedFile", fileName);
            form.Add(new StringContent(accept), "Accept");
            if (platform != null)
            {
                form.Add(new StringContent(platform), "Platform");
            }

            if (configurationId != null)
            {
                // A Guid? that holds a value prints as the Guid's text; the ! only silences the
                // nullable warning.
                form.Add(new StringContent(configurationId.ToString()!), "ConfigurationId");
                return client.PostAsync("/api/DomainReplacement/upload", form);
            }

            return client.PostAsync("/api/FileUpload/upload", form);
        }

        /// <summary>
        /// Port 993, StartTls and user tester are fixed; only the server and the password vary
        /// between tests.
        /// </summary>
        private static object Imap(string server, string password) => new { serverAddress = server, serverPort = 993, startTls = true, testUsername = "tester", testPassword = password };
    }
}
