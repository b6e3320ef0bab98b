using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options;
using NLog;
using ObbeNo.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Handles all interactions with Microsoft Graph, using the Azure Microsoft Graph SDK
    /// All calls default to MSGraph V1.0 API
    /// Uses default DI to gravitate between Application and Delegated rather than setting anything directly
    /// In some cases where we are looking for deeper reliability, we call the direct API using retry policies rather than 
    /// using the Microsoft Graph Service Client for that context
    /// </summary>
    public class GraphService : IGraphService
    {
        /// <summary>
        /// Each service is built on first use, so a run that never touches a workload never
        /// constructs its service.
        /// </summary>
        private readonly Lazy<IUsersService> usersService;
        private readonly Lazy<ITeamsService> teamsService;
        private readonly Lazy<IGroupsService> groupsService;
        private readonly Lazy<IChatsService> chatsService;
        private readonly Lazy<ISitesService> sitesService;
        private readonly Lazy<IPlannersService> plannerService;
        private readonly Lazy<IDrivesService> drivesService;
        private readonly Lazy<ISharesService> sharesService;
        private readonly Lazy<IPlacesService> placesService;
        private readonly Lazy<IEmailService> emailService;
        private readonly Lazy<IMailFolderService> mailFoldersService;
        private readonly Lazy<IOutlookService> outlookService;
        private readonly Lazy<ICalendarService> calendarService;
        private readonly Lazy<IEventsService> eventsService;
        private static readonly ILogger logger = LogManager.GetLogger(nameof(GraphService));
        public const string UNAUTHENTICATED = "unauthenticated";

        protected IGraphConfigurationResolver _configurationResolver;
        protected const int MAX_MAX_RETRY = 10;
 
        protected const int MAX_DELAY = 180;

        /// <summary>
        /// Builds the Graph clients and the lazily created services
        /// </summary>
        public GraphService(IGraphConfigurationResolver configurationResolver)
        {
            ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
            // Without modern authentication the constructor returns before any client or service
            // is set, so Application, Delegated, every service property and the throttling call
            // would all fail on use.
            if (!configurationResolver.IsModernAuthentication)
            {
                return;
            }
            // The resolver must be stored before the clients are built, because GraphClientInit
            // reads _configurationResolver for the proxy and logging settings.
            _configurationResolver = configurationResolver;
            //New Modern Authentican CLient Buildout
            Application = BuildApplicationGraphServiceClient(
                new ApplicationTokenProvider(configurationResolver), nationalCloud: GetNationalCloud(_configurationResolver.AzureEnvironment));
            // The delegated client is built through the same method as the application client;
            // only the token provider differs.
            Delegated = BuildApplicationGraphServiceClient(
                new DelegatedTokenProvider(configurationResolver), nationalCloud: GetNationalCloud(_configurationResolver.AzureEnvironment));

            usersService = new Lazy<IUsersService>(() => new UserDirectoryService(configurationResolver, this));
            teamsService = new Lazy<ITeamsService>(() => new TeamsService(configurationResolver, this));
            groupsService = new Lazy<IGroupsService>(() => new GroupService(configurationResolver, this));
            chatsService = new Lazy<IChatsService>(() => new ChatService(configurationResolver, this));
            sitesService = new Lazy<ISitesService>(() => new SitesService(configurationResolver, this));
            plannerService = new Lazy<IPlannersService>(() => new PlannerService(configurationResolver, this));
            drivesService = new Lazy<IDrivesService>(() => new DriveService(configurationResolver, this));
            sharesService = new Lazy<ISharesService>(() => new SharesService(configurationResolver, this));
            placesService = new Lazy<IPlacesService>(() => new PlacesService(configurationResolver, this));
            emailService = new Lazy<IEmailService>(() => new GraphEmailService(configurationResolver, this));
            mailFoldersService = new Lazy<IMailFolderService>(() => new MailFolderService(configurationResolver, this));
            outlookService = new Lazy<IOutlookService>(() => new OutlookService(configurationResolver, this));
            calendarService = new Lazy<ICalendarService>(() => new CalendarService(configurationResolver, this));
            eventsService = new Lazy<IEventsService>(() => new CalendarEventsService(configurationResolver, this));

            // Direction picks whether throttling is reported against the source or the destination
            // Graph.
            Direction = _configurationResolver.Direction;
        }

        public IUsersService Users
        {
            get { return usersService.Value; }
        }

        public ITeamsService Teams
        {
            get { return teamsService.Value; }
        }

        public IGroupsService Groups
        {
            get { return groupsService.Value; }
        }

        public IChatsService Chats
        {
            get { return chatsService.Value; }
        }

        public ISitesService Sites
        { 
            get { return sitesService.Value; }
        }

        public IPlannersService Planners
        {
            get { return plannerService.Value; }
        }

        public IDrivesService Drives
        {
            get { return drivesService.Value; }
        }

        public ISharesService Shares
        {
            get { return sharesService.Value; }
        }

        public IPlacesService Places
        {
            get { return placesService.Value; }
        }

        public IEmailService Email
        {
            get { return emailService.Value; }
        }

        public IMailFolderService MailFolders
        {
            get { return mailFoldersService.Value; }
        }

        public IOutlookService Outlook
        {
            get { return outlookService.Value; }
        }

        public ICalendarService Calendar
        {
            get { return calendarService.Value; }
        }

        public IEventsService Events
        {
            get { return eventsService.Value; }
        }

        protected internal GraphServiceClient Application { get; }

        protected internal GraphServiceClient Delegated { get; }

        public Direction Direction { get; }

        /// <summary>
        /// The National cloud name should be customized with mcp,microsoftonline,and northamerica to route the request to member cluster node
        /// </summary>
        /// <param name="azureEnvironment">The Enumeration select the desired graph client</param>
        /// <returns>The National cloud name for the desired graph endpoint</returns>
        public string GetNationalCloud(AzureEnvironment azureEnvironment)
        {
            // Each value is a full base address that already ends in the v1.0 segment, and any
            // environment not listed falls back to the global endpoint.
            switch (azureEnvironment)
            {
                case AzureEnvironment.AzureGlobalCloud: 
                    return "https://graph.microsoft.com/v1.0";
                case AzureEnvironment.AzureUSGovernment:
                    return "https://graph.microsoft.us/v1.0";
                case AzureEnvironment.DoD:
                    return "https://dod-graph.microsoft.us/v1.0";
                case AzureEnvironment.AzureCn:
                    return "https://microsoftgraph.chinacloudapi.cn/v1.0";
                default: 
                    return "https://graph.microsoft.com/v1.0";
            }
        }

        /// <summary>
        /// Handles status codes based on the caller's background and Microsoft General Guidance
        /// </summary>
        /// <param name="statusCode">The HttpStatusCode returned</param>
        /// <param name="safeStatusCode">A List of HttpStatusCodes that will be Safe and not trigger a retry if a response code was returned</param>
        /// <param name="retryStatusCode">A List of HttpStatusCodes where a respone will trigger a retry demand</param>
        /// <returns></returns>
        public bool HandleStatusCode(HttpStatusCode statusCode, List<HttpStatusCode> safeStatusCode, List<HttpStatusCode> retryStatusCode)
        {
            // Caller retry codes are checked before caller safe codes, so a code in both lists is
            // retried.
            if(retryStatusCode != null && retryStatusCode.Contains(statusCode))
            {
                return true;
            }
            if(safeStatusCode != null && safeStatusCode.Contains(statusCode)) 
             { 
                return false; 
             }
            switch (statusCode) 
             { 
                // These transient server and gateway failures are retried even when the caller
                // passes no lists.
                case HttpStatusCode.RequestTimeout: 
                case HttpStatusCode.InternalServerError: 
                case HttpStatusCode.BadGateway: 
                case HttpStatusCode.ServiceUnavailable: 
                case HttpStatusCode.GatewayTimeout: 
                case HttpStatusCode.HttpVersionNotSupported:
                return true;
                
                // A 429 is the only code reported as throttling here, and it is reported before
                // the retry is allowed.
                case HttpStatusCode.TooManyRequests:
                HandleThrottlingMessaging(true);
                return true;

                default: 
                return false;
             }
        }

        /// <summary>
        /// Build a GraphServiceClient originally for MSAL but now for Applications
        /// </summary>
        /// <param name="accessTokenProvider">The new Azure SDK TokenProvider that can geberate access tokens for the Graph SDK utilizing custom provider</param>
        /// <param name="version">The version of MSGraph you want to use when making API Calls. Defaulted to "v1.0"</param>
        /// <param name="nationalCloud">The national cloud you want to use for MSGraph. Defaulted to Global "Global", use national cloud names</param>
        /// <returns><see cref="GraphServiceClient"/></returns>
        /// <remarks>This builds a node based authentication client that can auto load balance all MSGraph header requirements for you</remarks>
        public GraphServiceClient BuildApplicationGraphServiceClient(IAccessTokenProvider accessTokenProvider, string version = "v1.0", string nationalCloud = "Global")
        {
            return new GraphServiceClient(GraphClientInit(version, nationalCloud), new BaseBearerTokenAuthenticationProvider(accessTokenProvider));
        }

        /// <summary>
        /// Creates a smart http client that will auto handle load balancing across member nodes with a 
        /// The smart http client uses middleware to intercept and customize the http request based
        /// on your customization
        /// </summary>
        /// <param name="version">The version of Graph you want to use as default with all requests</param>
        /// <param name="nationalCloud">The national cloud sets your memeber name for the load balancing transmission to spread request strg</param>
        /// <returns><see cref="HttpClient"/></returns>
        /// <remarks>If you would like for customizations in middleware included, add the DI resolution and then a list of these for all api calls <see cref="https://github.com/microsoftgraph/msgraph-sdk-dotnet/blob/dev/docs/middleware/on-send/addingHeadersViaMiddleware.md"/></remarks>
        private HttpClient GraphClientInit(string version, string nationalCloud)
        {
            var graphMiddlewares = GraphClientFactory.CreateDefaultHandlers();
            if (logger.IsTraceEnabled == true)
            {
                // The extra logging handler is added only while trace logging is on, so normal
                // runs carry no request logging.
                graphMiddlewares.Add(new LoggingHandler(_configurationResolver.Configuration, new RetryExecuterBase(new RetryExecuterConfiguration())));
            }
            //Added to add current version of tool over the Kiota Client One to ensure up to date version is passed in headers for telmetry
            var userAgentHandler = graphMiddlewares.FirstOrDefault(x => x is UserAgentHandler);
            // If the default handlers include no UserAgentHandler, the index is -1 and the default
            // pipeline is kept unchanged.
            var index = graphMiddlewares.IndexOf(userAgentHandler);
            if ( index != -1)
            {
                // The handler is replaced in place, at the same index, so it keeps its position in
                // the pipeline order.
                graphMiddlewares[index] = 
                    new UserAgentHandler(new UserAgentHandlerOption() { Enabled = false, ProductName = VersionHelper.GetCloudMigratorVersionName(), ProductVersion = VersionHelper.GetAppVersionString()});
            }
            //Added a custom middleware requirement for global proxy from the client Configuration
            WebRequestHelper.SetDefaultWebProxy(_configurationResolver.Configuration);
            // The proxy must be set before this call because WebRequest.DefaultWebProxy is read
            // here.
            // GetNationalCloud gives the cloud's base address, which the factory does not take as a
            // cloud name: the client is made for the global cloud and given that address.
            var isAddress = Uri.TryCreate(nationalCloud, UriKind.Absolute, out var baseAddress);
            var graphHttpClient = GraphClientFactory.Create(graphMiddlewares, version, isAddress ? "Global" : nationalCloud, WebRequest.DefaultWebProxy);
            if (isAddress)
            {
                graphHttpClient.BaseAddress = baseAddress;
            }

            // 30 * 60 * 1000 ms is 1,800,000 ms, which is 30 minutes per request, long enough for
            // large transfers.
            graphHttpClient.Timeout = TimeSpan.FromMilliseconds(30 * 60 * 1000); //30 min
            graphHttpClient.DefaultRequestHeaders.Add("melvevia-run-id", VersionHelper.GetUserAgent());

            return graphHttpClient;
        }

        /// <summary>
        /// Built to over write Microsoft retryhandler that made a default call of 10 times
        /// every 3 seconds regardless of head retry after. Included details from legacy settings
        /// where 6 max retry, 180 max second delay and a 2 seconds rest between retries.
        /// We want to customize our caller heavily but slow it up even on retries to trigger a reset
        /// and gather the state again. Backoff will still prevent and 429 or 50x is all good.
        /// We are dropping back off time be 2xback off, increasing max delay to 180 seconds,
        /// and then setting the max retry there is a non-retry status as well as a retry status
        /// </summary>
        /// <param name="context">The caller context written to the retry log messages</param>
        /// <param name="maxRetry">The retry limit checked before each retry, defaults to 10</param>
        /// <param name="retryableStatusCodes">Flag your own status code that are retryable</param>
        /// <param name="nonRetryableStatusCodes">Flag your own safe status code like no retry required</param>
        /// <returns><see cref="RetryHandlerOption"/>add to RetryHandlerOption</returns>
        public RetryHandlerOption RetryHandlerOption(
            string context,
            int maxRetry = 10, 
            List<HttpStatusCode> retryableStatusCodes = null, 
            List<HttpStatusCode> nonRetryableStatusCodes = null)
        {
            ThrowIf.Argument.IsEmpty(context, nameof(context));

            // MaxRetry comes from configuration, while the maxRetry parameter only drives the
            // checks and log messages below, so the two limits can differ.
            return new RetryHandlerOption
            {
                MaxRetry = _configurationResolver.MicrosoftGraphRetryCount,
                ShouldRetry = (delay, attempt, response) =>
                {
                    // The caller lists are passed in swapped order to match HandleStatusCode,
                    // which takes safe codes first and retry codes second.
                    if (!HandleStatusCode(response.StatusCode, nonRetryableStatusCodes, retryableStatusCodes))
                    {
                        // A response that is not retried clears the throttling state back to
                        // stable.
                        HandleThrottlingMessaging(false);
                        return false;
                    }
                    logger.Trace(
                    "{Context}: Retry Request Due to HttpStatusCode {StatusCode}. Retrying {MaxRetryCount} times.",
                    context,
                    response.StatusCode,
                    maxRetry
                    );

                    // A maxRetry of zero or less turns off retries for this option, even for
                    // retryable codes.
                    if (maxRetry <= 0)
                    {
                        HandleThrottlingMessaging(false);
                        return false;
                    }
                    // The delay is computed only for logging; the returned option never changes
                    // the wait itself.
                    var totalDelaySeconds = HandelDelaySeconds(response, attempt, delay);

                    // Attempt 0 is always allowed, even when maxRetry is 0, because the maxRetry
                    // <= 0 check above has already returned.
                    if(attempt == 0)
                    {
                        logger.Trace("{Context}: Initial Retry Request. Setting Delay to minimum {DelaySeconds} seconds.", context,totalDelaySeconds);
                    }
                    else if(attempt == maxRetry)
                    {
                        logger.Trace("{Context}: Retry Request Exceeded Max Retry. Retry Attempt {RetryAttempt}.", context, attempt);
                        HandleThrottlingMessaging(false);
                        return false;
                    }
                    else
                    {
                        logger.Trace("{Context}: Retry Request. Retry Attempt {RetryAttempt} of {MaxRetryCount} with a total delay of {DelaySeconds} seconds.",
                     context,
                     attempt,
                     maxRetry,
                     totalDelaySeconds);
                    }
                    // Return true if the request should be retried, false otherwise.
                    return true;
                }
            };
        }

        /// <summary>
        /// Using paramters to determine the delay seconds to be waited before the request
        /// resends with the retry count. For Microsoft graph resolves if the Retry Afte is
        /// passed back from the API and then sets the delay to the delay seconds, otherwise
        /// adjust the delay using back off strategy: 2^retrycount * delay seconds.
        /// </summary>
        /// <param name="response">The current Http Response from the Graph Service Client</param>
        /// <param name="totalRetryCount">The total number of times the processor has entered the middleware for the request</param>
        /// <param name="delaySeconds">The current delay seconds set for the request</param>
        /// <returns><see cref="double"/> value of the approximated seconds to delay</returns>
        private static double HandelDelaySeconds(HttpResponseMessage response, int totalRetryCount, int delaySeconds)
        {
            var responseHeaders = response.Headers;
            double totalDelaySeconds = delaySeconds;

            // A Retry-After header that is not a plain integer, such as an HTTP date, leaves the
            // delay at its input value and gets no exponential backoff.
            if (responseHeaders.TryGetValues("Retry-After", out var retryAfterValues))
            {
                if (int.TryParse(retryAfterValues.First(), out int delayInSeconds))
                {
                    totalDelaySeconds = delayInSeconds;
                }
            }
            else
            {
                // Exponential backoff: with a 3 second delay on attempt 4, the wait is 2^4 * 3 =
                // 48 seconds; at attempt 6 it would be 192, capped to 180.
                totalDelaySeconds = (Math.Pow(2, totalRetryCount) * delaySeconds);
            }
            // Both Retry-After and backoff values are capped at MAX_DELAY, so a header of 300
            // gives 180.
            totalDelaySeconds = Math.Min(totalDelaySeconds, MAX_DELAY);
            return totalDelaySeconds;
        }

        /// <summary>
        /// Handles the throttling messaging for the caller. Updates the Configuration if the thread that is executing is in it
        /// </summary>
        /// <param name="isThrottling">True api is currently experiencing a substantial amount of throttling</param>
        public void HandleThrottlingMessaging(bool isThrottling)
        {
            APIThroughputStateType apiThroughputState = _configurationResolver.Direction == Direction.Source ? APIThroughputStateType.SourceGraph : APIThroughputStateType.DestinationGraph;
            var throttlingNotificationManager = DIProvider.Resolve<IThrottlingNotificationManager>();
            // If no manager is registered, the notification is skipped without raising an error.
            if(throttlingNotificationManager == null) return;

            throttlingNotificationManager.UpdateThrottlingNotication(_configurationResolver.Configuration, DateTime.UtcNow, isThrottling? APIThroughputState.RequestingMore : APIThroughputState.Stable, apiThroughputState, string.Empty);
        }
    }
}
