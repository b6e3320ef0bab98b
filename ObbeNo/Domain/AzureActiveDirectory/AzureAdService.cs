/*
 * Drives Azure AD set-up for a Microsoft 365 or online archive connection in steps that depend on
 * each other. GenerateUserCodeAndDeviceToken starts a device code sign-in that keeps polling in
 * the background. GenerateGraphTokenFromDeviceFlow later collects it and keeps its Graph token per
 * connection, which CreateAzureAdDelegatedApplication requires. The creating calls only start a
 * PowerShell function on the tools service; their results come back later through the
 * OnAzureAd…Created callbacks, which write ids, secrets and certificate data into the connection's
 * settings. The delegated application's link and code exchange finally yield a token that the
 * primary service saves for each batch using the connection.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.PowerShell.Scripts;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.AzureActiveDirectory.Models;
using ObbeNo.Domain.ConfigurationModels.Connections;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.AzureActiveDirectory;

/// <summary>
/// The product's client of Azure AD for a Microsoft 365 connection, through MSAL: the delegated
/// application's authorization link and code exchange (its token saved by the primary service),
/// the device code sign-in whose Graph token creates the applications, and the applications'
/// creation by the service's PowerShell functions, whose results are written into the
/// connection's settings. Azure AD's refusals, and a sign-in endpoint that cannot be reached, are
/// reported as <see cref="AzureAdException"/>s with MSAL's message.
/// </summary>
public class AzureAdService : IAzureAdService
{
    // The public client the device code sign-in runs under: Microsoft's Graph command line tools,
    // the client the application set-up scripts' Graph commands sign in with.
    private const string DeviceFlowClientId = "14d82eec-204b-4c2f-b7e8-296a70dab67e";

    // The context parameter the service's callback reads (the web API's PowerShellParameterKeys).
    private const string IsDelegatedParameter = "IsDelegated";

    /// <summary>
    /// Both stores hold the same settings model; IsOnlineArchive decides which store owns a given
    /// connection id.
    /// </summary>
    private readonly IPlatformConnectionService<Microsoft365SettingsParams, ConnectionDetailsOfficeModel> _microsoft365Connections;
    private readonly IPlatformConnectionService<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel> _onlineArchiveConnections;
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IConfigurationRepository _configurationRepository;
    private readonly IGrpcClientsFactory _grpcClientsFactory;
    private readonly IToolsService _toolsService;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly IUserInfoProvider _userInfoProvider;

    // Device code sign-ins that MSAL is polling for, by device code.
    private readonly ConcurrentDictionary<string, Task<AuthenticationResult>> _deviceFlows = new();

    // The Graph token of a connection's last device code sign-in, by connection id.
    private readonly ConcurrentDictionary<int, AuthenticationResult> _graphTokens = new();

    public AzureAdService(
        IPlatformConnectionService<Microsoft365SettingsParams, ConnectionDetailsOfficeModel> microsoft365Connections,
        IPlatformConnectionService<Microsoft365OnlineArchiveSettingsParams, ConnectionDetailsOfficeModel> onlineArchiveConnections,
        IPlatformConnectionRepository platformConnectionRepository,
        IConfigurationRepository configurationRepository,
        IGrpcClientsFactory grpcClientsFactory,
        IToolsService toolsService,
        IStorageLocationManager storageLocationManager,
        IUserInfoProvider userInfoProvider)
    {
        _microsoft365Connections = microsoft365Connections ?? throw new ArgumentNullException(nameof(microsoft365Connections));
        _onlineArchiveConnections = onlineArchiveConnections ?? throw new ArgumentNullException(nameof(onlineArchiveConnections));
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _configurationRepository = configurationRepository ?? throw new ArgumentNullException(nameof(configurationRepository));
        _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public PowerShellReturnOutput CreateAzureAdApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string graphToken, string domain)
    {
        var customerId = _userInfoProvider.CurrentUser.CustomerId;
        // The function receives the customer's root folder, a name made of domain and connection
        // id (domain example.org and connection 7 give example.org-7), a fresh random value of 32
        // hex digits from 16 bytes, and a display name carrying the domain.
        var context = PowerShellFunctions.Contexts.CreateAzureAdApplication("Create Azure AD application", graphToken,
            _storageLocationManager.GetCustomerRootFolder(customerId), $"{domain}-{platformConnectionId}",
            Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), $"MelveVia Migration ({domain})", (int)azureEnvironment);

        // The IsDelegated flag set to false marks this run as the app-only application for the
        // service's callback.
        return StartPowerShellFunction(platformConnectionId, context, new Dictionary<string, object> { [IsDelegatedParameter] = false });
    }

    public DelegatedADPowerShellReturnOutput CreateAzureAdDelegatedApplication(int platformConnectionId, AzureEnvironment azureEnvironment, string redirectBase)
    {
        // Fails early with AzureAdException when neither store has the connection.
        var connection = GetConnection(platformConnectionId);
        // Requires an unexpired token that GenerateGraphTokenFromDeviceFlow stored for this same
        // connection in this instance's memory; otherwise the not-authorized exception tells the
        // caller to sign in first.
        if (!_graphTokens.TryGetValue(platformConnectionId, out var token) || token.ExpiresOn <= DateTimeOffset.UtcNow)
        {
            throw new AzureAdNotAuthorizedException($"Connection {platformConnectionId} has no Microsoft Graph sign-in: sign in with a device code first.");
        }

        // The delegated application redirects to the callback of the connection's controller.
        var controller = connection.Platform == (int)MigrationPlatformImport.ExchangeOnlineArchive && connection.ConnectionType == PlatformConnectionType.Destination
                         || connection.Platform == (int)MigrationPlatformExport.ExchangeOnlineArchive && connection.ConnectionType == PlatformConnectionType.Source
            ? "Microsoft365OnlineArchiveConnections"
            : "Microsoft365Connections";
        var context = PowerShellFunctions.Contexts.CreateAzureAdApplicationDelegated("Create Azure AD delegated application",
            $"{redirectBase.TrimEnd('/')}/api/{controller}/callback", token.AccessToken, azureEnvironment: (int)azureEnvironment);

        // No context parameters are sent here, unlike the IsDelegated flag of the app-only run.
        var output = StartPowerShellFunction(platformConnectionId, context, new Dictionary<string, object>());
        // Only the output's Value is carried into the delegated result type.
        return new DelegatedADPowerShellReturnOutput { Value = output.Value };
    }

    public void UpdateDelegatedCredentials(int platformConnectionId, string clientId, string clientSecret)
    {
        // A null id or secret is stored as an empty string.
        UpdateSettings(platformConnectionId, settings =>
        {
            settings.MicrosoftGraphClientIdDelegated = clientId ?? string.Empty;
            settings.MicrosoftGraphClientSecret = clientSecret ?? string.Empty;
        });
    }

    public string GenerateGraphTokenFromDeviceFlow(int platformConnectionId, AzureEnvironment azureEnvironment, string deviceCode, bool isImport)
    {
        // The code must have been handed out by GenerateUserCodeAndDeviceToken on this instance
        // and not collected yet.
        if (string.IsNullOrEmpty(deviceCode) || !_deviceFlows.TryGetValue(deviceCode, out var signIn))
        {
            throw new AzureAdException("The device code is unknown or its sign-in has ended.");
        }

        // A sign-in that is still polling is reported as not authorized, and its entry stays in
        // place so the same code can be asked about again.
        if (!signIn.IsCompleted)
        {
            throw new AzureAdNotAuthorizedException("The code has not been entered and consented to yet.");
        }

        // The entry is removed before its result is read, so a failed sign-in is dropped too:
        // Result turns MSAL and HTTP failures into AzureAdException, and that code can't be asked
        // about again.
        _deviceFlows.TryRemove(deviceCode, out _);
        var result = Result(signIn);
        // Replaces any earlier token of this connection; this is the token that
        // CreateAzureAdDelegatedApplication checks.
        _graphTokens[platformConnectionId] = result;
        return result.AccessToken;
    }

    public object GenerateUserCodeAndDeviceToken(AzureEnvironment azureEnvironment)
    {
        // The organizations authority on the environment's sign-in host lets any work or school
        // tenant answer.
        var application = Emulated(PublicClientApplicationBuilder.Create(DeviceFlowClientId)
            .WithAuthority($"{Instance(azureEnvironment)}/organizations"))
            .Build();
        // Completed from MSAL's code callback; continuations run asynchronously so they don't run
        // inline inside that callback.
        var codeGiven = new TaskCompletionSource<DeviceCodeResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        // MSAL asks for the codes, hands them over, then polls until the user signs in or the
        // code expires; the polling goes on after this call returns.
        var signIn = application.AcquireTokenWithDeviceCode([GraphScope(azureEnvironment)], code =>
        {
            codeGiven.TrySetResult(code);
            return Task.CompletedTask;
        }).ExecuteAsync();

        // Blocks until either the codes arrive or the sign-in ends first, as when the device code
        // request itself fails.
        Task.WhenAny(codeGiven.Task, signIn).GetAwaiter().GetResult();
        if (!codeGiven.Task.IsCompleted)
        {
            // Reaching here means the sign-in ended without codes; reading its result rethrows
            // that failure as AzureAdException.
            Result(signIn);
        }

        var deviceCode = codeGiven.Task.Result;
        // The running sign-in is kept under its device code until GenerateGraphTokenFromDeviceFlow
        // collects it.
        _deviceFlows[deviceCode.DeviceCode] = signIn;
        return new DeviceCodeModel
        {
            DeviceCode = deviceCode.DeviceCode,
            Message = deviceCode.Message,
            UrlDeviceFlow = deviceCode.VerificationUrl,
            UserCode = deviceCode.UserCode
        };
    }

    public string GenerateOAuth2Link(int platformConnectionId, string clientId, string redirectUri, object state)
    {
        ArgumentNullException.ThrowIfNull(state);

        // The stored settings supply only the authority, environment and secret; the client id
        // comes from the caller.
        var settings = GetConnection(platformConnectionId).Settings;
        // MSAL builds a confidential client only with a credential, but the link sends none: the
        // secret may be stored after the link is made (update-delegated-credentials), and only
        // the callback's code exchange uses it.
        var application = ConfidentialClientApplicationBuilder.Create(clientId)
            .WithAuthority(Authority(settings))
            .WithRedirectUri(redirectUri)
            .WithClientSecret(string.IsNullOrEmpty(settings.MicrosoftGraphClientSecret) ? "-" : settings.MicrosoftGraphClientSecret)
            .Build();

        // Building the link asks nothing of Azure AD; the state comes back to the callback as
        // the JSON it reads.
        var link = application.GetAuthorizationRequestUrl([GraphScope(settings.AzureEnvironment)])
            .WithExtraQueryParameters(new Dictionary<string, (string value, bool includeInCacheKey)>
            {
                // The state is serialized with its runtime type, so properties of derived types
                // are included; the false flag keeps it out of MSAL's cache key.
                ["state"] = (System.Text.Json.JsonSerializer.Serialize(state, state.GetType()), false)
            })
            .ExecuteAsync().GetAwaiter().GetResult();
        return link.ToString();
    }

    public async Task FetchAndUploadAuthCode(string code, int platformConnectionId, string redirectUri)
    {
        var connection = GetConnection(platformConnectionId);
        var settings = connection.Settings;
        // Both the stored delegated id and the secret must be present before any request goes out.
        if (string.IsNullOrEmpty(settings.MicrosoftGraphClientIdDelegated) || string.IsNullOrEmpty(settings.MicrosoftGraphClientSecret))
        {
            throw new AzureAdException($"Connection {platformConnectionId} has no delegated application's client id and secret.");
        }

        // Set by the cache callback below when the code exchange changes MSAL's cache; it stays
        // null if that never happens, which gives an empty refresh token.
        byte[]? tokenCache = null;
        var application = Emulated(ConfidentialClientApplicationBuilder.Create(settings.MicrosoftGraphClientIdDelegated)
            .WithAuthority(Authority(settings))
            .WithRedirectUri(redirectUri)
            .WithClientSecret(settings.MicrosoftGraphClientSecret))
            .Build();
        // MSAL keeps the refresh token in its cache only; the engine refreshes with it itself.
        application.UserTokenCache.SetAfterAccess(args =>
        {
            if (args.HasStateChanged)
            {
                // MSAL's v3 JSON form, which RefreshToken parses.
                tokenCache = args.TokenCache.SerializeMsalV3();
            }
        });

        AuthenticationResult result;
        try
        {
            result = await application.AcquireTokenByAuthorizationCode([GraphScope(settings.AzureEnvironment)], code).ExecuteAsync();
        }
        catch (Exception ex) when (ex is MsalException or HttpRequestException)
        {
            // Only MSAL and HTTP failures are wrapped; any other exception passes through
            // unchanged.
            throw new AzureAdException(ex.Message, ex);
        }

        // ExpiresIn counts the seconds left from now, truncated and never negative: a token ending
        // in one hour gives about 3600, and one already expired gives 0.
        var token = new MicrosoftGraphToken
        {
            AccessToken = result.AccessToken,
            RefreshToken = RefreshToken(tokenCache),
            TokenType = result.TokenType,
            ExpiresIn = (int)Math.Max(0, (result.ExpiresOn - DateTimeOffset.UtcNow).TotalSeconds),
            Scope = string.Join(" ", result.Scopes)
        };
        // BuildKey turns the delegated parameters (scope, client, secret, tenant, environment)
        // into the identifier the token is saved under.
        var tokenIdentifier = new ObtainGraphAccessTokenParametersDelegated
        {
            Scope = MicrosoftAuthenticationManager.MicrosoftGraphScope(settings.AzureEnvironment),
            ClientId = settings.MicrosoftGraphClientIdDelegated,
            ClientSecret = settings.MicrosoftGraphClientSecret,
            Tenant = settings.DomainName,
            Environment = settings.AzureEnvironment
        }.BuildKey();

        // The primary keeps the token for the migrations of each batch that uses the connection.
        var customerId = _platformConnectionRepository.GetById(platformConnectionId)!.CustomerId;
        // Only this customer's batches whose source or destination is this connection receive the
        // token.
        var batches = _configurationRepository.GetConfigurationsByCustomer(customerId)
            .Where(c => c.SourceConnectionId == platformConnectionId || c.DestinationConnectionId == platformConnectionId)
            .ToList();
        // With no batch there is nowhere to save the token, and the call fails after the code has
        // already been exchanged.
        if (batches.Count == 0)
        {
            throw new AzureAdException($"No batch uses connection {platformConnectionId}, so there is none to keep its token for.");
        }

        var primary = _grpcClientsFactory.BuildPrimaryMigrationServiceClient();
        foreach (var batch in batches)
        {
            // Saved once per batch, each save awaited in turn, with the token as JSON; if a save
            // throws, the batches before it keep their token.
            await primary.MicrosoftGraphTokenOAuth2Save(customerId.ToString(), batch.Id.ToString(), tokenIdentifier, JsonConvert.SerializeObject(token));
        }
    }

    public void OnAzureAdApplicationCreated(int platformConnectionId, bool isDelegated, AzureAppResult azureAppResult)
    {
        ArgumentNullException.ThrowIfNull(azureAppResult);
        // A failed script throws before any setting changes.
        EnsureCreated(azureAppResult.ScriptResult);

        UpdateSettings(platformConnectionId, settings =>
        {
            // A delegated result sets only the delegated client id; an app-only result sets the
            // client id plus the certificate path and password. Any null becomes an empty string.
            if (isDelegated)
            {
                settings.MicrosoftGraphClientIdDelegated = azureAppResult.ClientId ?? string.Empty;
                return;
            }

            settings.MicrosoftGraphClientId = azureAppResult.ClientId ?? string.Empty;
            settings.MicrosoftGraphPfxCertificatePath = azureAppResult.CertificatePath ?? string.Empty;
            settings.MicrosoftGraphPfxCertificatePassword = azureAppResult.CertificatePassword ?? string.Empty;
        });
    }

    public void OnAzureAdDelegatedApplicationCreated(int platformConnectionId, AzureAppResultDelegated delegatedAppResult)
    {
        ArgumentNullException.ThrowIfNull(delegatedAppResult);
        EnsureCreated(delegatedAppResult.ScriptResult);

        // Goes through UpdateDelegatedCredentials, so the delegated client id and secret are
        // written in one settings update.
        UpdateDelegatedCredentials(platformConnectionId, delegatedAppResult.ClientId, delegatedAppResult.ClientSecret);
    }

    private static void EnsureCreated(bool scriptResult)
    {
        if (!scriptResult)
        {
            throw new AzureAdException("The script reported that the application was not created.");
        }
    }

    private PowerShellReturnOutput StartPowerShellFunction(int platformConnectionId, PowerShellFunctionContext context, IDictionary<string, object> contextParameters)
    {
        var user = _userInfoProvider.CurrentUser;
        // Each run gets a new Guid id and carries the current user's customer and user ids and the
        // connection id.
        var request = new StartPowerShellFunction
        {
            Id = Guid.NewGuid().ToString(),
            CustomerId = user.CustomerId,
            UserId = user.UserId,
            Context = context,
            ContextParameters = contextParameters,
            PlatformConnectionId = platformConnectionId
        };

        var result = _toolsService.StartPowerShellFunction(request);
        // A null result or one without Success throws PowerShellException, with the service's
        // status message or else a message naming the function.
        if (result is not { Success: true })
        {
            throw new PowerShellException(result?.Status?.Message ?? $"The service did not start {context.Function}.");
        }

        // When the service sends back no output, the request's own id is returned as the value.
        return result.Value ?? new PowerShellReturnOutput { Value = request.Id };
    }

    // The Microsoft 365 connection (mailboxes or online archives) with the id.
    private PlatformConnectionUnencryptedEntry<ConnectionDetailsOfficeModel> GetConnection(int platformConnectionId)
    {
        // A null from the chosen store becomes AzureAdException.
        return (IsOnlineArchive(platformConnectionId) ? _onlineArchiveConnections.Get(platformConnectionId) : _microsoft365Connections.Get(platformConnectionId))
               ?? throw new AzureAdException($"Connection {platformConnectionId} was not found.");
    }

    private void UpdateSettings(int platformConnectionId, Action<ConnectionDetailsOfficeModel> update)
    {
        // The result is discarded and serves only the null check: a null from UpdateSettings means
        // the connection was not found.
        _ = (IsOnlineArchive(platformConnectionId)
                ? _onlineArchiveConnections.UpdateSettings(platformConnectionId, update)
                : _microsoft365Connections.UpdateSettings(platformConnectionId, update))
            ?? throw new AzureAdException($"Connection {platformConnectionId} was not found.");
    }

    private bool IsOnlineArchive(int platformConnectionId)
    {
        var entry = _platformConnectionRepository.GetById(platformConnectionId);
        // The archive store is chosen only when the repository knows the id and that store, as an
        // IConfigurationConnectionStore, keeps the entry's type and platform; every other case, an
        // unknown id included, goes to the mailbox store.
        return entry != null && _onlineArchiveConnections is IConfigurationConnectionStore store && store.Keeps(entry.ConnectionType, entry.Platform);
    }

    private static AuthenticationResult Result(Task<AuthenticationResult> signIn)
    {
        try
        {
            // GetAwaiter().GetResult() rethrows the task's own exception rather than an
            // AggregateException, so the filter below sees MSAL's types.
            return signIn.GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex is MsalException or HttpRequestException)
        {
            throw new AzureAdException(ex.Message, ex);
        }
    }

    // The refresh token of MSAL's serialized cache (its RefreshToken section holds one entry per
    // account); empty when there is none.
    private static string RefreshToken(byte[]? tokenCache)
    {
        if (tokenCache == null)
        {
            return string.Empty;
        }

        // Takes the first non-empty secret among the section's entries: an entry holding secret
        // abc yields abc, and a missing section or empty secrets give an empty string.
        var refreshTokens = JObject.Parse(System.Text.Encoding.UTF8.GetString(tokenCache))["RefreshToken"] as JObject;
        return refreshTokens?.Properties().Select(p => (string?)p.Value["secret"]).FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? string.Empty;
    }

    // While MICROSOFT_IDENTITY_EMULATOR_HOST names a sign-in server of this machine (such as the stand-in of
    // stubs/Microsoft.Identity.LocalAuthority), MSAL's requests go to it, path and query kept; the authority
    // keeps its https form.
    private static T Emulated<T>(T builder) where T : BaseAbstractApplicationBuilder<T> =>
        Environment.GetEnvironmentVariable("MICROSOFT_IDENTITY_EMULATOR_HOST") is { Length: > 0 } emulator
            ? builder.WithHttpClientFactory(new EmulatorHttpClientFactory(new Uri(emulator)))
            : builder;

    /// <summary>
    /// Acts both as MSAL's client factory and as the handler of the client it makes, so every MSAL
    /// request passes through SendAsync before reaching a plain HttpClientHandler.
    /// </summary>
    private sealed class EmulatorHttpClientFactory(Uri emulator) : DelegatingHandler(new HttpClientHandler()), IMsalHttpClientFactory
    {
        private HttpClient? _client;

        /// <summary>
        /// One HttpClient per factory, created on first use and reused afterwards.
        /// </summary>
        public HttpClient GetHttpClient() => _client ??= new HttpClient(this);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new UriBuilder(request.RequestUri!) { Scheme = emulator.Scheme, Host = emulator.Host, Port = emulator.Port }.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Graph's resource followed by /.default asks for the permissions already granted to the
    /// application.
    /// </summary>
    private static string GraphScope(AzureEnvironment azureEnvironment) => MicrosoftAuthenticationManager.MicrosoftGraphScope(azureEnvironment) + "/.default";

    /// <summary>
    /// Uses the tenant domain when one is set, otherwise organizations; domain example.org gives
    /// the environment's host followed by /example.org.
    /// </summary>
    private static string Authority(ConnectionDetailsOfficeModel settings) =>
        $"{Instance(settings.AzureEnvironment)}/{(string.IsNullOrEmpty(settings.DomainName) ? "organizations" : settings.DomainName)}";

    // The sign-in host of the environment, as the engine's MicrosoftAuthenticationManager picks it.
    private static string Instance(AzureEnvironment azureEnvironment) => azureEnvironment switch
    {
        AzureEnvironment.China => MicrosoftAuthenticationManager.CHINA,
        AzureEnvironment.USGovernmentL4 or AzureEnvironment.USGovernmentL5 => MicrosoftAuthenticationManager.US_GOVERNMENT,
        AzureEnvironment.PPE => MicrosoftAuthenticationManager.PPE,
        _ => MicrosoftAuthenticationManager.PRODUCTION
    };
}
