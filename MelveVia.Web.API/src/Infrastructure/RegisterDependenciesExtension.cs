using System;
using System.Security.Claims;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Factories;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Grpc.Services.Services;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph;
using MelveVia.Migrate.Migration.Core.PowerShell;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Migrate.Migration.Core.Utils;
using MelveVia.Migrate.Migration.Core.Windows.StorageLocationManager;
using MelveVia.Migrate.Migration.ExchangeWS.PowerShell;
using MelveVia.Migrate.Migration.PowerShell;
using MelveVia.Migrate.Migration.PowerShell.Exchange;
using MelveVia.Web.API.Helpers;
using MelveVia.Web.API.Helpers.ConfigSettings;
using MelveVia.Web.API.Helpers.ControllerHelpers;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.Services;
using MelveVia.Web.API.Settings;
using MelveVia.Web.API.SignalR;
using MelveVia.Web.API.Utils;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using ObbeNo.Common;
using ObbeNo.Common.EncryptionManager;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.Common.Utils;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.Domain;
using ObbeNo.Domain.Audit;
using ObbeNo.Domain.Connections;
using ObbeNo.Domain.Connections.ParameterModels;
using ObbeNo.Domain.AzureActiveDirectory;
#if NOT_YET_BUILT
using ObbeNo.Domain.BatchConfigSettingsHashing;
#endif
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.ConfigurationManagment.ConnectionBatchColumnPreferences;
using ObbeNo.Domain.CoExistence;
#if NOT_YET_BUILT
using ObbeNo.Domain.Dependencies;
#endif
using ObbeNo.Domain.EmailNotifications;
#if NOT_YET_BUILT
using ObbeNo.Domain.Flamingo;
#endif
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Jwt;
using ObbeNo.Domain.Notification;
using ObbeNo.Domain.License;
using ObbeNo.Domain.MigrationValidation;
using ObbeNo.Domain.MigrationValidation.Interfaces;
using ObbeNo.Domain.MigrationValidation.Validators;
using ObbeNo.Domain.PortalStatistics;
using ObbeNo.Domain.PrimaryServiceRegistry;
using ObbeNo.Domain.Resources;
using ObbeNo.Domain.RetryFailedItems;
using ObbeNo.Domain.Settings;
using ObbeNo.Domain.TotalStatistics;
using ObbeNo.Domain.UsersExport;
using ObbeNo.Domain.Utils;
using ObbeNo.Domain.Validation;
using ObbeNo.Domain.VolumeSizeValidator;
using ObbeNo.Localization;
using ObbeNo.MigrationInterface.Grpc;
using RestSharp;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using ServiceConfig = ObbeNo.MigrationInterface.Grpc.ServiceConfig;

