/*
 * Builds two Graph SDK clients, one using application tokens and one using delegated tokens, and
 * hands out area services (users, teams, groups and others) that each receive this instance so
 * they can use those clients and its retry helpers. Retry behaviour comes from RetryHandlerOption,
 * which combines HandleStatusCode, CalculateDelay and HandleThrottlingMessaging.
 * HandleThrottlingMessaging reports throttling state to a notification manager resolved from
 * DIProvider. Both clients share the same HttpClient setup: the default Graph handlers, an
 * optional trace logging handler, a disabled user agent handler, the configured proxy and a
 * 30-minute timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using static MelveVia.Migrate.Common.ThrowIf;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options;
using NLog;
using ObbeNo.Common.Utils;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service;

public class GraphService : IGraphService
{
    public const string UNAUTHENTICATED = "unauthenticated";
    private static readonly Logger _logger = LogManager.GetLogger(nameof(GraphService));
    /// <summary>
    /// Default value for the maxRetry argument of RetryHandlerOption.
    /// </summary>
    protected const int MAX_MAX_RETRY = 10;
    /// <summary>
    /// Upper bound, in seconds, that CalculateDelay applies to every computed wait, including one
    /// taken from Retry-After.
    /// </summary>
    protected const int MAX_DELAY = 180;
    /// <summary>
    /// Each area service is created once, on the first access of its property, and receives this
    /// GraphService.
    /// </summary>
    private readonly Lazy<IUsersService> _localUsersService;
    private readonly Lazy<ITeamsService> _localTeamsService;
    private readonly Lazy<IGroupsService> _localGroupsService;
    private readonly Lazy<IChatsService> _localChatsService;
    private readonly Lazy<ISitesService> _localSitesService;
    private readonly Lazy<IPlannersService> _localPlannersService;
    private readonly Lazy<IDrivesService> _localDrivesService;
    private readonly Lazy<IPlacesService> _localPlacesService;
    protected readonly Core.Enums.Direction _direction;

    protected IGraphConfigurationResolver _configurationResolver;

    public GraphService(IGraphConfigurationResolver configurationResolver)
    {
        ThrowIf.Argument.IsNull(configurationResolver, nameof(IGraphConfigurationResolver));
        // Without modern authentication the constructor stops here, so the clients, lazy services,
        // resolver field and direction all stay unset.
        if (!configurationResolver.IsModernAuthentication) return;

        // This must be assigned before the clients are built, because GetGraphClient reads its
        // Configuration for the logging handler and the proxy.
        _configurationResolver = configurationResolver;
        // Both clients use the same national cloud and the same HTTP setup. Only the token
        // provider differs.
        Application = BuildApplicationGraphServiceClient(new ApplicationTokenProvider(configurationResolver),
            nationalCloud: GetNationalCloud(_configurationResolver.AzureEnvironment));
        Delegated = BuildApplicationGraphServiceClient(new DelegatedTokenProvider(configurationResolver),
            nationalCloud: GetNationalCloud(_configurationResolver.AzureEnvironment));

        _localUsersService = new Lazy<IUsersService>(() => new UserService(configurationResolver, this));
        _localTeamsService = new Lazy<ITeamsService>(() => new TeamService(configurationResolver, this));
        _localGroupsService = new Lazy<IGroupsService>(() => new GroupService(configurationResolver, this));
        _localChatsService = new Lazy<IChatsService>(() => new ChatsService(configurationResolver, this));
        _localSitesService = new Lazy<ISitesService>(() => new SitesService(configurationResolver, this));
        _localPlannersService = new Lazy<IPlannersService>(() => new PlannersService(configurationResolver, this));
        _localDrivesService = new Lazy<IDrivesService>(() => new DriveService(configurationResolver, this));
        _localPlacesService = new Lazy<IPlacesService>(() => new PlacesService(configurationResolver, this));
        // The direction is copied once here, while HandleThrottlingMessaging reads it from the
        // resolver on every call.
        _direction = _configurationResolver.Direction;
    }

    public IUsersService Users => _localUsersService.Value;
    public ITeamsService Teams => _localTeamsService.Value;
    public IGroupsService Groups => _localGroupsService.Value;
    public IChatsService Chats => _localChatsService.Value;
    public ISitesService Sites => _localSitesService.Value;
    public IPlannersService Planners => _localPlannersService.Value;
    public IDrivesService Drives => _localDrivesService.Value;
    public IPlacesService Places => _localPlacesService.Value;

    protected internal GraphServiceClient Application { get; }
    protected internal GraphServiceClient Delegated { get; }

    public Core.Enums.Direction Direction => _direction;

    /// <summary>
    /// Maps the configured Azure environment to the SDK's cloud name. Any value not listed falls
    /// back to Global.
    /// </summary>
    public string GetNationalCloud(AzureEnvironment azureEnvironment)
    {
        switch (azureEnvironment)
        {
            case AzureEnvironment.AzureCloud:
                return NationalCloud.Global;
            case AzureEnvironment.AzureGermany:
                return NationalCloud.Germany;
            case AzureEnvironment.AzureChina:
                return NationalCloud.China;
            case AzureEnvironment.AzureUSGovernment:
                return NationalCloud.US;
            default:
                return NationalCloud.Global;
        }
    }

    /// <summary>
    /// Returns true when a response should be retried. A code in retryStatusCode wins over
    /// safeStatusCode, so a code in both lists is retried, and codes in neither list use the table
    /// below. RetryHandlerOption passes its retryable list as retryStatusCode and its non-retryable
    /// list as safeStatusCode.
    /// </summary>
    public bool HandleStatusCode(HttpStatusCode statusCode, List<HttpStatusCode> safeStatusCode,
        List<HttpStatusCode> retryStatusCode)
    {
        // Always retried configured default retry statuscodes
        if (retryStatusCode != null && retryStatusCode.Contains(statusCode)) return true;
        if (safeStatusCode != null && safeStatusCode.Contains(statusCode)) return false;

        switch (statusCode)
        {
            case HttpStatusCode.Forbidden:
            case HttpStatusCode.RequestTimeout:
            case HttpStatusCode.InternalServerError:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.ServiceUnavailable:
            case HttpStatusCode.GatewayTimeout:
            case HttpStatusCode.HttpVersionNotSupported:
                return true;
            // Too Many Requests
            case HttpStatusCode.TooManyRequests:
                // Only 429 marks the direction as critically throttled before retrying. The other
                // retryable codes leave the notification as it was.
                HandleThrottlingMessaging(true);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    ///     https://docs.microsoft.com/en-us/graph/sdks/create-client?tabs=CS
    /// </summary>
    /// <param name="accessTokenProvider"></param>
    /// <param name="version"></param>
    /// <param name="nationalCloud"></param>
    /// <returns></returns>
    public GraphServiceClient BuildApplicationGraphServiceClient(IAccessTokenProvider accessTokenProvider,
        string version = "v1.0", string nationalCloud = "Global")
    {
        // Requests are authorized with bearer tokens from the given provider. The version and
        // nationalCloud values set the client's base address.
        return new GraphServiceClient(GetGraphClient(version, nationalCloud),
            new BaseBearerTokenAuthenticationProvider(accessTokenProvider));
    }

    private HttpClient GetGraphClient(string version, string nationalCloud)
    {
        var handlers = Microsoft.Graph.GraphClientFactory.CreateDefaultHandlers();

        // The logging handler is added only when trace logging is enabled, and it goes after the
        // default handlers.
        if (_logger.IsTraceEnabled)
            handlers.Add(new LoggingHandler(_configurationResolver.Configuration,
                new RetryExecuterBase(new RetryExecuterConfiguration())));

        // Replaces the default user agent handler at the same pipeline position with one whose
        // option is disabled. If no such handler is present, the list is left unchanged.
        var userAgentHandler = handlers.FirstOrDefault(x => x is Microsoft.Kiota.Http.HttpClientLibrary.Middleware.UserAgentHandler);
        var userAgentHandlerIndex = handlers.IndexOf(userAgentHandler);

        if (userAgentHandlerIndex != -1)
        {
            handlers[userAgentHandlerIndex] = new Microsoft.Kiota.Http.HttpClientLibrary.Middleware.UserAgentHandler(
                        new Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options.UserAgentHandlerOption
                        {
                            Enabled = false,
                            ProductName = VersionHelper.GetCloudMigratorVersionName(),
                            ProductVersion = VersionHelper.GetAppVersionString()
                        });
        }

        // Sets the process-wide default proxy from configuration, which the Create call below then
        // reads, so these two steps must stay in this order.
        WebRequestHelper.SetDefaultWebProxy(_configurationResolver.Configuration);


        var httpClient = Microsoft.Graph.GraphClientFactory.Create(handlers, version, nationalCloud,
            System.Net.WebRequest.DefaultWebProxy, null, true);
        // 30 × 60 × 1000 ms is 1,800,000 ms, or 30 minutes per request, instead of HttpClient's
        // 100-second default.
        httpClient.Timeout = TimeSpan.FromMilliseconds(30 * 60 * 1000);
        httpClient.DefaultRequestHeaders.Add("X-Client-Product", VersionHelper.GetUserAgent());

        return httpClient;
    }

    /// <summary>
    /// Builds the retry option for one call context. Each response is first classified by
    /// HandleStatusCode, and a code that is not retryable resets throttling to Normal and stops
    /// retrying. The handler's retry count comes from configuration, while maxRetry drives only the
    /// log text, the zero check and the stop when the attempt equals it.
    /// </summary>
    public RetryHandlerOption RetryHandlerOption(string context, int maxRetry = GraphService.MAX_MAX_RETRY,
        List<HttpStatusCode> retryableStatusCodes = null, List<HttpStatusCode> nonRetryableStatusCodes = null)
    {
        // An empty context is rejected up front because it labels every trace line.
        ThrowIf.Argument.IsEmpty(context);

        return new RetryHandlerOption
        {
            MaxRetry = _configurationResolver.MicrosoftGraphRetryCount,
            ShouldRetry = (delay, attempt, response) =>
            {
                if (!HandleStatusCode(response.StatusCode, nonRetryableStatusCodes, retryableStatusCodes))
                {
                    HandleThrottlingMessaging(false);
                    return false;
                }

                _logger.Trace(
                    $"Context: {context} StatusCode = [{response.StatusCode}] Delay = [{attempt + 1}/{maxRetry}]");

                // A maxRetry of zero or less turns retrying off for this option, even for
                // retryable codes.
                if (maxRetry <= 0)
                {
                    HandleThrottlingMessaging(false);
                    return false;
                }

                // The computed wait appears only in the trace messages below. The delegate itself
                // returns just true or false.
                var delaySeconds = CalculateDelay(response, attempt, delay);

                // With maxRetry 10, attempt 0 logs the delay, attempts 1 to 9 log progress and
                // retry, and attempt 10 resets throttling to Normal and stops.
                if (attempt == 0)
                    _logger.Trace($"Context: {context} StatusCode = [{response.StatusCode}] Delay = [{delaySeconds}]");
                else if (attempt == maxRetry)
                {
                    _logger.Trace(
                        $"Context: {context} StatusCode = [{response.StatusCode}] Delay = [{attempt}/{maxRetry}]");
                    HandleThrottlingMessaging(false);
                    return false;
                }
                else
                    _logger.Trace(
                        $"Context: {context} StatusCode = [{response.StatusCode}] Delay = [{attempt}/{maxRetry}, {delaySeconds}]");

                // Reaching this point means the status code is retryable and the attempt limit has
                // not been hit.
                return true;
            }
        };
    }

    /// <summary>
    ///     In M365, backoff retry delay, if no retryAfter value, Graph service will give a default value 3.
    ///     Use a backoff + exponential retry delay and set a max limitation
    ///     If a Graph request fails with an HTTP 429 response status code, it may include a Retry-After header that identifies how many seconds Microsoft Graph was blocked.
    ///     When receiving a Retry-After header, your app shouldn't make calls to Microsoft Graph until after the specified amount of time has elapsed.
    ///     https://docs.microsoft.com/en-us/graph/throttling
    /// </summary>
    /// <param name="response"></param>
    /// <param name="attempt"></param>
    /// <param name="delay"></param>
    /// <returns></returns>
    private static double CalculateDelay(HttpResponseMessage response, int attempt, int delay)
    {
        var httpResponseHeaders = response.Headers;

        double delaySeconds = delay;
        // Retry-After wins when it is present and parses as an integer, while a value that does
        // not parse keeps the incoming delay. Without the header the wait doubles each attempt: a
        // delay of 3 at attempt 2 gives 2² × 3 = 12 seconds, and attempt 6 gives 192, which is cut
        // to MAX_DELAY, 180.
        if (httpResponseHeaders.TryGetValues("Retry-After", out var values))
        {
            // Only the first header value is read.
            if (int.TryParse(values.First(), out var retryAfterValue)) delaySeconds = retryAfterValue;
        }
        else
        {
            // exponential
            delaySeconds = Math.Pow(2, attempt) * delay;
        }

        // set max delay
        delaySeconds = Math.Min(delaySeconds, MAX_DELAY);

        return delaySeconds;
    }

    /// <summary>
    /// Reports throttling state for the current direction, where Export counts as inbound traffic
    /// and any other direction as outbound. Passing true posts CriticalGraphThrottling and false
    /// posts Normal, both stamped with the current UTC time.
    /// </summary>
    public void HandleThrottlingMessaging(bool isThrottling)
    {
        var throttlingType = _configurationResolver.Direction == Core.Enums.Direction.Export
            ? APIThroughputStateType.InBound
            : APIThroughputStateType.OutBound;

        var throttlingService = DIProvider.Resolve<IThrottlingNotificationManager>();
        // When no notification manager is registered, the call returns quietly instead of failing.
        if (throttlingService == null) return;

        if (isThrottling)
            throttlingService.UpdateThrottlingNotication(_configurationResolver.Configuration, DateTime.UtcNow,
                APIThroughputState.CriticalGraphThrottling, throttlingType, string.Empty);
        else
            throttlingService.UpdateThrottlingNotication(_configurationResolver.Configuration, DateTime.UtcNow,
                APIThroughputState.Normal, throttlingType, string.Empty);
    }
}
