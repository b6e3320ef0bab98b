/*
 * Hosts a separate Kestrel HTTP/2 gRPC server on the configured port that exposes only
 * ResultsLogsServiceImplementation. The constructor keeps the config and three backing services.
 * Start builds the server only once: it registers those services as singleton instances, builds
 * the app, maps the implementation and starts the server without waiting for it to finish. The
 * inherited Stop does nothing until Start has set _server.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using NLog;


namespace MelveVia.Grpc.Services.Services;

/// <summary>
/// <c>gRPC</c> results and logs service implementation.
/// </summary>
public class GrpcResultsLogsService : GrpcBaseService, IGrpcResultsLogsService
{
    private readonly IStorageLocationManager _storageLocationManager;
    private readonly ILogProviderFactory _logProviderFactory;
    private readonly IResultsService _resultsService;
    private readonly IGrpcServiceConfig _config;
    private static readonly Logger Log = LogManager.GetLogger(nameof(GrpcResultsLogsService));

    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcResultsLogsService"/> class.
    /// </summary>
    /// <param name="config">Grpc service configuration.</param>
    /// <param name="storageLocationManager">Storage location manager.</param>
    /// <param name="logProviderFactory">Log provider factory.</param>
    /// <param name="resultsService">Results service.</param>
    /// <exception cref="ArgumentNullException">If any parameter is <c>null</c>.</exception>
    public GrpcResultsLogsService(IGrpcServiceConfig config, IStorageLocationManager storageLocationManager, ILogProviderFactory logProviderFactory, IResultsService resultsService)
        : base(Log)
    {
        // The first null argument raises ArgumentNullException with its name, so Start can rely on
        // every field being set.
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _storageLocationManager = storageLocationManager ?? throw new ArgumentNullException(nameof(storageLocationManager));
        _logProviderFactory = logProviderFactory ?? throw new ArgumentNullException(nameof(logProviderFactory));
        _resultsService = resultsService ?? throw new ArgumentNullException(nameof(resultsService));
    }

    /// <summary>
    /// Name of the service.
    /// </summary>
    protected override string ServiceName => nameof(GrpcResultsLogsService);

    /// <summary>
    /// Starts server.
    /// </summary>
    public void Start()
    {
        // The guard makes a second Start call a no-op, so the port is bound only once.
        if (_server == null)
        {
            Log.Info("Starting '{service}' service on adress = '{host}', port = '{port}' ...", ServiceName);
            var builder = CreateBuilder(_config.Port);
            // These registrations must be added before Build. They supply the instances the
            // framework injects into ResultsLogsServiceImplementation when it serves a call.
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _storageLocationManager);
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _logProviderFactory);
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _resultsService);
            _server = builder.Build();
            GrpcEndpointRouteBuilderExtensions.MapGrpcService<ResultsLogsServiceImplementation>(_server);
            // Start returns right after launching the server without awaiting it. The "Started"
            // message is therefore logged before the server has necessarily begun accepting calls.
            _server.RunAsync();
            Log.Info("Started '{service}' service on adress = '{host}', port = '{port}'.", ServiceName, _config.Host, _config.Port);
        }
    }
}
