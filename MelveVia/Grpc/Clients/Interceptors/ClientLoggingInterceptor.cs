/*
 * Logs, at trace level, the service name, method type and method name of each outgoing unary and
 * server-streaming gRPC call, then hands the call on unchanged. Other call kinds fall through to
 * the base Interceptor, which passes them on without logging.
 */
using Grpc.Core.Interceptors;
using NLog;

namespace MelveVia.Grpc.Clients.Interceptors;

public class ClientLoggingInterceptor : Interceptor
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(ClientLoggingInterceptor));

    public override global::Grpc.Core.AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncUnaryCallContinuation<TRequest, TResponse> continuation)
    {
        Logger.Trace("[Service-Name]: {serviceName}, [Method-Type]: {type}, [Method-Name]: {name}",
            context.Method.ServiceName,
            context.Method.Type, context.Method.Name);

        // Returning the continuation's call object directly leaves the response, headers and
        // status unchanged for the caller.
        return continuation(request, context);
    }

    public override global::Grpc.Core.AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(
        TRequest request,
        ClientInterceptorContext<TRequest, TResponse> context,
        AsyncServerStreamingCallContinuation<TRequest, TResponse> continuation)
    {
        Logger.Trace("[Service-Name]: {serviceName}, [Method-Type]: {type}, [Method-Name]: {name}",
            context.Method.ServiceName,
            context.Method.Type, context.Method.Name);

        return continuation(request, context);
    }
}
