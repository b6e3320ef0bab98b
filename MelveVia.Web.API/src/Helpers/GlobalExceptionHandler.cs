/*
 * Converts exceptions reaching the ASP.NET Core exception-handling middleware into ProblemDetails
 * JSON responses. TryHandleAsync logs the exception with a trace ID, walks an ordered chain of
 * type checks to pick title, status and usually a type URL from GetUrl, then decides whether the
 * exception's own message is shown or replaced by generic text quoting the trace ID. It writes the
 * response itself and reports the exception as handled.
 */
using MelveVia.Migrate.Common;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel;
using System.Diagnostics;
using ObbeNo.Domain.AzureActiveDirectory;
using ObbeNo.Domain.Utils;

namespace MelveVia.Web.API.Helpers
{
    public class GlobalExceptionHandler : IExceptionHandler
    {
        private readonly ILogger<GlobalExceptionHandler> logger;

        public GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
        {
            // Prefers the current activity ID, falling back to the request's TraceIdentifier; the
            // same value is logged, returned as traceId and quoted in the generic message, so a
            // response can be matched to its log entry.
            var traceId = Activity.Current?.Id ?? httpContext.TraceIdentifier;

            this.logger.LogError(exception, "Unhandled exception occurred. Message: {Message}. TraceId: {TraceId}", exception.Message, traceId);

            var problemDetails = new ProblemDetails
            {
                Instance = httpContext.Request.Path
            };

            // Determine status code based on exception type
            var isClientError = true;

            // The first matching branch wins. isClientError starts true, meaning the message is
            // shown; only the not-found and final branches can set it false.
            if (exception is BadRequestException
                or InvalidDataValueException
                or InvalidEnumArgumentException
                or ConfigurationException
                or InvalidFilePathException)
            {
                problemDetails.Title = "Bad Request";
                problemDetails.Status = StatusCodes.Status400BadRequest;
                problemDetails.Type = GetUrl(httpContext, "/problems/bad-request");
            }
            else if (exception is ConflictException)
            {
                problemDetails.Title = "Conflict";
                problemDetails.Status = StatusCodes.Status409Conflict;
                problemDetails.Type = GetUrl(httpContext, "/problems/conflict");
            }
            else if (exception is NotFoundException or FileNotFoundException)
            {
                // FileNotFoundException shares the 404 status but counts as server-side, so its
                // message is replaced by the generic text.
                isClientError = exception is NotFoundException;
                problemDetails.Title = "Not Found";
                problemDetails.Status = StatusCodes.Status404NotFound;
                problemDetails.Type = GetUrl(httpContext, "/problems/not-found");
            }
            else if (exception is UnauthorizedException)
            {
                problemDetails.Title = "Unauthorized";
                problemDetails.Status = StatusCodes.Status401Unauthorized;
                problemDetails.Type = GetUrl(httpContext, "/problems/unauthorized");
            }
            else if (exception is ForbiddenException)
            {
                problemDetails.Title = "Forbidden";
                problemDetails.Status = StatusCodes.Status403Forbidden;
                problemDetails.Type = GetUrl(httpContext, "/problems/forbidden");
            }
            else if (exception is AzureAdNotAuthorizedException)
            {
                problemDetails.Title = "Unauthorized (Azure AD)";
                problemDetails.Status = StatusCodes.Status202Accepted;
            }
            else if (exception is PrimaryServiceUnavailableException)
            {
                problemDetails.Title = "Service Unavailable (Primary)";
                problemDetails.Status = StatusCodes.Status503ServiceUnavailable;
            }
            else
            {
                // Unknown exceptions become 500 with a hidden message; only
                // InternalServerErrorException keeps its own.
                isClientError = exception is InternalServerErrorException;
                problemDetails.Title = "Internal server error";
                problemDetails.Status = StatusCodes.Status500InternalServerError;
                problemDetails.Type = GetUrl(httpContext, "/problems/internal-error");
            }

            // Adding trace ID and client-friendly message
            problemDetails.Extensions["traceId"] = traceId;
            // Example: a FileNotFoundException yields the generic sentence with the trace ID,
            // while a ConflictException yields its own message.
            problemDetails.Detail =
                isClientError
                    ? exception.Message
                    : $"An unexpected error occurred. Please contact support and reference this error ID: {traceId}.";


            // ErrorCode from Exception.Data is copied only when the message is shown.
            if (isClientError && exception.Data.Contains("ErrorCode"))
            {
                problemDetails.Extensions.Add("ErrorCode", exception.Data["ErrorCode"]);
            }

            httpContext.Response.StatusCode = problemDetails.Status.Value;
            await httpContext.Response.WriteAsJsonAsync(problemDetails, cancellationToken);

            // Returning true tells the middleware the response is written and no further handler
            // runs.
            return true;
        }
        /// <summary>
        /// Joins the request's scheme and host with the given path, so type links point at the
        /// server the client called.
        /// </summary>
        private string GetUrl(HttpContext context, string relativePath)
        {
            HttpRequest request = context.Request;
            HostString host = request.Host;
            string scheme = request.Scheme;
            return $"{scheme}://{host}/{relativePath}";
        }
    }
}
