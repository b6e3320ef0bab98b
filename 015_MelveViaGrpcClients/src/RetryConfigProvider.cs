using System;
using MelveVia.Grpc.Common.Configs;
using Microsoft.Extensions.Options;
using NLog;

/// <summary>
/// Keeps the retry options in a static field, so the most recently built instance sets them for
/// all.
/// </summary>
internal sealed class RetryConfigProvider
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(RetryConfigProvider));
    private static IOptions<GrpcServiceRetryConfig> _options;

    public RetryConfigProvider(IOptions<GrpcServiceRetryConfig> options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }
}
