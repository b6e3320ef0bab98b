// Stands in for the Microsoft identity platform (Azure AD's sign-in service, login.microsoftonline.com and the
// national clouds' sign-in hosts), which is not rebuilt: a plain server on a loopback port that answers what MSAL
// asks of an authority for the authorization code and the device code sign-ins, and no more. Whoever signs in is
// signed in: its authorize endpoint redirects at once with a code of its own, and a device code is pending until
// its user code is confirmed at the server's verification page (/devicelogin). Its tokens are its own: unsigned,
// JWT-shaped so that MSAL reads the account from them, each with a refresh token. A code it did not issue is
// refused (invalid_grant). ObbeNo's AzureAdService sends MSAL's requests here while MICROSOFT_IDENTITY_EMULATOR_HOST
// names the server's address.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;
using Stubs.GoogleApis;

namespace Stubs.MicrosoftIdentity;

/// <summary>Answers MSAL's requests to an authority over HTTP on a loopback port, until disposed.</summary>
public sealed class LocalAuthorityServer : IDisposable
{
    private readonly HttpListener _listener = new();

    // The codes the authorize endpoint issued, until redeemed.
    private readonly ConcurrentDictionary<string, SignIn> _codes = new();

    // The device codes started, by device code, until redeemed.
    private readonly ConcurrentDictionary<string, SignIn> _devices = new();

