/*
 * HTTP pipeline stage for Graph requests that routes each send through the injected retry
 * executer; the constructor rejects a null configuration or executer.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

public class LoggingHandler : DelegatingHandler
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(LoggingHandler));
    private readonly Configuration configuration;
    private readonly IRetryExecuter retryExecuter;

    public LoggingHandler(Configuration configuration, IRetryExecuter retryExecuter)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(retryExecuter);
        this.configuration = configuration;
        this.retryExecuter = retryExecuter;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequest, CancellationToken cancellationToken)
    {
        // base.SendAsync passes the request down the rest of the handler chain inside the
        // executer, and every request is tagged with the same fixed label, GraphTestConnection.
        return await retryExecuter.ExecuteAsync(() => base.SendAsync(httpRequest, cancellationToken), "GraphTestConnection").ConfigureAwait(false);
    }
}
