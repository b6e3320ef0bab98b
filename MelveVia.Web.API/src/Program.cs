/*
 * Configures and starts the web host: NLog logging, controllers with a global validation filter, a
 * scoped PostgreSQL database context, OpenAPI with a FluentValidation schema transformer,
 * exception handling, CORS, per-IP rate limiting, SignalR and two hosted services. A custom
 * factory turns invalid model state into one ValidationProblemDetails shape. It logs every raw
 * error but gives the client only the text that GetModelError lets through. After Build, the order
 * of the Use calls decides which middleware sees a request first.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.RateLimiting;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Web.API;
using MelveVia.Web.API.Helpers;
using MelveVia.Web.API.Infrastructure;
using MelveVia.Web.API.Middleware;
using MelveVia.Web.API.OpenApi;
using FluentValidation;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using NLog;
using NLog.Web;
using ObbeNo.Common.SignalR;
using ObbeNo.Common.User;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;
using Scalar.AspNetCore;

namespace MelveVia.Web.API;

public class Program
{
    #region APP

    /// <summary>
    /// Compiled and case-insensitive. Any model error message it matches is replaced by a generic
    /// text in GetModelError instead of reaching the client.
    /// </summary>
    private static readonly Regex ModelErrorRegex = new(e.sp(1650957919), RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static void Main(string[] args)
    {

        GrpcEnvironmentHelper.SetDnsResolver();

        _ = ConfigurationDatabaseProvider.GetDatabaseProvider();
        
        var builder = WebApplication.CreateBuilder(args);
        
        // ===============================================
        // Logging
        LogManager.Setup().LoadConfigurationFromAppSettings(nlogConfigSection: e.sp(1650957717));
        // Removes the default providers, so once UseNLog is applied, log output goes through NLog
        // alone.
        builder.Logging.ClearProviders();
        builder.Host.UseNLog();
        
        // ===============================================
        // Web
        builder.Services.AddControllers(static options =>
        {
            options.Filters.Add<Filters.ValidationFilter>();
            // Without this, MVC would add its own required-field error for every non-nullable
            // reference-type property.
            options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
            // An empty request body then binds to null instead of producing a model-state error.
            options.AllowEmptyInputInBodyModelBinding = true;
        });
        
        // ===============================================
        // AppDbContext
        builder.Services.AddDbContext<AppDbContext>(optionsAction: options =>
            options.UseNpgsql(new ConnectionStringProvider(builder.Configuration).GetConnectionString()),
            contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);
        
        // ===============================================
        builder.Services.RegisterIdentity(builder.Configuration, builder.Environment.IsDevelopment());
        
        builder.Services.RegisterApiMapping();
        
        // ===============================================
        // Открытие OpenAPI
        builder.Services.AddOpenApi(static options =>
        {
            // Applied to every schema the OpenAPI generator builds.
            options.AddSchemaTransformer<FluentValidationSchemaTransformer>();
        });
        
        // ===============================================
        // Добавляет все валидаторы, реализующие интерфейс IValidator
        builder.Services.AddValidatorsFromAssembly(Assembly.GetExecutingAssembly());
        
        // а) глобальный перехват исключения
        builder.Services.AddExceptionHandler<GlobalExceptionHandler>();
        
        // б) общий формат ошибки
        builder.Services.AddProblemDetails();
        
        builder.Services.AddMemoryCache();
        
        builder.Services.AddHttpClient();
        
        builder.Services.AddSignalR();
        
        // The host starts hosted services in the order they are registered.
        builder.Services.AddHostedService<ApiHostUrlUpdater>();
        builder.Services.AddHostedService<MigrationItemPasswordBackfill>();
        
        builder.Services.AddCors(static options =>
        {
            options.AddDefaultPolicy(static policy =>
            {
                // AllowCredentials cannot be combined with an any-origin policy, so the origin is
                // listed explicitly.
                policy.WithOrigins(e.sp(1650957984))
                    .AllowCredentials()
                    .AllowAnyHeader()
                    .AllowAnyMethod();
            });
        });
        
        // Both values are read once here and captured by the policy factory below, so
        // configuration changes after startup do not alter the limit or the window. The
        // WebConstants defaults apply when the keys are absent.
        var login_limit = builder.Configuration.GetValue(e.sp(1650957726), Common.WebConstants.DEFAULT_AUTH_RATE_LIMIT_PERMIT_LIMIT);
        var ip_window_sec = builder.Configuration.GetValue(e.sp(1650957771), Common.WebConstants.DEFAULT_AUTH_RATE_LIMIT_WINDOW_SECONDS);
        
        builder.Services.AddRateLimiter(options =>
        {
            // OnRejected only logs, so a rejected request gets this status with no body written.
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

            options.OnRejected = static (context, _) =>
            {
                // Resolved from the request's services because the lambda is static and captures
                // nothing.
                var log = context.HttpContext.RequestServices.GetRequiredService<ILogger<Program>>();
                log.LogWarning(e.sp(1650958014),
                    context.HttpContext.Request.Path,
                    context.HttpContext.Connection.RemoteIpAddress);
                return ValueTask.CompletedTask;
            };

            // Partitioned by remote IP, so each address has its own counter; requests with no
            // known address all share one fallback partition. With QueueLimit 0, the 11th request
            // in a window is rejected immediately rather than held.
            // Registered under the name the log-in and reset-password actions ask for.
            options.AddPolicy("auth", httpContext =>
                RateLimitPartition.GetFixedWindowLimiter(
                    partitionKey: httpContext.Connection.RemoteIpAddress?.ToString() ?? e.sp(1650957905),
                    factory: _ => new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = login_limit, Window = TimeSpan.FromSeconds(ip_window_sec),
                        QueueLimit = 0,
                    }));
        });
        
        builder.Services.AddLocalizationProviderAndInit();
        
        builder.Services.AddCustomDependencies(builder.Configuration);

        #region Исключения при ошибках на контроллерах
        
        // ===============================================
        // единый ответ при ошибках валидации модели
        builder.Services.Configure<ApiBehaviorOptions>(static options =>
        {
            // Replaces the automatic 400 response that MVC gives [ApiController] actions for
            // invalid model state.
            options.InvalidModelStateResponseFactory = static context =>
            {
                var logger = context.HttpContext.RequestServices.GetRequiredService<ILogger<Program>>();

                var problem = new ValidationProblemDetails
                {
                    Status = StatusCodes.Status400BadRequest, Title = e.sp(1650958068), Instance = context.HttpContext.Request.Path
                };

                // Prefers the current Activity id so the value lines up with distributed traces.
                // It falls back to the request's TraceIdentifier when no Activity is running.
                var traceId = Activity.Current?.Id ?? context.HttpContext.TraceIdentifier;
                problem.Extensions[e.sp(1650977659)] = traceId;

                foreach (var kvp in context.ModelState)
                {
                    var serverMsgs = new List<string>();

                    // Each error is logged with its exception and raw message. The client receives
                    // only the filtered text.
                    foreach (var err in kvp.Value.Errors)
                    {
                        // !---------- ЛОГИРУЕМ ВСЕГДА -----------------
                        logger.LogWarning(err.Exception, e.sp(1650957858),
                            kvp.Key, err.ErrorMessage, traceId);

                        // ---- текст, пригодный для клиента ----
                        serverMsgs.Add(GetModelError(kvp.Key, err));
                    }

                    if (serverMsgs.Count > 0)
                    {
                        // Distinct drops repeats. For example, two errors on one key that both
                        // collapse to the same generic text give a single entry. Keys with no
                        // errors get no entry.
                        problem.Errors[kvp.Key] = serverMsgs.Distinct().ToArray();
                    }
                }

                // 3. Отдаём в едином формате
                return new BadRequestObjectResult(problem);
            };
        });
        
        #endregion
        
        var app = builder.Build();

        app.UseMiddleware<SecurityHeadersMiddleware>();
        
        // Map calls only register endpoints, which run after all the Use middleware below.
        // Authorization therefore still applies to them unless AllowAnonymous is set.
        app.MapOpenApi(e.sp(1650957622)).AllowAnonymous();

        app.MapScalarApiReference(static options =>
        {
            options.Title = e.sp(1650957927);
            options.Theme = ScalarTheme.DeepSpace;
            options.WithDefaultHttpClient(ScalarTarget.CSharp, ScalarClient.HttpClient);
        }).AllowAnonymous();

        // Placed ahead of the remaining middleware, so exceptions they throw reach
        // GlobalExceptionHandler and are written in the ProblemDetails format registered above.
        app.UseExceptionHandler();

        app.UseDefaultFiles();

        app.MapStaticAssets().AllowAnonymous();

        app.UseHttpsRedirection();

        // Runs before the rate limiter and authentication, so preflight requests are answered here
        // without passing through them.
        app.UseCors();

        // No global limiter is set here, so only endpoints that name a policy, such as the auth
        // one, are limited.
        app.UseRateLimiter();

        // Authentication has to come first so the user principal exists when authorization checks
        // policies.
        app.UseAuthentication();
        app.UseAuthorization();

        app.MapHub<MainHub>(e.sp(1650980808));

        app.UseCustomMiddleware();
        
        app.MapControllers();

        app.MapFallbackToFile(e.sp(1650957595)).AllowAnonymous(); // важное! иначе будет ошибка 403 

        app.Run();
    }

    /// <summary>
    /// Returns the client-facing text for one model error. An error with an exception, a blank
    /// message, or a message matched by ModelErrorRegex is replaced by a generic text: the
    /// field-less form when the key is empty, otherwise two fixed fragments around the key. For
    /// example, key Email gives the first fragment, then Email, then the second fragment. Any other
    /// message, such as a validator's text, passes through unchanged.
    /// </summary>
    private static string GetModelError(string field, ModelError error)
    {
        if (error.Exception != null || string.IsNullOrWhiteSpace(error.ErrorMessage) || ModelErrorRegex.IsMatch(error.ErrorMessage))
            return string.IsNullOrEmpty(field) ? e.sp(1650957662) : e.sp(1650957677) + field + e.sp(1650957642);

        return error.ErrorMessage;
    }

    #endregion
}
