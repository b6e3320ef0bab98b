/*
 * Sits in the HTTP handler chain and runs each outgoing request through the injected retry
 * executor, passing "SendAsync" as the operation name. The inner handler's response is returned
 * whatever its status code, so deciding whether to repeat an attempt is left to the executor.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Dropbox;

public class LoggingHandler : DelegatingHandler
{
    /// <summary>
    /// One static logger named "Dropbox", shared by every handler instance.
    /// </summary>
    private static readonly Logger Log = LogManager.GetLogger("Dropbox");

    private readonly Configuration _configuration;

    private readonly IRetryExecuter _retryExecuter;

    /// <summary>
    /// Both dependencies are required; a null argument throws through ThrowIf with the common
    /// null-argument message.
    /// </summary>
    public LoggingHandler(Configuration configuration, IRetryExecuter retryExecuter)
    {
        ThrowIf.Argument.IsNull(configuration, Resources.MigrateCommon_General_Argument_Cannot_Be_Null__Error);
        ThrowIf.Argument.IsNull(retryExecuter,
            Resources.MigrateCommon_General_Argument_Cannot_Be_Null__Error);

        _configuration = configuration;
        _retryExecuter = retryExecuter;
    }

    /// <summary>
    /// A non-OK status does not raise here, so the executor sees it as a returned response, not an
    /// exception.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage httpRequest,
        CancellationToken cancellationToken)
    {
        var result = await _retryExecuter.ExecuteAsync(async () =>
            {
                // Each attempt passes the same request object and cancellation token to the inner
                // handler.
                var response = await base.SendAsync(httpRequest, cancellationToken);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // Extract the response body
                    var body = await response.Content.ReadAsByteArrayAsync()
                        .ConfigureAwait(continueOnCapturedContext: false);
                }

                return response;
            },
            nameof(SendAsync));

        return result;
    }
}
