/*
 * Runs the web API's account rules against the hosted API from WebApiHost, which xUnit builds once
 * per test class and shares among that class's tests; each test is marked to need Postgres. Tests
 * sign in through the host's helpers, call the account and admin endpoints, and rewrite rows in
 * the RefreshTokens table with raw SQL to make a token expired or long revoked. A second class
 * runs against a host subclass whose log-in limit is lowered, so only the rate limit is in play
 * there.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace MelveVia.Web.API.Tests
{
    // The rules the log-in jobs rest on: password rules, lockout, token expiry and revocation,
    // hub-only tokens, roles, and the log-in rate limit.
    public class AccountRuleTests : IClassFixture<WebApiHost>
    {
        /// <summary>
        /// The same instance serves every test in the class, which is why each test that adds a
        /// user gives it its own login.
        /// </summary>
        private readonly WebApiHost _host;

        public AccountRuleTests(WebApiHost host)
        {
            _host = host;
        }

        [PostgresFact]
        public async Task Passwords_need_twelve_characters_with_upper_and_lower_case_a_digit_and_a_symbol()
        {
            var admin = await _host.SignedIn();

            // "Sh0rt-pass" has ten characters, two under the minimum, though it has every required
            // character class; "NoSymbolPassw0rd" has sixteen characters but no symbol.
            var shortOne = await admin.PostAsJsonAsync("/api/AdminUser/insert-user", new { firstName = "Cy", lastName = "Po", username = "cy@example.com", password = "Sh0rt-pass", confirmPassword = "Sh0rt-pass" });
            var noSymbol = await admin.PostAsJsonAsync("/api/UserProfile/change-password", new { currentPassword = WebApiHost.AdminPassword, newPassword = "NoSymbolPassw0rd", confirmPassword = "NoSymbolPassw0rd" });
            var weak = await admin.PostAsJsonAsync("/api/UserProfile/check-password-strength", new { pwd = "abc" });
            var strong = await admin.PostAsJsonAsync("/api/UserProfile/check-password-strength", new { pwd = "Strong-Passw0rd" });

            Assert.Equal(HttpStatusCode.BadRequest, shortOne.StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, noSymbol.StatusCode);
            // The admin still logs in with the old password, so the refused change left it in
            // place.
            Assert.Equal(HttpStatusCode.OK, (await _host.LogIn(_host.CreateClient(), WebApiHost.AdminLogin, WebApiHost.AdminPassword)).StatusCode);
            // The strength check returns an integer score, and only the ordering of the two scores
            // is asserted.
            Assert.True(await weak.Content.ReadFromJsonAsync<int>() < await strong.Content.ReadFromJsonAsync<int>());
        }

        [PostgresFact]
        public async Task Five_wrong_passwords_lock_the_account_so_the_right_one_is_refused()
        {
            await AddUser("dee@example.com", "Dee-Passw0rd-12");
            var client = _host.CreateClient();

            // Five failed attempts in a row; each one is refused on its own.
            for (var i = 0; i < 5; i++)
            {
                Assert.Equal(HttpStatusCode.Unauthorized, (await _host.LogIn(client, "dee@example.com", "Wrong-Passw0rd-" + i)).StatusCode);
            }

            // The correct password is refused on the sixth attempt, which shows the account is now
            // locked.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.LogIn(client, "dee@example.com", "Dee-Passw0rd-12")).StatusCode);
        }

        [PostgresFact]
        public async Task A_user_the_administrator_locks_can_neither_log_in_nor_refresh()
        {
            var admin = await _host.SignedIn();
            var id = await AddUser("eve@example.com", "Eve-Passw0rd-12");
            // The refresh cookie is issued before the lock, so the later refresh tests a token
            // that was valid when it was given out.
            var cookie = WebApiHost.RefreshCookie(await _host.LogIn(_host.CreateClient(), "eve@example.com", "Eve-Passw0rd-12"));

            var locked = await admin.PostAsJsonAsync("/api/AdminUser/lock-unlock-user", new { userId = id, enableLockout = true });

            Assert.True(await locked.Content.ReadFromJsonAsync<bool>());
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.LogIn(_host.CreateClient(), "eve@example.com", "Eve-Passw0rd-12")).StatusCode);
            var refresh = new HttpRequestMessage(HttpMethod.Post, "/api/Account/refresh-token");
            refresh.Headers.Add("Cookie", "refreshToken=" + cookie);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.CreateClient().SendAsync(refresh)).StatusCode);
        }

        [PostgresFact]
        public async Task Expired_tokens_are_refused()
        {
            var provider = _host.Services.GetRequiredKeyedService<IJwtSecretProvider>(AppMetadataType.WebAPI);
            // The token uses the API's own issuer, audience, key id and secret, so it differs from
            // a valid token only in its lifetime, which runs from ten minutes ago to one minute
            // ago.
            var expired = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(provider.GetIssuer(), provider.GetAudience(),
                [new Claim(ClaimTypes.NameIdentifier, Guid.NewGuid().ToString())], DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow.AddMinutes(-1),
                new SigningCredentials(new SymmetricSecurityKey(provider.GetSecretKey()) { KeyId = provider.GetKeyId() }, SecurityAlgorithms.HmacSha256)));
            var client = _host.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", expired);
            var cookie = WebApiHost.RefreshCookie(await _host.LogIn(_host.CreateClient(), WebApiHost.AdminLogin, WebApiHost.AdminPassword));
            // The cookie value is URL-encoded, so it is unescaped to match the stored token, and
            // that row's expiry is moved a minute into the past.
            _host.Execute($"UPDATE \"RefreshTokens\" SET \"Expires\" = now() - interval '1 minute' WHERE \"Token\" = '{Uri.UnescapeDataString(cookie)}'");
            var refresh = new HttpRequestMessage(HttpMethod.Post, "/api/Account/refresh-token");
            refresh.Headers.Add("Cookie", "refreshToken=" + cookie);

            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/UserInfo")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.CreateClient().SendAsync(refresh)).StatusCode);
        }

        [PostgresFact]
        public async Task A_rotated_refresh_token_still_refreshes_at_once_but_not_days_later()
        {
            var cookie = WebApiHost.RefreshCookie(await _host.LogIn(_host.CreateClient(), WebApiHost.AdminLogin, WebApiHost.AdminPassword));

            // The first refresh rotates the token. The second presents the same old cookie right
            // away and is still accepted. Once the row's revocation is backdated two days, the
            // same cookie is refused.
            var rotated = await Refresh(cookie);
            var racing = await Refresh(cookie);
            _host.Execute($"UPDATE \"RefreshTokens\" SET \"Revoked\" = now() - interval '2 days' WHERE \"Token\" = '{Uri.UnescapeDataString(cookie)}'");
            var replayed = await Refresh(cookie);

            Assert.Equal(HttpStatusCode.OK, rotated.StatusCode);
            Assert.Equal(HttpStatusCode.OK, racing.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, replayed.StatusCode);
        }

        [PostgresFact]
        public async Task Hub_tokens_open_no_api_action()
        {
            var admin = await _host.SignedIn();
            // The hub-token endpoint returns JSON whose accessToken holds the token under test.
            var hubToken = (await (await admin.PostAsync("/api/Account/hub-token", null)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("accessToken").GetString();
            var client = _host.CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", hubToken);

            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/UserInfo")).StatusCode);
        }

        [PostgresFact]
        public async Task A_customer_user_may_not_manage_users()
        {
            await AddUser("fay@example.com", "Fay-Passw0rd-12");
            var client = await _host.SignedIn("fay@example.com", "Fay-Passw0rd-12");

            // A 403 rather than a 401: the user is signed in but lacks the administrator role.
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/AdminUser/get-users")).StatusCode);
        }

        /// <summary>
        /// Each call uses a new client and sets the Cookie header by hand, so only the given
        /// refresh token is sent.
        /// </summary>
        private async Task<HttpResponseMessage> Refresh(string cookie)
        {
            var refresh = new HttpRequestMessage(HttpMethod.Post, "/api/Account/refresh-token");
            refresh.Headers.Add("Cookie", "refreshToken=" + cookie);
            return await _host.CreateClient().SendAsync(refresh);
        }

        /// <summary>
        /// The insert endpoint only reports success as a bool, so the new user's id is read
        /// straight from AspNetUsers. That id is what the lock endpoint takes.
        /// </summary>
        private async Task<string> AddUser(string login, string password)
        {
            var admin = await _host.SignedIn();
            var added = await admin.PostAsJsonAsync("/api/AdminUser/insert-user", new { firstName = "Test", lastName = "User", username = login, password, confirmPassword = password });
            Assert.True(await added.Content.ReadFromJsonAsync<bool>());
            return _host.Scalar<Guid>($"SELECT \"Id\" FROM \"AspNetUsers\" WHERE \"UserName\" = '{login}'").ToString();
        }
    }

    // The log-in rate limit: a few attempts a window from one address, then 429.
    public class LoginRateLimitTests : IClassFixture<LoginRateLimitTests.LimitedHost>
    {
        private readonly LimitedHost _host;

        public LoginRateLimitTests(LimitedHost host)
        {
            _host = host;
        }

        [PostgresFact]
        public async Task Log_ins_beyond_the_limit_get_429()
        {
            var client = _host.CreateClient();

            // With a limit of two, these two failed attempts use up the window.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.LogIn(client, "nobody@example.com", "Wrong-Passw0rd-1")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _host.LogIn(client, "nobody@example.com", "Wrong-Passw0rd-1")).StatusCode);
            // The third attempt carries the right credentials and still gets 429, so the limit
            // counts attempts, not failures.
            Assert.Equal(HttpStatusCode.TooManyRequests, (await _host.LogIn(client, WebApiHost.AdminLogin, WebApiHost.AdminPassword)).StatusCode);
        }

        public class LimitedHost : WebApiHost
        {
            /// <summary>
            /// Lowered to two so the limit is reached within three requests.
            /// </summary>
            protected override int LoginLimit => 2;
        }
    }
}
