/*
 * Builds the gRPC service objects for the primary, secondary and results/logs roles from
 * dependencies injected once into the constructor. Each build method creates a fresh
 * GrpcServiceConfig tagged with its GrpcServiceType. Every config shares the same guard, port
 * options and retry options. The config is passed, with that role's own dependencies, to a new
 * service instance. Fields are never reassigned after construction, so the build methods can be
 * called in any order and any number of times. Each call returns a new object, while the injected
 * dependencies are shared among all of them.
 */
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using MelveVia.Grpc.Services.Services;
using Microsoft.Extensions.Options;

namespace MelveVia.Grpc.Services.Factories;

public class GrpcServicesFactory : IGrpcServicesFactory
{
    private readonly IPrimaryMigrationService _primaryMigrationService;
    private readonly IEventsSubscriber _eventsSubscriber;
    private readonly ISecondaryMigrationService _secondaryMigrationService;
    private readonly IToolsService _toolsService;
    private readonly ITestConnectionService _testConnectionService;
    private readonly IEmailNotificationsService _emailNotificationsService;
    /// <summary>
    /// Handed to every GrpcServiceConfig built here, so all roles use the same guard instance.
    /// </summary>
    private readonly IPrimaryServiceGuard _primaryServiceGuard;
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly ILogProviderFactory _logProviderFactory;
    private readonly IResultsService _resultService;
    /// <summary>
    /// Both options wrappers are passed on as they are; this class never reads their Value.
    /// </summary>
    private readonly IOptions<GrpcServicePortsConfig> _grpcServicePortsConfig;
    private readonly IOptions<GrpcServiceRetryConfig> _grpcServiceRetryConfig;

    public GrpcServicesFactory(IPrimaryMigrationService primaryMigrationService,
        IEventsSubscriber eventsSubscriber,
        ISecondaryMigrationService secondaryMigrationService,
        IToolsService toolsService,
        ITestConnectionService testConnectionService,
        IEmailNotificationsService emailNotificationsService,
        IPrimaryServiceGuard primaryServiceGuard,
        IStorageLocationManager storageLocationManager,
        ILogProviderFactory logProviderFactory,
        IResultsService resultService,
        IOptions<GrpcServicePortsConfig> grpcServicePortsConfig,
        IOptions<GrpcServiceRetryConfig> grpcServiceRetryConfig)
    {
        // Each argument is checked in field order, so the ArgumentNullException names the first
        // null dependency and a missing registration fails at construction instead of at build
        // time.
        _primaryMigrationService = primaryMigrationService ?? throw new ArgumentNullException(nameof(primaryMigrationService));
        _eventsSubscriber = eventsSubscriber ?? throw new ArgumentNullException(nameof(eventsSubscriber));
        _secondaryMigrationService = secondaryMigrationService ?? throw new ArgumentNullException(nameof(secondaryMigrationService));
        _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
        _testConnectionService = testConnectionService ?? throw new ArgumentNullException(nameof(testConnectionService));
        _emailNotificationsService = emailNotificationsService ?? throw new ArgumentNullException(nameof(emailNotificationsService));
        _primaryServiceGuard = primaryServiceGuard ?? throw new ArgumentNullException(nameof(primaryServiceGuard));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _logProviderFactory = logProviderFactory ?? throw new ArgumentNullException(nameof(logProviderFactory));
        _resultService = resultService ?? throw new ArgumentNullException(nameof(resultService));
        _grpcServicePortsConfig = grpcServicePortsConfig ?? throw new ArgumentNullException(nameof(grpcServicePortsConfig));
        _grpcServiceRetryConfig = grpcServiceRetryConfig ?? throw new ArgumentNullException(nameof(grpcServiceRetryConfig));
    }

    public IGrpcPrimaryMigrationService BuildGrpcPrimaryMigrationService()
    {
        // The primary role gets the widest set of dependencies: migration, events, tools,
        // connection testing and email notifications.
        var serviceConfig = new GrpcServiceConfig(Common.Models.Enums.GrpcServiceType.Primary, _primaryServiceGuard, _grpcServicePortsConfig, _grpcServiceRetryConfig);

        return new GrpcPrimaryMigrationService(serviceConfig, _primaryMigrationService, _eventsSubscriber, _toolsService, _testConnectionService, _emailNotificationsService);
    }

    public IGrpcSecondaryMigrationService BuildGrpcSecondaryMigrationService()
    {
        // Same guard and options as the primary config; only the service type differs, and the
        // service receives just the secondary migration dependency.
        var serviceConfig = new GrpcServiceConfig(Common.Models.Enums.GrpcServiceType.Secondary, _primaryServiceGuard, _grpcServicePortsConfig, _grpcServiceRetryConfig);

        return new GrpcSecondaryMigrationService(serviceConfig, _secondaryMigrationService);
    }

    public IGrpcResultsLogsService BuildResultsLogsService(bool isPrimaryService)
    {
        // Tagged ResultsLogs; the service is given the storage location manager, log provider
        // factory and results service.
        var serviceConfig = new GrpcServiceConfig(Common.Models.Enums.GrpcServiceType.ResultsLogs, _primaryServiceGuard, _grpcServicePortsConfig, _grpcServiceRetryConfig);

        return new GrpcResultsLogsService(serviceConfig, _storageLocationManager, _logProviderFactory, _resultService);
    }
}
