using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Services.Interfaces;
using Grpc.AspNetCore.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using NLog;


namespace MelveVia.Grpc.Services.Services;

/// <summary>
/// <c>gRPC</c> secondary migration service implementation.
/// </summary>
public class GrpcSecondaryMigrationService : GrpcBaseService, IGrpcSecondaryMigrationService
{
    private readonly ISecondaryMigrationService _secondaryMigrationService;
    private readonly IGrpcServiceConfig _config;
    private static readonly Logger Log = LogManager.GetLogger(nameof(GrpcSecondaryMigrationService));

    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcSecondaryMigrationService"/> class.
    /// </summary>
    /// <param name="config">Grpc service configuration.</param>
    /// <param name="secondaryMigrationService">Secondary migration service.</param>
    /// <exception cref="ArgumentNullException">If any parameter is <c>null</c>.</exception>
    public GrpcSecondaryMigrationService(IGrpcServiceConfig config, ISecondaryMigrationService secondaryMigrationService)
        : base(Log)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _secondaryMigrationService = secondaryMigrationService ?? throw new ArgumentNullException(nameof(secondaryMigrationService));
    }

    /// <summary>
    /// Name of the service.
    /// </summary>
    protected override string ServiceName => nameof(GrpcSecondaryMigrationService);

    /// <summary>
    /// Starts server.
    /// </summary>
    public void Start()
    {
        if (_server == null)
        {
            // The host and port placeholders receive no arguments in this start message.
            Log.Info("Starting '{service}' service on adress = '{host}', port = '{port}' ...", ServiceName);
            var builder = CreateBuilder(_config.Port);
            // Only the secondary migration service is registered, so it is the only dependency the
            // mapped implementation can resolve from this server.
            ServiceCollectionServiceExtensions.AddSingleton(builder.Services, _secondaryMigrationService);
            _server = builder.Build();
            GrpcEndpointRouteBuilderExtensions.MapGrpcService<SecondaryMigrationServiceImplementation>(_server);
            // The task is not awaited, so this runs in the background until Stop is called, and
            // the next log line does not prove the port is bound.
            _server.RunAsync();
            Log.Info("Started '{service}' service on adress = '{host}', port = '{port}'.", ServiceName, _config.Host, _config.Port);
        }
    }
}
