/*
 * Middleware that tags every log event raised later in the request pipeline with the current
 * customer and configuration ids. It does this by pushing them as NLog scope properties around the
 * call to the next middleware. An unset id, meaning Guid.Empty, is logged as an empty string
 * rather than as zeros.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using NLog;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Middleware;

public class AcquireLoggingContextMiddleware
{
    private readonly RequestDelegate _nextMiddleware;
    private readonly ILogger<AcquireLoggingContextMiddleware> _logger;
    private readonly IUserInfoProvider _userInfoProvider;

    /// <summary>
    /// Rejects null dependencies at construction, so InvokeAsync can use them without checks.
    /// </summary>
    public AcquireLoggingContextMiddleware(RequestDelegate nextMiddleware, ILogger<AcquireLoggingContextMiddleware> logger, IUserInfoProvider userInfoProvider)
    {
        _nextMiddleware = nextMiddleware ?? throw new ArgumentNullException(nameof(nextMiddleware));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // Both ids are read from the user info provider on each request, not cached, so each
        // request logs its own values.
        var customerId = _userInfoProvider.CurrentUser.CustomerId == Guid.Empty ? string.Empty : _userInfoProvider.CurrentUser.CustomerId.ToString();
        var configurationId = _userInfoProvider.ConfigurationId == Guid.Empty ? string.Empty : _userInfoProvider.ConfigurationId.ToString();
        _logger.LogTrace("Acquiring logging context for request. CustomerId {CustomerId}, ConfigurationId {ConfigurationId}", customerId, configurationId);

        using IDisposable customerIdScope = ScopeContext.PushProperty(NLogProperties.CustomerId, customerId);
        using IDisposable configurationIdScope = ScopeContext.PushProperty(NLogProperties.ConfigurationId, configurationId);
            
        await _nextMiddleware(context);
    }
}