namespace MelveVia.Web.API.Infrastructure
{
    /// <summary>
    /// Extension for registering dependencies
    /// </summary>
    public static class RegisterDependenciesExtension
    {
        /// <summary>
        /// Extension method for registering depdendencies
        /// </summary>
        /// <param name="services">Services collection</param>
        /// <param name="configuration">Configuration service</param>
        /// <returns>Collecion for enriching dependecies</returns>
        public static IServiceCollection AddCustomDependencies(this IServiceCollection services, IConfiguration configuration)
        {
            // Config
            // Lines under NOT_YET_BUILT register classes that are not in the build yet
            // (build/not-yet-built.txt), or that need such classes; they come back with them.
            services.Configure<NotificationConfiguration>(configuration.GetSection(nameof(NotificationConfiguration)));
            // Each options class binds to the configuration section that carries its own class
            // name, so renaming one of these classes also renames the section it reads from.
            services.Configure<GrpcServicePortsConfig>(configuration.GetSection(nameof(GrpcServicePortsConfig)));
            services.Configure<GrpcServiceRetryConfig>(configuration.GetSection(nameof(GrpcServiceRetryConfig)));
            services.Configure<ServiceAuthConfig>(configuration.GetSection(nameof(ServiceAuthConfig)));
            services.Configure<ServiceConfig>(configuration.GetSection(nameof(ServiceConfig)));
            services.Configure<ApiSettings>(configuration.GetSection(nameof(ApiSettings)));
            services.Configure<ApplicationConfig>(configuration.GetSection(nameof(ApplicationConfig)));
            services.Configure<SystemSettings>(configuration.GetSection(nameof(SystemSettings)));

            // DataAccess
            services.AddRepositoryDependencies();

            // Singletons
            services.AddSingleton<IMicrosoftGraphTokenProvider, MicrosoftGraphTokenProvider>();
            // The system clock is registered as TimeProvider so that consumers take time through
            // this service rather than reading the clock directly, and a test can register a
            // different provider here.
            services.AddSingleton<TimeProvider>(TimeProvider.System);
            services.AddSingleton<ICacheProvider, MemoryCacheProvider>();
            services.AddSingleton<IConnectionStringProvider, ConnectionStringProvider>();
            services.AddSingleton<IRetryExecuter, RetryExecuter>();
            services.AddSingleton<IUserInfoProvider, UserInfoProvider>();
            services.AddSingleton<ICacheManager, CacheManager>();
            services.AddSingleton<IAuditManager, AuditManager>();
            services.AddSingleton<IServerLicenseVerifier, ServerLicenseVerifier>();
            services.AddSingleton<ILocalizationProvider, ResourceLocalizationProvider>();
            services.AddSingleton<INotifier, SignalRNotifier>();
            services.AddSingleton<INotificationManager, NotificationManager>();
            services.AddSingleton<INotificationPublisher, NotificationPublisher>();
            services.AddSingleton<ILicenseManager, LicenseManager>();
#if NOT_YET_BUILT
            services.AddSingleton<ICloudHostNameResolver, CloudHostNameResolver>();
#endif
            services.AddSingleton<IPrimaryServiceGuard, PrimaryServiceGuard>();

            services.Configure<FeatureSettings>(configuration.GetSection(nameof(FeatureSettings)));
            // The features object is built by a factory that reads the bound FeatureSettings
            // options. It is created once, on first resolve, and shared from then on.
            services.AddSingleton<IFeaturesConfiguration>(sp =>
            {
                var featureOptions = sp.GetRequiredService<IOptions<FeatureSettings>>();
                return new FeaturesConfiguration(featureOptions);
            });

            services.AddSingleton<IConnectionPlatformsProvider, ConnectionPlatformProvider>();
            services.AddSingleton<IConnectionEncryption, ConnectionEncryption>();
            services.AddSingleton<IPlatformConnectionFilesManager, PlatformConnectionFilesManager>();
            // There is one connection service per pair of settings-parameter type and
            // details-model type. Consumers pick a platform by its closed generic interface, so
            // every pair must be registered exactly once.
            services.AddSingleton<IPlatformConnectionService<AmazonStorageSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsAmazonStorageModel>, AmazonStorageConnectionService>();
            services.AddSingleton<IPlatformConnectionService<GoogleWorkspaceSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleAppsModel>, GoogleWorkspaceConnectionService>();
            services.AddSingleton<IPlatformConnectionService<GoogleCloudSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleCloudStorageModel>, GoogleCloudConnectionService>();
            // Microsoft 365 and its online archive share the same details model and differ only in
            // the parameter type, which keeps the two closed interfaces distinct.
            services.AddSingleton<IPlatformConnectionService<Microsoft365SettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsOfficeModel>, Microsoft365ConnectionService>();
            services.AddSingleton<IPlatformConnectionService<Microsoft365OnlineArchiveSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsOfficeModel>, Microsoft365OnlineArchiveConnectionService>();
            services.AddSingleton<IPlatformConnectionService<GoogleVaultSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleVaultModel>, GoogleVaultConnectionService>();
            services.AddSingleton<IPlatformConnectionService<GoogleTakeoutSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsGoogleTakeoutModel>, GoogleTakeoutConnectionService>();
            services.AddSingleton<IPlatformConnectionService<BoxSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsBoxModel>, BoxConnectionService>();
            services.AddSingleton<IPlatformConnectionService<DropboxSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsDropboxModel>, DropboxConnectionService>();
            services.AddSingleton<IPlatformConnectionService<FileSystemSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsFileSystemModel>, FileSystemConnectionService>();
            services.AddSingleton<IPlatformConnectionService<DummySettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsDummyPlatformModel>, DummyPlatformConnectionService>();
            services.AddSingleton<IPlatformConnectionService<ImapSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsImapModel>, ImapConnectionService>();
            services.AddSingleton<IPlatformConnectionService<PstArchiveSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsPstArchiveModel>, PstArchiveConnectionService>();
            services.AddSingleton<IPlatformConnectionService<SharepointSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsSharePointModel>, SharepointConnectionService>();
            services.AddSingleton<IPlatformConnectionService<ZimbraSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsZimbaModel>, ZimbraConnectionService>();
            services.AddSingleton<IPlatformConnectionService<AzureStorageSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsAzureStorageModel>, AzureStorageConnectionService>();
            services.AddSingleton<IPlatformConnectionService<MailArchiveSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsMailArchiveModel>, MailArchiveConnectionService>();
            services.AddSingleton<IPlatformConnectionService<HostedMicrosoftExchangeSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsHostedExchangeModel>, HostedMicrosoftExchangeConnectionService>();
            services.AddSingleton<IPlatformConnectionService<ExchangeSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsExchangeModel>, ExchangeConnectionService>();
            // Scalix and Oracle Communications have connection controllers too (their platforms are
            // obsolete and hidden from the catalogue).
            services.AddSingleton<IPlatformConnectionService<ScalixSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsScalixModel>, ScalixConnectionService>();
            services.AddSingleton<IPlatformConnectionService<OracleCommunicationsSettingsParams, ObbeNo.Domain.ConfigurationModels.Connections.ConnectionDetailsOracleCommunicationsModel>, OracleCommunicationsConnectionService>();
            // WindowsStorageLocationManager is in no file: the engine's StorageLocationManager is the
            // storage location manager of the programs.
            services.AddSingleton<IStorageLocationManager, MelveVia.Migrate.Migration.Core.StorageLocationManager.StorageLocationManager>();
            // The throttling manager is transient, so every resolve creates a new instance.
            services.AddTransient<IThrottlingNotificationManager, ThrottlingNotificationManager>();
            // This delegate lets singletons ask for a new throttling manager on each call instead
            // of holding one instance for the whole life of the process. It resolves from the
            // provider that built the singleton.
            services.AddSingleton<Func<IThrottlingNotificationManager>>(sp =>
                () => sp.GetRequiredService<IThrottlingNotificationManager>());
            services.AddSingleton<IGrpcClientsFactory, GrpcClientsFactory>();
            // The tools client is built once by the gRPC factory, and that single instance is
            // reused for the life of the process.
            services.AddSingleton<IToolsService>(sp => sp.GetRequiredService<IGrpcClientsFactory>().BuildToolsClientService());
            services.Configure<NotificationConfiguration>(configuration.GetSection(typeof(NotificationConfiguration).Name));

            // Scoped
#if NOT_YET_BUILT
            services.AddScoped<IDataAccessDependencies, DataAccessDependencies>();
#endif
            services.AddSingleton<ObbeNo.Domain.Interfaces.IConfigurationProvider, ObbeNo.Domain.ConfigurationManagment.ConfigurationProvider>();
            services.AddSingleton<IApplicationHelper, ApplicationHelper>();
            services.AddScoped<IUserInfoHelper, UserInfoHelper>();
            services.AddScoped<Utils.IJwtUtils, Utils.JwtUtils>();
            services.AddSingleton<IVolumeCapRequester, VolumeCapRequester>();
            // Each resolve creates a new RestClient, so no client state is shared between
            // consumers.
            services.AddTransient<IRestClient>(sp => new RestClient());
            services.AddSingleton<IConnectionsHelper, ConnectionsHelper>();
#if NOT_YET_BUILT
            services.AddScoped<IConnectionBatchesProgressHelper, ConnectionBatchesProgressHelper>();
#endif
            services.AddSingleton<IBatchConfigSettingsHelper, BatchConfigSettingsHelper>();
            services.AddScoped<IUserProfileHelper, UserProfileHelper>();
            services.AddScoped<IAdminUserHelper, AdminUserHelper>();
            services.AddScoped<IAdminAuditHelper, AdminAuditHelper>();
            services.AddSingleton<IUploadedFileChecker, UploadedFileChecker>();
            services.AddSingleton<IFileUploadHelper, FileUploadHelper>();
            services.AddSingleton<IDomainReplacementHelper, DomainReplacementHelper>();
            services.AddSingleton<ISettingsMetadataResolver, SettingsMetadataResolver>();
            services.AddSingleton<IConnectionConfigurationHelper, ObbeNo.Domain.ConfigurationManagment.ConnectionConfigurationHelper>();
            services.AddSingleton<IPowerShellExecuterFactory, ExchangePowerShellExecuterFactory>();
            services.AddSingleton<IExchangePowershellUtil, ExchangePowershellUtil>();
            services.AddSingleton<IArchiveHelper, ArchiveHelper>();
            services.AddSingleton<IDropboxConnectionHelper, DropboxConnectionHelper>();
            services.AddSingleton<IDbAccessCreator, DbAccessCreator>();
            services.AddSingleton<ObbeNo.Domain.Resources.ResourcesFolter.IResourcesManager, ObbeNo.Domain.Resources.ResourcesManager>();
            services.AddSingleton<IConfigurationFilesManager, ObbeNo.Domain.ConfigurationManagment.ConfigurationFilesManager>();
            services.AddSingleton<IOfficeCoExistenceUtils, OfficeCoExistenceUtils>();
            services.AddSingleton<ObbeNo.DataAccess.Repositories.Interfaces.IOfficeCoExistenceRepository, ObbeNo.DataAccess.PostgreRepositories.OfficeCoExistenceRepositoryPostgre>();
            services.AddSingleton<IScheduleMigrationHelper, ScheduleMigrationHelper>();
            services.AddSingleton<IMigrationReadinessHelper, MigrationReadinessHelper>();
            services.AddSingleton<IPowerShellUtil, AzureAdPowerShellUtil>();
            services.AddSingleton<IEmailTemplatesHelper, EmailTemplatesHelper>();
            services.AddSingleton<IEmailNotificationsManager, EmailNotificationsManager>();
            services.AddSingleton<IEnvironmentScanHelper, EnvironmentScanHelper>();
            services.AddSingleton<IPowerShellFunctionExecutor, PowerShellFunctionExecutor>();
            services.AddSingleton<ITotalStatisticsFactory, TotalStatisticsFactory>();
            services.AddSingleton<IStatisticsHelper, StatisticsHelper>();
            services.AddSingleton<ObbeNo.DataAccess.Repositories.Interfaces.IMigrationResultRepository, ObbeNo.DataAccess.Repositories.MigrationResultHddRepository>();
            services.AddSingleton<IPlatformConnectionCreator, PlatformConnectionCreator>();
            services.AddScoped<IConfigurationHelper, Helpers.ControllerHelpers.ConfigurationHelper>();
            services.AddSingleton<IAllowedActionsHelper, AllowedActionsHelper>();
            services.AddSingleton<IUserManager, UserManager>();
            services.AddSingleton<IConnectionsProjectHelper, ConnectionsProjectHelper>();
            services.AddSingleton<IConnectionBatchesHelper, ConnectionBatchesHelper>();
            services.AddSingleton<IBatchMigrationItemsHelper, BatchMigrationItemsHelper>();
            services.AddSingleton<IMigrationItemScopeResolver, MigrationItemScopeResolver>();
            services.AddSingleton<IAzureAdService, AzureAdService>();
            services.AddSingleton<IConnectionBatchUserColumnPreferencesService, ConnectionBatchUserColumnPreferencesService>();
            services.AddSingleton<IConfigurationUploader, ConfigurationUploader>();
            services.AddSingleton<ILicenseValidator, LicenseValidator>();
            services.AddSingleton<IRemoteConnectionHelper, RemoteConnectionHelper>();
            services.AddSingleton<IProjectMaintenanceHelper, ProjectMaintenanceHelper>();
            services.AddSingleton<IServiceManagerHelper, ServiceManagerHelper>();
            services.AddSingleton<INotificationsHelper, NotificationsHelper>();
            services.AddSingleton<ILicenseHelper, LicenseHelper>();
            services.AddSingleton<IWebEventsToBrowser, WebEventsToBrowser>();
            services.AddSingleton<ITestConnectionHelper, TestConnectionHelper>();
            services.AddSingleton<IServiceSettingsManager, ServiceSettingsManager>();
            services.AddSingleton<IServiceSettingsHelper, ServiceSettingsHelper>();
            // Jwt
            services.AddKeyedSingleton<IJwtSecretProvider>(AppMetadataType.ManagementServer,
                (sp, _) => ActivatorUtilities.CreateInstance<JwtSecretProvider>(sp, AppMetadataType.ManagementServer, InstanceIdSource.Portal));
            services.AddKeyedSingleton<IJwtSecretProvider>(AppMetadataType.ProcessServer,
                (sp, _) => ActivatorUtilities.CreateInstance<JwtSecretProvider>(sp, AppMetadataType.ProcessServer, InstanceIdSource.Portal));

            services.AddSingleton<ObbeNo.Domain.Connections.Helpers.IConnectionNameValidator, ObbeNo.Domain.Connections.Helpers.ConnectionNameValidator>();
            // Migration validation pipeline registrations
            services.AddSingleton(typeof(IMigrationLicenceValidator<>), typeof(MigrationLicenseValidator<>));
            services.AddSingleton(typeof(IMigrationStateValidator<>), typeof(MigrationStateValidator<>));
            services.AddSingleton(typeof(IMigrationSchedulingValidator<>), typeof(MigrationSchedulingValidator<>));
            services.AddSingleton(typeof(IMigrationVolumeCapValidator<>), typeof(MigrationVolumeCapValidator<>));
            services.AddSingleton(typeof(IMigrationPlatformSettingsValidator<>), typeof(MigrationPlatformSettingsValidator<>));
            services.AddSingleton(typeof(IMigrationItemsValidator<>), typeof(MigrationItemsValidator<>));
            services.AddSingleton(typeof(IMigrationCoExistenceValidator<>), typeof(MigrationCoExistenceValidator<>));
            services.AddSingleton(typeof(IMigrationRetryFailedItemsValidator<>), typeof(MigrationRetryFailedItemsValidator<>));
            // The two validator factories are told apart only by the generic argument of
            // IMigrationValidatorFactory: one serves migration start and the other serves schedule
            // extraction.
            services.AddSingleton<IMigrationValidatorFactory<IMigrationStartValidator>, MigrationValidatorFactory>();
            services.AddSingleton<IMigrationValidatorFactory<IMigrationScheduleExtractValidator>, ScheduleMigrationValidatorFactory>();
            services.AddSingleton<IRetryFailedItemsSupportService, RetryFailedItemsSupportService>();
            services.AddSingleton<IRetryFailedItemsGuardFactory, RetryFailedItemsGuardFactory>();
            services.AddScoped<IConfigurationPreprocessor, ConfigurationPreprocessor>();
            services.AddSingleton<IModelValidationService, ObbeNo.Domain.Validation.FluentValidationModelValidator>();
            services.AddSingleton<IPortalStatisticsFetcher, PortalStatisticsFetcher>();
            services.AddSingleton<IDomainStatisticsHelper, DomainStatisticsHelper>();
            services.AddSingleton<ISystemHelper, SystemHelper>();
#if NOT_YET_BUILT
            services.AddSingleton<IBatchConfigSettingsHasher, BatchConfigSettingsHasher>();
#endif

            // Return the service collection to complete the registration
            return services;
        }