    public LocalAuthorityServer(int port)
    {
        Address = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Address + "/");
        _listener.Start();
        _ = Task.Run(() => LocalApiServer.Serve(_listener, Answer));
    }

    public string Address { get; }

    private async Task Answer(HttpListenerContext context)
    {
        var form = HttpUtility.ParseQueryString(context.Request.Url!.Query);
        form.Add(HttpUtility.ParseQueryString(await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
        var response = context.Response;
        switch (context.Request.Url.AbsolutePath.Trim('/').Split('/'))
        {
            case ["common", "discovery", "instance"]:
                var endpoint = new Uri(form["authorization_endpoint"]!);
                var host = endpoint.Host;
                Json(response, 200, new
                {
                    tenant_discovery_endpoint = $"https://{host}/{endpoint.Segments[1]}v2.0/.well-known/openid-configuration",
                    metadata = new[] { new { preferred_network = host, preferred_cache = host, aliases = new[] { host } } }
                });
                break;
            case [var tenant, "oauth2", "v2.0", "authorize"] when form["redirect_uri"] is { } redirectUri:
                var code = NewId();
                _codes[code] = new SignIn(form["client_id"], tenant, form["login_hint"] ?? $"user@{tenant}", redirectUri);
                response.Redirect($"{redirectUri}{(redirectUri.Contains('?') ? '&' : '?')}code={code}&state={Uri.EscapeDataString(form["state"] ?? string.Empty)}");
                break;
            case [var tenant, "oauth2", "v2.0", "devicecode"]:
                var deviceCode = NewId();
                var userCode = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZ23456789", 9);
                _devices[deviceCode] = new SignIn(form["client_id"], tenant, null, userCode);
                Json(response, 200, new
                {
                    device_code = deviceCode,
                    user_code = userCode,
                    verification_uri = Address + "/devicelogin",
                    expires_in = 900,
                    interval = 1,
                    message = $"To sign in, open {Address}/devicelogin and enter the code {userCode}."
                });
                break;
            case [_, "oauth2", "v2.0", "token"]:
                Token(response, form);
                break;
            case ["devicelogin"] when form["user_code"] is { } entered:
                var signIn = _devices.Values.FirstOrDefault(d => d.Code == entered && d.User == null);
                if (signIn != null)
                {
                    signIn.User = form["login"] is { Length: > 0 } login ? login : $"user@{signIn.Tenant}";
                }
                Html(response, signIn != null ? 200 : 400, signIn != null ? "You are signed in: you may close this window." : "The code is unknown or has been used.");
                break;
            case ["devicelogin"]:
                Html(response, 200, "<form method=\"post\">Code: <input name=\"user_code\"> Sign in as: <input name=\"login\"> <button>Next</button></form>");
                break;
            default:
                Json(response, 404, new { error = "invalid_request", error_description = $"{context.Request.Url.AbsolutePath} is not served here." });
                break;
        }
        response.Close();
    }

    private void Token(HttpListenerResponse response, NameValueCollection form)
    {
        SignIn? signIn;
        switch (form["grant_type"])
        {
            case "authorization_code":
                if (!_codes.TryRemove(form["code"] ?? string.Empty, out signIn) || signIn.ClientId != form["client_id"] || signIn.Code != form["redirect_uri"])
                {
                    Json(response, 400, new { error = "invalid_grant", error_description = "The authorization code was not issued to this client and redirect URI, or it has been redeemed." });
                    return;
                }
                break;
            case "device_code" or "urn:ietf:params:oauth:grant-type:device_code":
                if (!_devices.TryGetValue(form["device_code"] ?? string.Empty, out signIn) || signIn.ClientId != form["client_id"])
                {
                    Json(response, 400, new { error = "invalid_grant", error_description = "The device code was not issued to this client, or it has been redeemed." });
                    return;
                }
                if (signIn.User == null)
                {
                    Json(response, 400, new { error = "authorization_pending", error_description = "The user has not yet entered the code at the verification page." });
                    return;
                }
                _devices.TryRemove(form["device_code"]!, out _);
                break;
            default:
                Json(response, 400, new { error = "unsupported_grant_type", error_description = $"The grant type '{form["grant_type"]}' is not served here." });
                return;
        }

        var scopes = (form["scope"] ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).Except(["openid", "profile", "offline_access"]).ToArray();
        string tenantId = NameId(signIn.Tenant), userId = NameId(signIn.User!), issuer = $"{Address}/{tenantId}/v2.0";
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Json(response, 200, new
        {
            token_type = "Bearer",
            scope = string.Join(" ", scopes),
            expires_in = 3600,
            ext_expires_in = 3600,
            access_token = Jwt(new { iss = issuer, aud = scopes.FirstOrDefault() is { } scope ? scope[..Math.Max(0, scope.LastIndexOf('/'))] : null, appid = signIn.ClientId, tid = tenantId, oid = userId, upn = signIn.User, scp = string.Join(" ", scopes), iat = now, exp = now + 3600 }),
            refresh_token = NewId(),
            id_token = Jwt(new { ver = "2.0", iss = issuer, aud = signIn.ClientId, tid = tenantId, oid = userId, sub = userId, preferred_username = signIn.User, name = signIn.User, iat = now, exp = now + 3600 }),
            client_info = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { uid = userId, utid = tenantId }))
        });
    }

    private static string Jwt(object claims) =>
        $"{Base64Url.EncodeToString("{\"alg\":\"none\",\"typ\":\"JWT\"}"u8)}.{Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(claims))}.";

    private static string NewId() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));

    // The same id for the same tenant or user name at every sign-in.
    private static string NameId(string name) => new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name.ToLowerInvariant()))).ToString();

    private static void Json(HttpListenerResponse response, int status, object body) => Write(response, status, "application/json", JsonSerializer.SerializeToUtf8Bytes(body));

    private static void Html(HttpListenerResponse response, int status, string body) =>
        Write(response, status, "text/html", Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><body>{body}</body></html>"));

    private static void Write(HttpListenerResponse response, int status, string contentType, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = contentType + "; charset=utf-8";
        response.OutputStream.Write(body);
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
    }

    // A sign-in: the client it is for, the tenant, the user (none while a device code is pending) and the
    // redirect URI of an authorization code, or a device code's user code.
    private sealed record SignIn(string? ClientId, string Tenant, string? User, string Code)
    {
        public string? User { get; set; } = User;
    }
}
