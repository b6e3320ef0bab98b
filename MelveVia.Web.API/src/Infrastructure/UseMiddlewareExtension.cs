/*
 * Adds the app's request middleware in a fixed order: user info is filled in first, then header
 * parameters are processed, then the logging context is acquired.
 */
using MelveVia.Web.API.Middleware;
using Microsoft.AspNetCore.Builder;

namespace MelveVia.Web.API.Infrastructure;

public static class UseMiddlewareExtension
{
    public static IApplicationBuilder UseCustomMiddleware(this IApplicationBuilder app)
    {
        app.UseMiddleware<PopulateUserInfoMiddleware>();
        app.UseMiddleware<ProcessHeaderParametersMiddleware>();
        app.UseMiddleware<AcquireLoggingContextMiddleware>();
        return app;
    }
}
