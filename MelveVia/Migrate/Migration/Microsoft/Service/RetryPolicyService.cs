using MelveVia.Migrate.Migration.Microsoft.Models;
using Microsoft.Kiota.Http.HttpClientLibrary.Middleware.Options;
using NLog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Microsoft.Service;

/// <summary>
/// Service for implementing complex retry policies with advanced Graph-specific error classification.
/// Provides differentiated handling for transient errors, rate limits, and delta token issues.
/// </summary>
public class RetryPolicyService
{
    private readonly GraphService graphService;
    private readonly DeltaSyncConfiguration configuration;
    private static readonly Logger logger = LogManager.GetLogger(nameof(RetryPolicyService));

    // Graph API status codes that should always trigger basic retry logic
    private static readonly List<HttpStatusCode> GRAPH_RETRY_STATUS_CODES = new List<HttpStatusCode>
    {
        HttpStatusCode.InternalServerError,     // 500
        HttpStatusCode.BadGateway,              // 502
        HttpStatusCode.ServiceUnavailable,      // 503
        HttpStatusCode.GatewayTimeout,          // 504
        HttpStatusCode.TooManyRequests,         // 429
        HttpStatusCode.RequestTimeout           // 408
    };

    // Graph API errors that should never trigger basic retry logic
    private static readonly List<HttpStatusCode> NON_RETRYABLE_STATUS_CODES = new List<HttpStatusCode>
    {
        HttpStatusCode.BadRequest,              // 400 - Invalid request
        HttpStatusCode.Unauthorized,            // 401 - Authentication failed
        HttpStatusCode.Forbidden,               // 403 - Permission denied
        HttpStatusCode.NotFound,                // 404 - Resource not found
        HttpStatusCode.MethodNotAllowed,        // 405 - Method not allowed
        HttpStatusCode.Gone,                    // 410 - Resource permanently gone
        HttpStatusCode.UnprocessableEntity      // 422 - Validation errors
    };

    /// <summary>
    /// A null configuration falls back to a default DeltaSyncConfiguration, so the retry counts and
    /// delays always have values.
    /// </summary>
    public RetryPolicyService(GraphService graphService, DeltaSyncConfiguration configuration = null)
    {
        this.graphService = graphService ?? throw new ArgumentNullException(nameof(graphService));
        this.configuration = configuration ?? new DeltaSyncConfiguration();
    }

    /// <summary>
    /// Creates retry options for Graph API operations with basic transient error handling
    /// </summary>
    public RetryHandlerOption CreateRetryOption(
        string operationContext, 
        int? maxRetry = null, 
        Func<Exception, ErrorClassification> customClassifier = null)
    {
        // An explicit maxRetry wins; otherwise the configured MaxRetryAttempts applies.
        var retryOption = graphService.RetryHandlerOption(
            operationContext, 
            maxRetry ?? configuration.MaxRetryAttempts, 
            GRAPH_RETRY_STATUS_CODES, 
            NON_RETRYABLE_STATUS_CODES);

        // Add additional context-aware retry logic
        var originalShouldRetry = retryOption.ShouldRetry;
        // The new predicate only narrows the original one. If the original says no, Graph
        // classification never runs, so the built-in status lists keep the final say.
        retryOption.ShouldRetry = (delay, attempt, httpResponse) =>
        {
            try
            {
                // First, check if the original logic says we should retry
                if (!originalShouldRetry(delay, attempt, httpResponse))
                {
                    return false;
                }

                // Apply Graph-specific error classification
                return ShouldRetryBasedOnGraphError(httpResponse, operationContext, customClassifier);
            }
            catch (Exception ex)
            {
                // A failure inside classification must not stop the retry handler, so the decision
                // reverts to the original predicate alone.
                logger.Error(ex, "Error in retry decision logic for operation: {Operation}", operationContext);
                // If we can't classify the error, fall back to the original logic
                return originalShouldRetry(delay, attempt, httpResponse);
            }
        };

        return retryOption;
    }

    /// <summary>
    /// Executes an operation with comprehensive retry handling and Graph-specific error classification
    /// </summary>
    public async Task<T> ExecuteWithRetryAsync<T>(
        Func<CancellationToken, Task<T>> operation,
        string operationContext,
        CancellationToken cancellationToken = default)
    {
        var retryOption = CreateRetryOption(operationContext);
        
        // Runs MaxRetry + 1 times in all. With MaxRetry 3 there is one first try and up to three
        // retries.
        for (var attempt = 0; attempt <= retryOption.MaxRetry; attempt++)
        {
            try
            {
                logger.Debug("Executing operation: {Operation} (attempt {Attempt}/{MaxAttempts})", 
                    operationContext, attempt + 1, retryOption.MaxRetry + 1);

                // The same cancellation token goes to the operation and to the wait below, so
                // cancelling stops either phase.
                var result = await operation(cancellationToken).ConfigureAwait(false);

                if (attempt > 0)
                {
                    logger.Info("Operation succeeded after {Attempts} attempts: {Operation}", 
                        attempt + 1, operationContext);
                }

                return result;
            }
            catch (Exception ex) when (attempt < retryOption.MaxRetry)
            {
                // The filter above only catches while retries remain. The failure on the last
                // attempt propagates unchanged, without classification or logging.
                var errorClassification = GraphErrorClassifier.ClassifyError(ex, operationContext);

                logger.Warn(ex, "Operation failed on attempt {Attempt}/{MaxAttempts}: {Operation}. " +
                               "Category: {Category}, Retryable: {Retryable}, Suggestion: {Suggestion}",
                    attempt + 1, retryOption.MaxRetry + 1, operationContext, 
                    errorClassification.Category, errorClassification.ShouldRetry, errorClassification.SuggestedAction);
                
                if (!errorClassification.ShouldRetry)
                {
                    logger.Error("Operation failed with non-retryable error: {Operation}", operationContext);
                    // A bare throw keeps the original exception and stack trace for the caller.
                    throw;
                }

                // The delay depends only on the attempt index, not on any Retry-After value from
                // the server.
                var delay = CalculateRetryDelay(attempt);
                logger.Debug("Waiting {Delay}ms before retry", delay.TotalMilliseconds);
                
                // Cancelling during the wait throws from Task.Delay instead of starting another
                // attempt.
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            }
        }

        // If we get here, all retries were exhausted
        throw new InvalidOperationException($"Operation {operationContext} failed after {retryOption.MaxRetry + 1} attempts");
    }

