/*
 * Runs each account, administration and system endpoint of the web API over HTTP against the one
 * WebApiHost that xUnit shares across this class, so every test works on the same database and the
 * same seeded administrator. Tests that add users each use their own user name, so they can run in
 * any order without colliding. Requests that carry a refresh token go through Post, which sends
 * the token as an explicit Cookie header instead of relying on a client's own cookies.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // One test a job of the started web API, over HTTP: log in, refresh, hub token, revoke, reset
    // password (api/Account); portal users and the audit log (api/AdminUser, api/AdminAudit); own
    // info, profile and password (api/UserInfo, api/UserProfile); product settings and help links
    // (api/System).
    public class WebApiJobTests : IClassFixture<WebApiHost>
    {
        private readonly WebApiHost _host;

        /// <summary>
        /// xUnit passes the class fixture in here; it is built once before the first test and
        /// disposed after the last.
        /// </summary>
        public WebApiJobTests(WebApiHost host)
        {
            _host = host;
        }

        [PostgresFact]
        public async Task Log_in_gives_a_token_that_the_api_accepts_and_a_wrong_password_is_refused()
        {
            var client = _host.CreateClient();
            // A wrong password for an existing login must give 401, not a success with an empty
            // token.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.LogIn(client, WebApiHost.AdminLogin, "Wrong-Passw0rd-1")).StatusCode);

            var signedIn = await _host.SignedIn();
            var info = await signedIn.GetFromJsonAsync<JsonElement>("/api/UserInfo");
            Assert.Equal(WebApiHost.AdminLogin, info.GetProperty("login").GetString());
            Assert.Equal("SystemAdmin", info.GetProperty("role").GetString());
            // The seeded administrator is First Admin, so the initials are the first letters of
            // the first and last names: "F" + "A" = "FA".
            Assert.Equal("FA", info.GetProperty("initials").GetString());
        }

        [PostgresFact]
        public async Task Refresh_rotates_the_cookie_and_gives_a_new_access_token()
        {
            var client = _host.CreateClient();
            var cookie = WebApiHost.RefreshCookie(await _host.LogIn(client, WebApiHost.AdminLogin, WebApiHost.AdminPassword));

            // The cookie taken from the log-in response is sent back by hand, so the server sees
            // exactly the token under test.
            var refreshed = await Post(client, "/api/Account/refresh-token", cookie);

            Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
            // The server must rotate the token, so the cookie it sets on refresh has to differ
            // from the one it was given.
            Assert.NotEqual(cookie, WebApiHost.RefreshCookie(refreshed));
            Assert.False(string.IsNullOrEmpty((await refreshed.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString()));
        }

        [PostgresFact]
        public async Task Hub_token_is_issued_to_a_signed_in_user_and_lasts_a_minute()
        {
            var client = await _host.SignedIn();

            var response = await client.PostAsync("/api/Account/hub-token", null);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = await response.Content.ReadFromJsonAsync<JsonElement>();
            // Any value from 50 to 60 seconds passes, so the check does not depend on an exact
            // count.
            Assert.InRange(body.GetProperty("expiresIn").GetInt32(), 50, 60);
        }

        [PostgresFact]
        public async Task Revoked_refresh_token_no_longer_refreshes()
        {
            var client = await _host.SignedIn();
            // The cookie comes from a second log-in on its own client, so revoking it leaves the
            // signed-in client's token untouched.
            var cookie = WebApiHost.RefreshCookie(await _host.LogIn(_host.CreateClient(), WebApiHost.AdminLogin, WebApiHost.AdminPassword));

            Assert.Equal(HttpStatusCode.OK, (await Post(client, "/api/Account/revoke-token", cookie)).StatusCode);

            // Fresh clients hold no cookies, so only the revoked token reaches refresh-token and
            // check-refresh-token.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Post(_host.CreateClient(), "/api/Account/refresh-token", cookie)).StatusCode);
            Assert.False(await (await Post(_host.CreateClient(), "/api/Account/check-refresh-token", cookie)).Content.ReadFromJsonAsync<bool>());
        }

        [PostgresFact]
        public async Task A_user_with_an_old_password_hash_logs_in_once_resets_the_password_then_logs_in()
        {
            var salt = RandomNumberGenerator.GetBytes(24);
            // Builds a hash in the old format "iterations:salt:hash": PBKDF2 with SHA-1, 1000
            // iterations and 24-byte salt and output.
            var hash = Rfc2898DeriveBytes.Pbkdf2("Legacy-Pass-1", salt, 1000, HashAlgorithmName.SHA1, 24);
            var admin = await _host.SignedIn();
            await admin.PostAsJsonAsync("/api/AdminUser/insert-user", new { firstName = "Old", lastName = "Hash", username = "legacy@example.com", password = "Legacy-Passw0rd-1", confirmPassword = "Legacy-Passw0rd-1" });
            // This overwrites the hash that insert-user stored. Only "Legacy-Pass-1" now matches,
            // through the old format, and the password given at insert no longer works.
            _host.Execute($"UPDATE \"AspNetUsers\" SET \"PasswordHash\" = '1000:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(hash)}' WHERE \"UserName\" = 'legacy@example.com'");
            var client = _host.CreateClient();

            var first = await (await _host.LogIn(client, "legacy@example.com", "Legacy-Pass-1")).Content.ReadFromJsonAsync<JsonElement>();
            // Log-in with an old-format hash must report that a reset is needed; the test does not
            // check the status code here.
            Assert.True(first.GetProperty("passwordResetRequired").GetBoolean());
            // The reset is made without a bearer token, proving the old password alone authorizes
            // it.
            var reset = await client.PostAsJsonAsync("/api/Account/reset-password", new { userName = "legacy@example.com", currentPassword = "Legacy-Pass-1", newPassword = "Brand-New-Pass-1" });

            Assert.Equal(HttpStatusCode.OK, reset.StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _host.LogIn(client, "legacy@example.com", "Brand-New-Pass-1")).StatusCode);
        }

        [PostgresFact]
        public async Task Administrator_adds_a_user_who_can_log_in_and_the_audit_log_shows_it()
        {
            var admin = await _host.SignedIn();

            var inserted = await admin.PostAsJsonAsync("/api/AdminUser/insert-user", new { firstName = "Ann", lastName = "Lee", username = "ann@example.com", password = "Ann-Passw0rd-12", confirmPassword = "Ann-Passw0rd-12" });

            Assert.True(await inserted.Content.ReadFromJsonAsync<bool>());
            var users = await admin.GetFromJsonAsync<JsonElement>("/api/AdminUser/get-users");
            Assert.Contains(users.GetProperty("items").EnumerateArray(), u => u.GetProperty("username").GetString() == "ann@example.com");
            Assert.Equal(HttpStatusCode.OK, (await _host.LogIn(_host.CreateClient(), "ann@example.com", "Ann-Passw0rd-12")).StatusCode);
            // The window runs from one day before to one day after the current UTC date, so the
            // entry just written falls inside it whatever the time of day.
            var audit = await admin.GetFromJsonAsync<JsonElement>($"/api/AdminAudit/get-audit-data?DisplayStart=0&DisplayLength=50&DateFrom={DateTime.UtcNow.AddDays(-1):yyyy-MM-dd}&DateTo={DateTime.UtcNow.AddDays(1):yyyy-MM-dd}");
            // The audit message is compared as the stored key, not as translated text.
            Assert.Contains(audit.GetProperty("items").EnumerateArray(), a => a.GetProperty("message").GetString() == "Audit_User_Added_Info");
        }

        [PostgresFact]
        public async Task User_edits_the_profile_and_changes_the_password()
        {
            var admin = await _host.SignedIn();
            await admin.PostAsJsonAsync("/api/AdminUser/insert-user", new { firstName = "Bo", lastName = "Ng", username = "bo@example.com", password = "Bo-Passw0rd-123", confirmPassword = "Bo-Passw0rd-123" });
            var client = await _host.SignedIn("bo@example.com", "Bo-Passw0rd-123");

            // Setting the login to the administrator's, which another account already holds, must
            // be refused with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/UserProfile/update-profile", new { firstName = "Bob", lastName = "Ng", login = WebApiHost.AdminLogin, phone = "555" })).StatusCode);
            // The same request that keeps the user's own login succeeds and saves the new first
            // name.
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/UserProfile/update-profile", new { firstName = "Bob", lastName = "Ng", login = "bo@example.com", phone = "555" })).StatusCode);
            var profile = await client.GetFromJsonAsync<JsonElement>("/api/UserProfile/get-profile");
            Assert.Equal("Bob", profile.GetProperty("firstName").GetString());
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/UserProfile/change-password", new { currentPassword = "Bo-Passw0rd-123", newPassword = "Bo-NewPassw0rd-9", confirmPassword = "Bo-NewPassw0rd-9" })).StatusCode);

            // Only the new password is tried; success shows the change reached the stored hash.
            Assert.Equal(HttpStatusCode.OK, (await _host.LogIn(_host.CreateClient(), "bo@example.com", "Bo-NewPassw0rd-9")).StatusCode);
        }

        [PostgresFact]
        public async Task Product_settings_and_help_links_are_served_without_log_in()
        {
            var client = _host.CreateClient();

            var settings = await client.GetFromJsonAsync<JsonElement>("/api/System/product-settings");
            var links = await client.GetFromJsonAsync<JsonElement>("/api/System/help-links");

            Assert.EndsWith(AppRoutes.Hubs, settings.GetProperty("hubUrlSignalR").GetString());
            // Expects the default base URL of a newly constructed SystemSettings.
            Assert.Equal(new Settings.SystemSettings().DefaultKbBaseUrl, links.GetProperty("baseUrl").GetString());
        }

        private static Task<HttpResponseMessage> Post(HttpClient client, string path, string refreshCookie)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path);
            // The refresh token travels only in this header. The request is built anew for each
            // call because a request message can be sent only once.
            request.Headers.Add("Cookie", "refreshToken=" + refreshCookie);
            return client.SendAsync(request);
        }
    }
}
