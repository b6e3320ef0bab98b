using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using NLog;


namespace MelveVia.Grpc.Services.Services;

/// <summary>
/// A base class for <c>gRPC</c> services implementations.
/// </summary>
public abstract class GrpcBaseService
{
    private readonly Logger _logger;
    /// <summary>
    /// This holds the running application once a subclass's Start has built it; null means not yet
    /// started.
    /// </summary>
    protected WebApplication _server = null!;

    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcBaseService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <exception cref="ArgumentNullException">If <c>logger</c> is <c>null</c>.</exception>
    protected GrpcBaseService(Logger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Name of the service.
    /// </summary>
    protected abstract string ServiceName { get; }

    /// <summary>
    /// Creates builder for the service.
    /// </summary>
    /// <param name="port"><c>gRPC</c> server port.</param>
    /// <returns>Web application builder.</returns>
    protected WebApplicationBuilder CreateBuilder(int port)
    {
        var builder = WebApplication.CreateBuilder();
        // Kestrel is bound to the given port on every network interface, not to the configured
        // host.
        WebHostBuilderKestrelExtensions.ConfigureKestrel(builder.WebHost, delegate(Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions kestrel)
        {
            kestrel.ListenAnyIP(port, delegate(Microsoft.AspNetCore.Server.Kestrel.Core.ListenOptions listenOptions)
            {
                // Only HTTP/2 is accepted on this endpoint, because gRPC needs it; HTTP/1.1
                // clients cannot connect.
                listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http2;
            });
        });
        // The options delegate is empty, so the gRPC defaults apply.
        Microsoft.Extensions.DependencyInjection.GrpcServicesExtensions.AddGrpc(builder.Services, delegate (global::Grpc.AspNetCore.Server.GrpcServiceOptions opt) { });
        return builder;
    }

    /// <summary>
    /// Stops <c>gRPC</c> service.
    /// </summary>
    public async Task Stop()
    {
        // When Start was never called, the server is still null and Stop does nothing.
        if (_server != null)
        {
            _logger.Info("Stopping '{service}' service ...", ServiceName);
            // Stopping leaves the server field set, so a later Start on the same instance finds it
            // non-null and does not start again.
            await _server.StopAsync();
            _logger.Info("Stopped '{service}' service.", ServiceName);
        }
    }
}
