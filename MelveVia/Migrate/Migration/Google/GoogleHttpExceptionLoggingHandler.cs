using Google.Apis.Http;
using NLog;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Google;

/// <summary>
/// Logging http exceptions. 
/// </summary>
public class GoogleHttpExceptionLoggingHandler : IHttpExceptionHandler
{
    private readonly ILogger _logger;
    /// <summary>
    /// Constructs a handler that writes to the given logger.
    /// </summary>
    public GoogleHttpExceptionLoggingHandler(ILogger logger)
    {
        
            _logger = logger;
    }

    /// <summary>
    /// Logs the failed request and its body at trace level; never handles the exception.
    /// </summary>
    public async Task<bool> HandleExceptionAsync(HandleExceptionArgs args)
    {
        // At any level other than trace, nothing is read or logged.
        if (_logger.IsTraceEnabled)
        {
            try
            {
                if (args != null && args.Request != null)
                {
                    string content = null;
                    // The body is read as a string only when there is content; a missing body is
                    // logged as "null".
                    if (args.Request.Content != null)
                        content = await args.Request.Content.ReadAsStringAsync();
                    _logger.Trace("Executing request failed: {ArgsRequestRequestUri} - Body: {Content}", args.Request.RequestUri, content ?? "null");
                }
            }
            catch (System.Exception ex)
            {
                // A failure while logging is swallowed so it cannot hide the request's own
                // failure.
                _logger.Trace(ex, "Request Failed");
            }
        }
        // Returning false leaves the exception unhandled so the normal failure path and retries
        // still run.
        return false;
    }
}