    /// <summary>
    /// Creates specialized retry options for delta token operations
    /// </summary>
    public RetryHandlerOption CreateDeltaTokenRetryOption(string operationContext)
    {
        // Uses DeltaTokenRetryAttempts instead of the general MaxRetryAttempts.
        return CreateRetryOption(
            operationContext, 
            configuration.DeltaTokenRetryAttempts,
            (ex) =>
            {
                var classification = GraphErrorClassifier.ClassifyError(ex, operationContext);
                
                // Special handling for delta token operations
                if (classification.Category == ErrorCategory.DeltaToken)
                {
                    // Delta token failures are forced to non-retryable even if the default
                    // classifier would retry them, because retrying the same token cannot help;
                    // the caller must fall back to a full sync.
                    return ErrorClassification.DeltaToken(
                        "Delta token issue detected - may require fallback to full sync",
                        shouldRetry: false,
                        suggestedAction: "Fall back to full sync or use a different token"
                    );
                }

                return classification;
            });
    }

    /// <summary>
    /// Determines whether an operation should be retried based on Graph-specific error classification
    /// </summary>
    private bool ShouldRetryBasedOnGraphError(
        HttpResponseMessage httpResponse, 
        string operationContext, 
        Func<Exception, ErrorClassification> customClassifier = null)
    {
        // Decides retry for one HTTP response. The custom classifier, when given and returning
        // non-null, replaces the default one.
        try
        {
            // Create exception from HTTP response for classification
            var exception = CreateExceptionFromResponse(httpResponse);
            
            // Use custom classifier if provided, otherwise use default
            var classification = customClassifier?.Invoke(exception) 
                                ?? GraphErrorClassifier.ClassifyError(exception, operationContext);

            var shouldRetry = classification.ShouldRetry;

            // A non-retryable classification stops here, before the category checks below.
            if (!shouldRetry)
            {
                logger.Debug("Error classification: {StatusCode} -> Category: {Category}. " +
                            "Description: {Description}",
                    httpResponse.StatusCode, classification.Category, classification.Description);
                return false;
            }
            
            // Rate limit errors are retried
            if (classification.Category == ErrorCategory.RateLimit)
            {
                logger.Info("Rate limit detected for {Operation}", operationContext);
                return true;
            }

            // Special handling for delta token errors
            if (classification.Category == ErrorCategory.DeltaToken)
            {
                // Returns false even when the classification said retry, so delta token failures
                // always surface to the caller.
                logger.Warn("Delta token error detected for {Operation}", operationContext);
                
                // Don't retry delta token errors here - they need special handling at the operation level
                return false;
            }

            return shouldRetry;
        }
        catch (Exception ex)
        {
            // A classification failure answers true. The original predicate has already approved
            // this response, so the retry handler's own limits still bound it.
            logger.Error(ex, "Error classifying response for retry decision in operation: {Operation}", operationContext);
            
            // If we can't classify the error, default to retry for safety
            return true;
        }
    }

    /// <summary>
    /// Creates an exception from HTTP response for error classification purposes
    /// </summary>
    private static Exception CreateExceptionFromResponse(HttpResponseMessage response)
    {
        // Create a more detailed exception for better error classification
        var message = $"HTTP {(int)response.StatusCode}: {response.StatusCode}. Reason: {response.ReasonPhrase}";
        // The exception carries only the status code and reason phrase, not the body, so
        // classifiers see no Graph error code from the payload.
        return new HttpRequestException(message);
    }

    /// <summary>
    /// Calculates the delay before the next retry attempt with exponential backoff
    /// </summary>
    private TimeSpan CalculateRetryDelay(int attempt)
    {
        // Exponential backoff: BaseDelay * 2^(attempt-1), capped at MaxRetryDelay
        var baseDelay = TimeSpan.FromSeconds(configuration.BaseRetryDelaySeconds);
        // Attempt 0 gives half the base: with base 2 s, attempts 0, 1, 2, 3 wait 1 s, 2 s, 4 s, 8
        // s, until MaxRetryDelaySeconds caps them.
        var exponentialDelay = TimeSpan.FromMilliseconds(baseDelay.TotalMilliseconds * Math.Pow(2, attempt - 1));
        var maxDelay = TimeSpan.FromSeconds(configuration.MaxRetryDelaySeconds);
        
        var actualDelay = exponentialDelay > maxDelay ? maxDelay : exponentialDelay;
            
        return actualDelay;
    }
}
