/*
 * Drives the web API's Microsoft 365 connection endpoints over HTTP on a host that runs beside the
 * migration service, with sign-ins answered by a local authority server whose address the static
 * constructor puts into MICROSOFT_IDENTITY_EMULATOR_HOST before any test runs. Each test signs in,
 * creates its own connection through the Connection helper, calls the endpoint under test and
 * checks status codes and the settings stored. The callback test follows the whole
 * authorization-code path: it gets the link from the API, lets the authority redirect, calls the
 * callback and reads the token back through the engine's token provider. StateProtector and
 * Service reach into the host's container, either to decode a link's state or to act as the
 * migration service.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;
using MelveVia.Migrate.Migration.Microsoft;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using ObbeNo.Domain.ConfigurationManagment;
using Stubs.MicrosoftIdentity;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API with the migration service, over HTTP: Microsoft 365
    // connections (api/Microsoft365Connections and its online archive) and their Azure AD
    // applications and sign-ins, which MSAL asks of the sign-in stand-in of this machine
    // (MICROSOFT_IDENTITY_EMULATOR_HOST) and the service's PowerShell functions carry out.
    public class Microsoft365JobTests : IClassFixture<WebApiWithService>
    {
        /// <summary>
        /// One client id serves for the stored delegated credentials, the oauth2 link and the token
        /// key. Keeping it in one place makes all three agree.
        /// </summary>
        private const string DelegatedClientId = "0b5b4c1e-6a39-4b8e-9d6c-2a1f0f9e6d11";
        /// <summary>
        /// Static field initializers run before the static constructor body, so the server and its
        /// free port exist by the time its address goes into the environment. One server is shared
        /// by every test of the class.
        /// </summary>
        private static readonly LocalAuthorityServer Authority = new(WebApiWithService.FreePort());
        /// <summary>
        /// Every connection created by the tests uses these settings. Their domainName also becomes
        /// the tenant segment of the authorize path (checked in the link test), and their
        /// sharePointAdminUrl is the accepted form that the refusal case departs from.
        /// </summary>
        private static readonly object Settings = new { adminUsername = "admin@contoso.example", domainName = "contoso.example", testUsername = "test@contoso.example", sharePointAdminUrl = "https://contoso-admin.sharepoint.com" };

        private readonly WebApiWithService _host;

        /// <summary>
        /// The variable is process-wide and is set once, before any test of this class reaches the
        /// host, so the sign-in calls made inside the host pick it up.
        /// </summary>
        static Microsoft365JobTests() => Environment.SetEnvironmentVariable("MICROSOFT_IDENTITY_EMULATOR_HOST", Authority.Address);

        /// <summary>
        /// The fixture is shared by all tests of the class, so each test creates its own connection
        /// under its own name.
        /// </summary>
        public Microsoft365JobTests(WebApiWithService host) => _host = host;

        [PostgresFact]
        public async Task A_microsoft_365_destination_and_an_online_archive_are_created_and_a_wrong_sharepoint_url_refused()
        {
            var client = await _host.SignedIn();
            // The connection and the online archive are posted with identical settings, and both
            // are expected to be created.
            var created = await client.PostAsJsonAsync("/api/Microsoft365Connections", new { name = "Tenant", connectionType = 1, settings = Settings });
            var archive = await client.PostAsJsonAsync("/api/Microsoft365OnlineArchiveConnections", new { name = "Archive", connectionType = 1, settings = Settings });
            // This differs from Settings in its SharePoint admin URL, which points at the domain
            // itself rather than an admin host. It is expected to be refused with 400.
            var wrongUrl = await client.PostAsJsonAsync("/api/Microsoft365Connections", new { name = "Other", connectionType = 1, settings = new { adminUsername = "a@contoso.example", domainName = "contoso.example", testUsername = "t@contoso.example", sharePointAdminUrl = "https://contoso.example" } });
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.Equal(HttpStatusCode.Created, archive.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, wrongUrl.StatusCode);
            // The stored domainName is read back to confirm that the settings round-trip through
            // the API.
            Assert.Equal("contoso.example", (await client.GetFromJsonAsync<JsonElement>($"/api/Microsoft365Connections/{id}")).GetProperty("settings").GetProperty("domainName").GetString());
        }

        [PostgresFact]
        public async Task The_oauth2_link_asks_the_tenant_for_the_delegated_app_with_its_callback_and_state()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Link");

            // The endpoint answers with the plain text of the authorize URL. redirectBase decides
            // where the callback lives, which is checked below.
            var link = new Uri(await client.GetStringAsync($"/api/Microsoft365Connections/oauth2/{id}?microsoftGraphClientIdDelegated=0b5b4c1e-6a39-4b8e-9d6c-2a1f0f9e6d11&redirectBase=https://portal.example"));
            var query = HttpUtility.ParseQueryString(link.Query);
            // The state query value is a JSON string, so deserializing it removes the quoting.
            // Unprotecting it with the same purpose then yields a JSON object carrying
            // ConnectionId and RedirectBase.
            var state = JsonDocument.Parse(StateProtector().Unprotect(JsonSerializer.Deserialize<string>(query["state"]!)!)).RootElement;

            // The path carries the connection's domainName as the tenant, followed by the v2.0
            // authorize endpoint.
            Assert.Equal("/contoso.example/oauth2/v2.0/authorize", link.AbsolutePath);
            Assert.Equal("0b5b4c1e-6a39-4b8e-9d6c-2a1f0f9e6d11", query["client_id"]);
            Assert.Equal("code", query["response_type"]);
            Assert.Equal("https://portal.example/api/Microsoft365Connections/callback", query["redirect_uri"]);
            Assert.Contains("https://graph.microsoft.com/.default", query["scope"]);
            Assert.Equal(id, state.GetProperty("ConnectionId").GetInt32());
            Assert.Equal("https://portal.example", state.GetProperty("RedirectBase").GetString());
        }

        [PostgresFact]
        public async Task The_links_code_is_exchanged_at_the_callback_and_its_token_kept_for_the_batch_and_a_made_up_code_refused()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Callback");
            // The delegated client id and secret are stored before the link is requested, so the
            // callback's code exchange has credentials to use.
            await client.PostAsJsonAsync("/api/Microsoft365Connections/update-delegated-credentials", new { platformConnectionId = id, clientId = DelegatedClientId, clientSecret = "secret" });
            var source = await client.PostAsJsonAsync("/api/ImapConnections", new { name = "Mail", connectionType = 0, settings = new { serverAddress = "imap.example.com", serverPort = 993, startTls = true, testUsername = "t", testPassword = "p" } });
            var sourceId = (await source.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            // The project and batch give a configuration whose destination is this connection, and
            // that configuration is where the token is read back later.
            var project = await client.PostAsJsonAsync("/api/ConnectionsProject/create-project", new { name = "Tenant move", sourceConnectionId = sourceId, destinationConnectionId = id });
            var projectId = (await project.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("projectId").GetString();
            var batch = await client.PostAsJsonAsync("/api/ConnectionBatches/create-connection-batch", new { projectId, batchName = "Mail", sourceConnectionId = sourceId, destinationConnectionId = id, migrationItemsBatchType = 100 });
            var batchId = await batch.Content.ReadFromJsonAsync<Guid>();
            // The batch's database is dropped at the end of the test, so the test first waits
            // until the service logs that the database has been created.
            await Until(() => Task.FromResult(_host.Output.Contains($"The database of batch {batchId} is created")));

            // The link names Microsoft's host: a browser here opens its path at the stand-in, whose
            // sign-in redirects to the callback with a code and the state.
            var link = new Uri(await client.GetStringAsync($"/api/Microsoft365Connections/oauth2/{id}?microsoftGraphClientIdDelegated={DelegatedClientId}"));
            // Redirects are turned off, so the authority's redirect to the callback can be
            // captured from its Location header instead of being followed.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // The link's host is replaced by the local authority's address, and its path and query
            // are kept. For example, /contoso.example/oauth2/v2.0/authorize?client_id=… is sent to
            // the local server.
            var redirect = (await browser.GetAsync(Authority.Address + link.PathAndQuery)).Headers.Location!;
            // The callback is called with a client that has not signed in, so it has to work from
            // the code and state alone.
            var page = await _host.CreateClient().GetStringAsync(redirect.PathAndQuery);
            var state = Uri.EscapeDataString(HttpUtility.ParseQueryString(link.Query)["state"]!);
            // The genuine state from the link is reused here with a made-up code. The refusal
            // therefore comes from the code exchange, whose message is checked at the end.
            var refused = await _host.CreateClient().GetStringAsync($"/api/Microsoft365Connections/callback?code=made-up&state={state}");

            // Read back where the engine reads the delegated token of the batch's destination.
            var configuration = ConfigurationUtils.DeserializeConfiguration(_host.Scalar<string>($"SELECT Configuration FROM Configurations WHERE Id = '{batchId}'"), batchId, false);
            // The key is built from the same scope, client id, secret, tenant and environment that
            // the callback exchange used, so it addresses the token stored for the destination.
            var key = new ObtainGraphAccessTokenParametersDelegated
            {
                Scope = MicrosoftAuthenticationManager.MicrosoftGraphScope(AzureEnvironment.Default), ClientId = DelegatedClientId, ClientSecret = "secret", Tenant = "contoso.example", Environment = AzureEnvironment.Default
            }.BuildKey();
            var token = new MicrosoftGraphTokenProvider(new RepositoryFactoryPostgre()).GetToken(configuration, PlatformType.Destination, key);
            // Pooled connections are cleared first so that none of them is left pointing at the
            // database being dropped. WITH (FORCE) ends any other sessions on it.
            NpgsqlConnection.ClearAllPools();
            _host.Execute($"DROP DATABASE \"{batchId}\" WITH (FORCE)");

            Assert.Contains("validation completed successfully.", page);
            // Three dot-separated parts give the header.payload.signature shape of a JWT.
            Assert.Equal(3, token.AccessToken.Split('.').Length);
            Assert.NotEmpty(token.RefreshToken);
            Assert.Equal("https://graph.microsoft.com/.default", token.Scope);
            Assert.Contains("validation failed.The authorization code was not issued to this client", refused);
        }

        [PostgresFact]
        public async Task A_callback_with_a_state_the_link_did_not_make_is_refused()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Made-up state");
            // This state is plain JSON that never went through the data protector. The callback is
            // expected to reject it with the invalid-link page.
            var state = Uri.EscapeDataString(JsonSerializer.Serialize(new { ConnectionId = id, UserId = Guid.NewGuid(), RedirectBase = "https://portal.example" }));

            var page = await _host.CreateClient().GetStringAsync($"/api/Microsoft365Connections/callback?code=made-up&state={state}");

            Assert.Contains("The sign-in link is invalid or has expired.", page);
        }

        [PostgresFact]
        public async Task A_device_code_sign_in_gives_its_graph_token_once_confirmed_and_the_delegated_app_is_started_with_it()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Device");

            // Device-code sign-in starts without a connection id. The response carries the
            // device_code, user_code and urlDeviceFlow used below.
            var started = await client.GetFromJsonAsync<JsonElement>("/api/Microsoft365Connections/generate-user-code-and-device-token?azureEnvironment=0");
            var tokenRoute = $"/api/Microsoft365Connections/generate-graph-token/{id}?azureEnvironment=0&isImport=false&deviceCode={Uri.EscapeDataString(started.GetProperty("device_code").GetString()!)}";
            // Before the user confirms, the token route is expected to answer 202 Accepted.
            var pending = await client.GetAsync(tokenRoute);
            // The user enters the code at the stand-in's verification page.
            using var browser = new HttpClient();
            // Posts the user code as a form to the verification URL, as a user would.
            var confirmed = await browser.PostAsync(started.GetProperty("urlDeviceFlow").GetString(), new FormUrlEncodedContent(new Dictionary<string, string> { ["user_code"] = started.GetProperty("user_code").GetString()! }));
            HttpResponseMessage token = null!;
            // Polls until the status stops being 202. The last response is kept in token for the
            // assertions.
            await Until(async () => (token = await client.GetAsync(tokenRoute)).StatusCode != HttpStatusCode.Accepted);
            // Creating the delegated app comes after the Graph token has been obtained. Its value
            // is only checked to parse as a GUID.
            var app = await client.PostAsJsonAsync("/api/Microsoft365Connections/create-ad-delegated-app", new { platformConnectionId = id, azureEnvironment = 0, redirectBase = "https://portal.example" });

            Assert.Equal(HttpStatusCode.Accepted, pending.StatusCode);
            Assert.Equal(HttpStatusCode.OK, confirmed.StatusCode);
            Assert.Equal(HttpStatusCode.OK, token.StatusCode);
            Assert.Equal(3, (await token.Content.ReadAsStringAsync()).Split('.').Length);
            Assert.Equal(HttpStatusCode.OK, app.StatusCode);
            Assert.True(Guid.TryParse((await app.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("value").GetString(), out _));
        }

        [PostgresFact]
        public async Task Delegated_credentials_are_written_into_the_connection()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Delegated");

            // The secret itself is never returned: the read-back shows only its name listed in
            // setSecrets.
            var updated = await client.PostAsJsonAsync("/api/Microsoft365Connections/update-delegated-credentials", new { platformConnectionId = id, clientId = "5c7d0e4a-9b1f-4f3e-8a2d-6e0c1b2a3f44", clientSecret = "secret" });
            var connection = await client.GetFromJsonAsync<JsonElement>($"/api/Microsoft365Connections/{id}");

            Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
            Assert.Equal("5c7d0e4a-9b1f-4f3e-8a2d-6e0c1b2a3f44", connection.GetProperty("settings").GetProperty("delegatedPermissionsClientId").GetString());
            Assert.Contains("delegatedPermissionsClientSecret", connection.GetProperty("setSecrets").EnumerateArray().Select(s => s.GetString()));
        }

        [PostgresFact]
        public async Task A_stopped_app_registration_writes_the_apps_id_and_certificate_into_the_connection()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Registered");
            var service = Service();
            // The app's result is serialized to a JSON string and nested as output.value.value.
            // The callback has to parse this inner JSON to pick out ClientId and CertificatePath.
            var appResult = JsonSerializer.Serialize(new { ClientId = "7e1f2a3b-4c5d-4e6f-8a9b-0c1d2e3f4a5b", CertificatePath = "/certificates/contoso.pfx", CertificatePassword = "pfx-password", ScriptResult = true });

            // The web API is called as the migration service, reporting the end of the
            // application-permission registration. The test expects the web API to copy ClientId
            // into applicationPermissionsClientId and CertificatePath into pfxCertificatePath.
            var stopped = await service.PostAsJsonAsync("/api/Command/stoppowershellfunction", new
            {
                id = "task-1",
                platformConnectionId = id,
                context = new { function = "CreateAppRegistrationInternal" },
                contextParameters = new { IsDelegated = false },
                output = new { status = new { success = true }, value = new { value = appResult } }
            });
            var settings = (await client.GetFromJsonAsync<JsonElement>($"/api/Microsoft365Connections/{id}")).GetProperty("settings");

            Assert.Equal(HttpStatusCode.OK, stopped.StatusCode);
            Assert.Equal("7e1f2a3b-4c5d-4e6f-8a9b-0c1d2e3f4a5b", settings.GetProperty("applicationPermissionsClientId").GetString());
            Assert.Equal("/certificates/contoso.pfx", settings.GetProperty("pfxCertificatePath").GetString());
        }

        [PostgresFact]
        public async Task Creating_the_app_starts_its_powershell_function_on_the_service()
        {
            var client = await _host.SignedIn();
            var id = await Connection(client, "Create");

            // The Graph token is passed in directly, so no device-code sign-in is needed. The
            // response value is only checked to parse as a GUID.
            var started = await client.PostAsJsonAsync("/api/Microsoft365Connections/create-ad-app", new { platformConnectionId = id, azureEnvironment = 0, domain = "contoso.example", graphToken = "graph-token" });

            Assert.Equal(HttpStatusCode.OK, started.StatusCode);
            Assert.True(Guid.TryParse((await started.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("value").GetString(), out _));
        }

        private static async Task<int> Connection(HttpClient client, string name)
        {
            var created = await client.PostAsJsonAsync("/api/Microsoft365Connections", new { name, connectionType = 1, settings = Settings });
            // Throws on any status that is not a success, so a setup failure stops the test here
            // instead of in a later assertion.
            created.EnsureSuccessStatusCode();
            return (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
        }

        private static async Task Until(Func<Task<bool>> condition)
        {
            // Allows 60 seconds, polling every 100 ms. The condition is tested before the
            // deadline, so a condition that becomes true on the last poll still passes.
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out.");
                await Task.Delay(100);
            }
        }

        // What the links protect their state with.
        private IDataProtector StateProtector() => _host.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector(nameof(MelveVia.Web.API.Models.MicrosoftAdDelegatedOAuth2StateModel));

        // A client that calls back as the migration service does, with its own token.
        private HttpClient Service()
        {
            // The Auth-keyed secret is the one the service's own tokens are signed with, not the
            // web API's key.
            var secret = _host.Services.GetRequiredKeyedService<MelveVia.Grpc.Common.Interfaces.IJwtSecretProvider>(MelveVia.Grpc.Common.Models.Enums.AppMetadataType.Auth);
            // A default ServiceAuthConfig is used, so the token carries whatever defaults the
            // provider applies.
            var token = new MelveVia.Grpc.Clients.Utils.ServiceJwtProvider(Microsoft.Extensions.Options.Options.Create(new MelveVia.Grpc.Common.Configs.ServiceAuthConfig()), secret).GetToken();
            var service = _host.CreateClient();
            service.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            return service;
        }
    }
}
