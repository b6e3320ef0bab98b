using System.Net;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

public partial class AuthenticatedService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    ///     The email address that was set as the Exchange impersonation user for an active EWS operation, or <c>null</c> when
    ///     no impersonation has been applied yet. Useful for diagnostics and for callers that need to confirm which identity an
    ///     in-flight request is dispatched as.
    /// </summary>
    public string ImpersonationEmail => ExchangeImpersonation?.PrimarySmtpAddress;

    /// <summary>
    ///     Configures <see cref="Independentsoft.Exchange.Service.ExchangeImpersonation" /> so the next EWS call is dispatched
    ///     as the supplied target user (source for export, target for import). When the <c>AnchorMailbox</c> feature flag is
    ///     on, also re-points the <c>X-AnchorMailbox</c> header at that user so the request is routed directly to the target
    ///     mailbox server instead of the default/admin backend.
    /// </summary>
    public void ApplyImpersonation(string userId, string userEmail, UserType? userType = default)
    {
        var useModernAuth = _authenticationConfiguration.UseModernAuthentication;
        // Only shared mailboxes and meeting rooms count as resource mailboxes; a null userType
        // counts as a normal user.
        var isResourceMailbox = userType.HasValue && userType.Value is UserType.sharedmailbox or UserType.meetingroom;

        // Without modern authentication, resource mailboxes get no impersonation, and any
        // impersonation or anchor header already set is cleared.
        if (!useModernAuth && isResourceMailbox)
        {
            ExchangeImpersonation = null;
            Headers.Remove("X-AnchorMailbox");
            return;
        }

        // With modern authentication, resource mailboxes are accessed as the admin account instead
        // of the mailbox's own address.
        var exchangeUser = useModernAuth && isResourceMailbox ? _authenticationConfiguration.AdminEmail : userEmail;

        Logger.Trace("Setting impersonation user email address {UserEmail}", exchangeUser);

        ExchangeImpersonation = new Independentsoft.Exchange.Identity(exchangeUser);

        if (!_authenticationConfiguration.AnchorMailbox)
        {
            return;
        }

        // The header is overwritten rather than added again, so repeated calls switch the routing
        // target without a duplicate-key error.
        if (Headers.ContainsKey("X-AnchorMailbox"))
        {
            Headers["X-AnchorMailbox"] = exchangeUser;
        }
        else
        {
            Headers.Add("X-AnchorMailbox", exchangeUser);
        }
    }

    protected override void OnBeforeExecuteWebRequest(HttpWebRequest request, bool isTestConnection = false)
    {
        if (!_authenticationConfiguration.UseModernAuthentication)
        {
            return;
        }

        // Url may have changed since construction, so the token request always uses the current
        // endpoint.
        _authenticationConfiguration.ExchangeUri = new Uri(Url);

        // A token is fetched for every request; any caching is left to the token manager.
        var ewsAccessToken = _microsoftTokenManager.GetExchangeWebServicesAccessToken(_authenticationConfiguration, isTestConnection);

        request.Headers[HttpRequestHeader.Authorization] = $"Bearer {ewsAccessToken}";
        // Turning off PreAuthenticate and clearing cookies means only the bearer header
        // authenticates the request, not stored credentials or a session.
        request.PreAuthenticate = false;
        request.CookieContainer = null;
    }
}