        /// <summary>
        /// Registers Identity services for authentication and authorization.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <param name="configuration">The configuration object.</param>
        /// <returns>The modified service collection.</returns>
        public static IServiceCollection RegisterIdentity(this IServiceCollection services, IConfiguration configuration, bool isDevelopment)
        {
            ThrowIf.Argument.IsNull(services, nameof(services));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(isDevelopment, nameof(isDevelopment));

            // Service registration
            services.AddIdentity<UserEntry, IdentityRole<Guid>>(static o =>
            {
                // Users can sign in without a confirmed email address.
                o.SignIn.RequireConfirmedEmail = false;
                // Passwords shorter than 12 characters are rejected at account creation and on
                // password change.
                o.Password.RequiredLength = 12;
            })
                .AddEntityFrameworkStores<AppDbContext>()
                .AddDefaultTokenProviders();

            services.AddAuthentication(static options =>
            {
                // Bearer is the default for authenticating, for challenging and for everything
                // else. The service and Flamingo schemes below take effect only where they are
                // asked for by name.
                options.DefaultAuthenticateScheme = AuthenticationSchemes.Bearer;
                options.DefaultChallengeScheme = AuthenticationSchemes.Bearer;
                options.DefaultScheme = AuthenticationSchemes.Bearer;
            })
                .AddJwtBearer(options =>
                {
                    // Outside development, the metadata address used to fetch signing information
                    // must be HTTPS.
                    if (isDevelopment)
                    {
                        options.RequireHttpsMetadata = false;
                    }
                    else
                    {
                        options.RequireHttpsMetadata = true;
                    }

                    // The validated raw token is kept in the authentication properties, so code
                    // later in the request can read it back.
                    options.SaveToken = true;
                    // These flags only switch validation on. The issuer, audience and signing keys
                    // checked against are not set in this lambda. This instance also replaces any
                    // validation parameters set before this lambda runs.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuer = true,
                        ValidateAudience = true,
                        ValidateLifetime = true,
                        ClockSkew = TimeSpan.Zero,
                        ValidateIssuerSigningKey = true
                    };
                    options.Events = new JwtBearerEvents
                    {
                        // 1. Extract token from header OR query string
                        OnMessageReceived = context =>
                        {
                            // Tokens are read here only for hub paths. On other paths
                            // context.Token stays unset, and the handler then reads the
                            // Authorization header on its own.
                            var path = context.HttpContext.Request.Path;

                            // A. Check Query String (for WebSockets/SignalR)
                            if (!string.IsNullOrEmpty(path) && path.StartsWithSegments(AppRoutes.Hubs))
                            {
                                // Hub connections pass the token in the query string, because
                                // browser WebSocket connections cannot send custom headers.
                                var accessToken = context.Request.Query[SignalR.NotificationHub.ParameterAccessToken];

                                if (!string.IsNullOrEmpty(accessToken))
                                {
                                    // When both are present, the query-string token takes priority
                                    // over the Authorization header.
                                    context.Token = accessToken;
                                }
                                else
                                {
                                    // B. Manually check Header (if OnMessageReceived didn't catch it automatically)
                                    var header = context.Request.Headers.Authorization.ToString();
                                    // The scheme prefix is compared without regard to case, so
                                    // "bearer x" is accepted as well.
                                    if (!string.IsNullOrEmpty(header) && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // The value 7 is the length of "Bearer " including the
                                        // trailing space. Trim removes any extra spaces before the
                                        // token itself.
                                        context.Token = header.Substring(7).Trim();
                                    }
                                }
                            }

                            // This event only decides where the token comes from. Validation
                            // happens afterwards and uses the parameters set above.
                            return Task.CompletedTask;
                        },

                        // 2. Perform the security check BEFORE accepting the token
                        OnTokenValidated = async context =>
                        {
                            // Check "fast and no security" claim
                            var hasNoSecurityClaim = context.Principal?.HasClaim(AppClaims.Type, AppClaims.FastNoSecurity) ?? false;
                            // The route check is repeated here because validation can run on any
                            // path, not only on the hub paths handled above.
                            var currentPath = context.HttpContext.Request.Path;
                            var isHubPath = currentPath.StartsWithSegments(AppRoutes.Hubs);

                            // The fast_no_security claim and the hub routes go strictly together.
                            // A token that carries the claim is refused on every non-hub path.
                            if (hasNoSecurityClaim && !isHubPath)
                            {
                                context.Fail("Token with 'fast_no_security' claim can only be used for SignalR Web API controllers!");
                                return;
                            }
                            // In the other direction, a hub path accepts only tokens that carry
                            // the claim, so a normal sign-in token cannot open a hub connection.
                            if (isHubPath && !hasNoSecurityClaim)
                            {
                                context.Fail("Token without 'fast_no_security' claim cannot be used for SignalR Web API controllers!");
                                return;
                            }

                            // Every token that gets this far pays for a user lookup in the
                            // database, so a user deactivated after the token was issued is
                            // refused before the token expires.
                            var userId = context.Principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
                            if (string.IsNullOrEmpty(userId))
                            {
                                // A token without a name identifier claim is accepted without the
                                // deactivation check.
                                return;
                            }

                            // The user manager is taken from the request scope because its store
                            // uses the scoped database context.
                            var userManager = context.HttpContext.RequestServices.GetRequiredService<UserManager<UserEntry>>();
                            var user = await userManager.FindByIdAsync(userId);

                            // A user id that no longer matches any stored user fails in the same
                            // way as a permanent lockout.
                            if (user == null || user.IsPermanentlyLockedOut())
                            {
                                context.Fail("User is deactivated.");
                            }
                        }
                    };
                })
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, ServiceAuthenticationHandler>(ServiceAuthenticationHandler.SchemeName, _ => { })
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, FlamingoAuthenticationHandler>(FlamingoAuthenticationHandler.SchemeName, _ => { });

