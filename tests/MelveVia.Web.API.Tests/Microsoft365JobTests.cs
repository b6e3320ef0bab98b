using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API, over HTTP: Microsoft 365 connections
    // (api/Microsoft365Connections and its online archive), whose Azure AD actions reach the Azure
    // AD stand-in: this host has no tenant, so the sign-in callback reports the refusal.
    public class Microsoft365JobTests : IClassFixture<WebApiHost>
    {
        private readonly WebApiHost _host;

        public Microsoft365JobTests(WebApiHost host) => _host = host;

        [PostgresFact]
        public async Task A_microsoft_365_destination_is_created_and_its_delegated_sign_in_is_refused_without_a_tenant()
        {
            var client = await _host.SignedIn();
            var settings = new { adminUsername = "admin@contoso.example", domainName = "contoso.example", testUsername = "test@contoso.example", sharePointAdminUrl = "https://contoso-admin.sharepoint.com" };

            var created = await client.PostAsJsonAsync("/api/Microsoft365Connections", new { name = "Tenant", connectionType = 1, settings });
            var archive = await client.PostAsJsonAsync("/api/Microsoft365OnlineArchiveConnections", new { name = "Archive", connectionType = 1, settings });
            var wrongUrl = await client.PostAsJsonAsync("/api/Microsoft365Connections", new { name = "Other", connectionType = 1, settings = new { settings.adminUsername, settings.domainName, settings.testUsername, sharePointAdminUrl = "https://contoso.example" } });
            var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetInt32();
            var state = Uri.EscapeDataString(JsonSerializer.Serialize(new { ConnectionId = id, UserId = Guid.NewGuid(), RedirectBase = "http://localhost" }));
            var callback = await _host.CreateClient().GetStringAsync($"/api/Microsoft365Connections/callback?code=abc&state={state}");

            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            Assert.Equal(HttpStatusCode.Created, archive.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, wrongUrl.StatusCode);
            Assert.Equal("contoso.example", (await client.GetFromJsonAsync<JsonElement>($"/api/Microsoft365Connections/{id}")).GetProperty("settings").GetProperty("domainName").GetString());
            Assert.Contains("validation failed.No Azure AD tenant", callback);
        }
    }
}
