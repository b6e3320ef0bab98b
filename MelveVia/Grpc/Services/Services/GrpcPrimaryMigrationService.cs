/*
 * Hosts a Kestrel HTTP/2 gRPC server on the configured port that exposes four RPC implementations:
 * migration, tools, test connection and email notification. The constructor keeps the config and
 * five backing services. Start builds the app with the base CreateBuilder and registers each
 * backing service as a singleton instance, so the framework can inject them into the
 * implementations it creates. It then maps the four implementations and launches the server. Start
 * does nothing once _server is set, and the inherited Stop shuts the server down.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NLog;


namespace MelveVia.Grpc.Services.Services;

/// <summary>
/// <c>gRPC</c> migration service implementation.
/// </summary>
public class GrpcPrimaryMigrationService : GrpcBaseService, IGrpcPrimaryMigrationService
{
    private readonly IPrimaryMigrationService _primaryMigrationService;
    private readonly IGrpcServiceConfig _grpcServiceConfig;
    private readonly IEventsSubscriber _eventsSubscriber;
    private readonly IToolsService _toolsService;
    private readonly ITestConnectionService _testConnectionService;
    private readonly IEmailNotificationsService _emailNotificationService;
    /// <summary>
    /// The logger is static because the constructor passes it to base(Log), and a constructor
    /// initializer cannot reference instance members. The same logger writes Start's messages.
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger(nameof(GrpcPrimaryMigrationService));

    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcPrimaryMigrationService"/> class.
    /// </summary>
    /// <param name="grpcServiceConfig">Grpc service configuration.</param>
    /// <param name="primaryMigrationService">Primary migration service.</param>
    /// <param name="eventsSubscriber">Events subscriber.</param>
    /// <param name="toolsService">Tools service.</param>
    /// <param name="testConnectionService">Test connection service.</param>
    /// <param name="emailNotificationService">Email notification service.</param>
    /// <exception cref="ArgumentNullException">If any parameter is <c>null</c>.</exception>
    public GrpcPrimaryMigrationService(IGrpcServiceConfig grpcServiceConfig, IPrimaryMigrationService primaryMigrationService, IEventsSubscriber eventsSubscriber, IToolsService toolsService,
        ITestConnectionService testConnectionService, IEmailNotificationsService emailNotificationService)
        : base(Log)
    {
        // Each argument is checked in order, so the first null one raises ArgumentNullException
        // with its name and no field is left holding null.
        _grpcServiceConfig = grpcServiceConfig ?? throw new ArgumentNullException(nameof(grpcServiceConfig));
        _primaryMigrationService = primaryMigrationService ?? throw new ArgumentNullException(nameof(primaryMigrationService));
        _eventsSubscriber = eventsSubscriber ?? throw new ArgumentNullException(nameof(eventsSubscriber));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _testConnectionService = testConnectionService ?? throw new ArgumentNullException(nameof(testConnectionService));
        _emailNotificationService = emailNotificationService ?? throw new ArgumentNullException(nameof(emailNotificationService));
    }

    /// <summary>
    /// Name of the service.
    /// </summary>
    protected override string ServiceName => nameof(GrpcPrimaryMigrationService);

    /// <summary>
    /// Starts server.
    /// </summary>
    public void Start()
    {
        // Once the app has been built, later Start calls skip all of this, so repeated calls never
        // build or bind a second server.
        if (_server == null)
        {
            Log.Info("Starting '{service}' service on adress = '{host}', port = '{port}' ...", ServiceName);
            var builder = CreateBuilder(_grpcServiceConfig.Port);
            // Registrations must come before builder.Build(), because the service collection is
            // fixed once the app exists. These exact instances are what the implementations
            // receive; for example, EmailNotificationServiceImplementation gets
            // _emailNotificationService through its constructor.
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _primaryMigrationService);
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _toolsService);
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _testConnectionService);
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _emailNotificationService);
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _eventsSubscriber);
            _server = builder.Build();
            // Mapping needs the built app, so these calls follow Build. Each call exposes one
            // implementation's RPC methods as endpoints on the server.
            GrpcEndpointRouteBuilderExtensions.MapGrpcService<MigrationServiceImplementation>(_server);
            GrpcEndpointRouteBuilderExtensions.MapGrpcService<ToolsServiceImplementation>(_server);
            GrpcEndpointRouteBuilderExtensions.MapGrpcService<TestConnectionServiceImplementation>(_server);
            GrpcEndpointRouteBuilderExtensions.MapGrpcService<EmailNotificationServiceImplementation>(_server);
            // RunAsync is not awaited, so Start returns while the server keeps running in the
            // background until the inherited Stop calls StopAsync on _server.
            _server.RunAsync();
            Log.Info("Started '{service}' service on adress = '{host}', port = '{port}'.", ServiceName, _grpcServiceConfig.Host, _grpcServiceConfig.Port);
        }
    }
}
