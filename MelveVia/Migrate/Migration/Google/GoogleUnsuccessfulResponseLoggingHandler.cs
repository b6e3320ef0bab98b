/*
 * Logs failed Google API HTTP responses at trace level and never asks for a retry.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Google.Apis.Http;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
  public class GoogleUnsuccessfulResponseLoggingHandler : IHttpUnsuccessfulResponseHandler
  {
    private readonly ILogger            _logger;

    public GoogleUnsuccessfulResponseLoggingHandler(ILogger logger)
    {
      _logger = logger;
    }

    public async Task<bool> HandleResponseAsync(HandleUnsuccessfulResponseArgs args)
    {
      try
      {
        // Nothing is read or logged unless tracing is enabled; without a response the status is
        // reported as BadRequest.
        if (_logger.IsTraceEnabled)
        {
          var statusCode = HttpStatusCode.BadRequest;

          if (args != null && args.Response != null)
          {
            statusCode = args.Response.StatusCode;
          }

          if (args != null && args.Request != null)
          {
            string content = null;
            if (args.Request.Content != null)
            {
              content = await args.Request.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            _logger.Trace("Executing request unsuccessful response: StatusCode: {StatusCode}, Uri: {ArgsRequestRequestUri} - Body: {Content}", statusCode, args.Request.RequestUri, content ?? "null");
          }
        }
      }
      catch (Exception ex)
      {
        // Errors while reading the body are logged and swallowed, so logging can't change how the
        // failure is handled.
        _logger.Trace(ex, "Request Unsuccessful");
      }
      // Returning false tells the Google client this handler did not handle the response, so no
      // retry is triggered from here.
      return false;
    }
  }
}
