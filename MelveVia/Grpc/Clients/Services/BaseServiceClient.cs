using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using MelveVia.Grpc.Clients.Interceptors;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using Grpc.Core;
using Grpc.Core.Interceptors;
using Grpc.Net.Client;
using Grpc.Net.Client.Configuration;

namespace MelveVia.Grpc.Clients.Services;

/// <summary>
/// Base for gRPC clients: builds an intercepted channel with the retry service config and gives
/// each call a deadline.
/// </summary>
public abstract class BaseServiceClient
{
    private readonly int _defaultDeadlineTimeoutSeconds;

    protected readonly IGrpcServiceConfig _serviceConfig;

    private readonly ServiceConfig _serviceRetryPolicy;
    private GrpcServiceExecuter _grpcServiceExecuter;

    public BaseServiceClient(IGrpcServiceConfig serviceConfig, bool keepTrackDeadlineTimeoutErrors = false)
    {
        _serviceConfig = serviceConfig ?? throw new ArgumentNullException(nameof(serviceConfig));

        _serviceRetryPolicy = new RetryConfigProvider(serviceConfig.RetryConfig).GetRetryPolicy();
        // The deadline seconds come from the retry config's Timeout value.
        _defaultDeadlineTimeoutSeconds = _serviceConfig.RetryConfig.Value.Timeout;

        if (keepTrackDeadlineTimeoutErrors)
        {
            // Both branches pass 3600 and 5; only the error-tracking flag differs.
            SetGrpcServiceExecuter(new GrpcServiceExecuter(true, 3600, 5));
        }
        else
        {
            SetGrpcServiceExecuter(new GrpcServiceExecuter(false, 3600, 5));
        }
    }

    /// <summary>
    /// Each read makes a new deadline from the current time, so it should be read per call, not
    /// cached.
    /// </summary>
    protected CallOptions CallOptions => new(deadline: DateTime.UtcNow.AddSeconds(_defaultDeadlineTimeoutSeconds));

    public GrpcServiceExecuter GrpcServiceExecuter => _grpcServiceExecuter;

    private void SetGrpcServiceExecuter(GrpcServiceExecuter grpcServiceExecuter)
    {
        _grpcServiceExecuter = grpcServiceExecuter;
    }

    protected CallInvoker BuildChannelCallInvoker(string host, int port)
    {
#if NETFRAMEWORK
        // .NET Framework's (and Mono's) HttpClient has no HTTP/2: the console's channel is Grpc.Core's.
        return new Channel(host, port, ChannelCredentials.Insecure).Intercept(new ClientLoggingInterceptor());
#endif
        var handler = new HttpClientHandler();

        // Plain HTTP with insecure credentials; the channel's transport is unencrypted.
        var httpUrl = $"{Uri.UriSchemeHttp}://{host}:{port}";

        return GrpcChannel.ForAddress(httpUrl, new GrpcChannelOptions
        {
            HttpHandler = handler,
            ServiceConfig = _serviceRetryPolicy,
            Credentials = ChannelCredentials.Insecure
        }).Intercept(new ClientLoggingInterceptor());
    }

    protected static string BuildActionInfo([CallerMemberName] string actionName = "")
    {
        return $"Action/Method: {actionName}";
    }
}
