using System;
using Grpc.Net.Client.Configuration;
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

    /// <summary>
    /// One retry policy for every method of a channel, built from the retry options: attempts,
    /// backoff from the initial to the maximum seconds by the multiplier, and the status codes
    /// that are retried.
    /// </summary>
    public ServiceConfig GetRetryPolicy()
    {
        var config = _options.Value;
        var retryPolicy = new RetryPolicy
        {
            MaxAttempts = config.MaxAttempts,
            InitialBackoff = TimeSpan.FromSeconds(config.InitialBackoff),
            MaxBackoff = TimeSpan.FromSeconds(config.MaxBackoff),
            BackoffMultiplier = config.BackoffMultiplier,
        };
        foreach (var statusCode in config.GetRetryableStatusCodes())
        {
            retryPolicy.RetryableStatusCodes.Add(statusCode);
        }
        Logger.Trace("Retry policy: {0} attempts, backoff {1}s to {2}s", config.MaxAttempts, config.InitialBackoff, config.MaxBackoff);

        return new ServiceConfig
        {
            MethodConfigs =
            {
                new MethodConfig
                {
                    Names = { MethodName.Default },
                    RetryPolicy = retryPolicy,
                },
            },
        };
    }
}