            services.AddSingleton<IFlamingoSigningKeyProvider, FlamingoSigningKeyProvider>();
            // Options configurators run in the order they are registered, so this one runs after
            // the AddJwtBearer lambda and can change the values set there.
            services.ConfigureOptions<JwtBearerOptionsConfigurator>();
            // Claims transformation runs on every authenticate call, which can happen more than
            // once per request, so the transformation must give the same result if applied again.
            services.AddScoped<IClaimsTransformation, UserClaimsTransformation>();

            // Add authorization middleware
            services.AddAuthorization(static options =>
            {
                // Any endpoint without its own authorization metadata requires a signed-in user.
                // An endpoint is reachable anonymously only when it is marked to allow anonymous
                // access.
                options.FallbackPolicy = new AuthorizationPolicyBuilder()
                    .RequireAuthenticatedUser()
                    .Build();
            });

            // This runs in addition to the options set in the AddIdentity call above, and both
            // apply to the same IdentityOptions.
            services.Configure<IdentityOptions>(options =>
            {
                // User names may contain only letters, digits and the characters -._@+, as the
                // user request validators allow (with ".@_-" alone no user name with a letter
                // could be created).
                options.User.AllowedUserNameCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._@+";
                // Creating a second user with an email address that is already in use fails
                // validation.
                options.User.RequireUniqueEmail = true;

                // Account lockout configuration
                options.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromMinutes(Common.WebConstants.DEFAULT_LOCKOUT_TIME_SPAN);
                options.Lockout.MaxFailedAccessAttempts = Common.WebConstants.MAX_FAILED_ACCESS_ATTEMPTS;
                options.Lockout.AllowedForNewUsers = true;
            });

            // Register the EmailSender service
            services.AddTransient<IEmailSender<UserEntry>, EmailSender>();

            // Jwt helpers
            services.AddScoped<Utils.IJwtUtils, Utils.JwtUtils>();
            // These helpers are scoped, so each request gets its own instances.
            services.AddScoped<IAuthHelper, AuthHelper>();
            services.AddScoped<IRefreshTokenRevocationService, RefreshTokenRevocationService>();
            // This registers IHttpContextAccessor, giving services created outside a controller
            // access to the current request.
            services.AddHttpContextAccessor();

            // Return the modified service collection
            return services;
        }
    }
}
