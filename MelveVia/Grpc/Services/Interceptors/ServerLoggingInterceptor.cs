/*
 * gRPC server interceptor that writes an NLog trace entry with the method type and full method
 * name before each unary and server-streaming call. Unary calls also log any exception at error
 * level and rethrow it unchanged.
 */
using Grpc.Core;
using Grpc.Core.Interceptors;
using NLog;

namespace MelveVia.Grpc.Services.Interceptors;

public class ServerLoggingInterceptor : Interceptor
{
    /// <summary>
    /// One static logger, named after the class, is shared by every instance.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetLogger(nameof(ServerLoggingInterceptor));

    public ServerLoggingInterceptor() {}

    public override async Task<TResponse> UnaryServerHandler<TRequest, TResponse>(
        TRequest request, ServerCallContext context, UnaryServerMethod<TRequest, TResponse> continuation)
    {
        _logger.Trace("Invoking server method {MethodType}-{MethodName}", MethodType.Unary, context.Method);
        try
        {
            return await continuation(request, context);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error thrown by " + context.Method + ".");
            // A bare throw keeps the original exception and stack trace for the gRPC pipeline.
            throw;
        }
    }

    public override async Task ServerStreamingServerHandler<TRequest, TResponse>(TRequest request,
        IServerStreamWriter<TResponse> responseStream, ServerCallContext context,
        ServerStreamingServerMethod<TRequest, TResponse> continuation)
    {
        _logger.Trace("Invoking server method {MethodType}-{MethodName}", MethodType.ServerStreaming, context.Method);
        // Exceptions from streaming handlers are not caught here, so this interceptor does not log
        // them. Client-streaming and duplex calls fall through to the base Interceptor without
        // logging.
        await continuation(request, responseStream, context);
    }
}
