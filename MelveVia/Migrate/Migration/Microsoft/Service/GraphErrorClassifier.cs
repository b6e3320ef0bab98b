/*
 * Maps any exception raised around a Microsoft Graph call to an ErrorClassification that callers
 * can use to decide whether to retry and how long to wait. ClassifyError checks the exception type
 * first: Kiota ApiException goes through a status-code switch, HttpRequestException and
 * WebException are sorted by message text or status, TimeoutException maps straight to transient,
 * and anything else is matched on message keywords before falling back to Unknown. For
 * ApiException, an error code is pulled from the message by regex and matched exactly, ignoring
 * case, against the static pattern arrays. All members are static, and the class keeps no state
 * beyond its logger and those read-only arrays.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Migration.Microsoft.Models;
using Microsoft.Kiota.Abstractions;
using NLog;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Centralized error classification system for Microsoft Graph API responses
    /// Enables intelligent retry strategies and appropriate user messaging
    /// </summary>
    public class GraphErrorClassifier
    {
        /// <summary>
        /// Used only for Debug and Warn traces in ClassifyError and ClassifyGraphApiException, so
        /// logging never affects the classification returned.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Microsoft.Graph.ErrorClassification");

        // Known transient error patterns
        private static readonly string[] TransientErrorPatterns = {
            "siteisnottrusted",
            "servicenotavailable",           // Service temporarily unavailable
            "throttled",                     // Alternative throttle message
            "toomanyrequests",               // Rate limit in different format
            "internalservererror"            // Server-side transient error
        };

        // Known authentication error patterns  
        private static readonly string[] AuthenticationErrorPatterns = {
            StringResourceTable.GetString(1600164290),
            "token",
            "forbidden",
            StringResourceTable.GetString(1600164153),
            StringResourceTable.GetString(1600164116),
            StringResourceTable.GetString(1600164201),
            StringResourceTable.GetString(1600164168)
        };

        // Known retryable error patterns
        private static readonly string[] RetryableErrorPatterns = {
            StringResourceTable.GetString(1600164189),
            "timeout",
            StringResourceTable.GetString(1600163974),
            StringResourceTable.GetString(1600163996),
            StringResourceTable.GetString(1600164189),
            StringResourceTable.GetString(1600164083),
            StringResourceTable.GetString(1600164038)
        };

        // Known throttling indicators
        private static readonly string[] ThrottlingIndicators = {
            StringResourceTable.GetString(1600164063),
            StringResourceTable.GetString(1600164038),
            StringResourceTable.GetString(1600163889)
        };

        /// <summary>
        /// Classify an exception into appropriate error category and retry strategy
        /// </summary>
        public static ErrorClassification ClassifyError(Exception exception, string? operationContext = null)
        {
            // A null exception still gets a Permanent result instead of throwing, so callers
            // always receive a non-null classification.
            if (exception == null)
                return ErrorClassification.Permanent("NullException", "Exception is null", null, null);

            // operationContext is used only in log output and never influences which
            // classification is chosen.
            Logger.Debug("Classifying error for operation {Context}: {ExceptionType} - {Message}", 
                operationContext ?? "Unknown", exception.GetType().Name, exception.Message);

            // Handle Microsoft Graph ApiException specifically
            if (exception is ApiException apiEx)
            {
                // Type checks run before the keyword checks below, so an exception of a matched
                // type never reaches the SharePoint or authentication message tests.
                return ClassifyGraphApiException(apiEx);
            }

            // Handle HTTP exceptions
            if (exception is HttpRequestException httpEx)
            {
                return ClassifyHttpRequestException(httpEx);
            }

            // Handle timeout exceptions
            if (exception is TimeoutException)
            {
                // A plain TimeoutException gets a fixed 30 second delay and the code "timeout",
                // with no status code.
                return ErrorClassification.Transient(
                    "Request timeout - service may be temporarily overloaded",
                    TimeSpan.FromSeconds(30),
                    null,
                    "timeout");
            }

            // Handle system exceptions
            if (exception is WebException webEx)
            {
                return ClassifyWebException(webEx);
            }

            // Handle SharePoint-specific issues  
            if (IsSharePointDeltaTokenError(exception.Message))
            {
                // This test runs before the authentication keyword test, so a message such as
                // "Delta token expired" matches "expired" here and becomes a delta-token result
                // instead of an authentication one.
                return ClassifyTransientError(exception.Message);
            }

            // Handle authentication issues found in the message
            if (IsAuthenticationErrorMessage(exception.Message))
            {
                // Reached only when no type matched and the message contains an authentication
                // keyword; no status or error code is available here.
                return ErrorClassification.Authentication(
                    StringResourceTable.GetString(1600165880),
                    null,
                    null);
            }

            // Default classification for unknown exceptions
            Logger.Warn("Unknown exception type for {Context}: {ExceptionType}", 
                operationContext ?? "Unknown", exception.GetType().Name);
            
            // Final fallback for unrecognized exceptions: category Unknown with the second
            // argument false and the code "unknown".
            return new ErrorClassification(
                ErrorCategory.Unknown,
                false,
                $"Unclassified error: {exception.GetType().Name}",
                "Non-Graph API exception",
                null,
                null,
                "unknown");
        }

        /// <summary>
        /// Listed status codes get fixed results, while any other status consults the parsed error
        /// code against the throttling, retryable and authentication arrays in that order before
        /// falling back on the status range.
        /// </summary>
        private static ErrorClassification ClassifyGraphApiException(ApiException apiException)
        {
            int statusCode = apiException.ResponseStatusCode;
            // Null when the message is empty or contains no "Code:" token, and every code check
            // treats null as no match.
            string? errorCode = ExtractGraphErrorCode(apiException);
            string message = apiException.Message;

            Logger.Debug("Graph API error: {StatusCode} - {ErrorCode} - {Message}", 
                statusCode, errorCode ?? "NO_CODE", message);

            switch (statusCode)
            {
                // Bad Request - can be a delta token issue or permanent depending on details
                case 400:
                    // A 400 becomes a delta-token result either through an exact code match or
                    // through message keywords; for example, a message containing "Code:
                    // siteisnottrusted" matches TransientErrorPatterns, and its lowercase text
                    // contains "trust", giving "SharePoint delta token issue (retryable)".
                    if (IsTransientErrorCode(errorCode) || IsSharePointDeltaTokenError(message))
                        return ClassifyTransientError(message);
                    
                    return ErrorClassification.Permanent(
                        "Invalid request (400)",
                        "Check request parameters and format",
                        statusCode,
                        errorCode);

                // Authentication/Authorization errors - usually permanent
                case 401:
                    // Both 401 and 403 map to Authentication whatever error code was parsed.
                    return ErrorClassification.Authentication(
                        "Authentication failed (401)",
                        statusCode,
                        errorCode);

                case 403:
                    return ErrorClassification.Authentication(
                        "Access forbidden (403)",
                        statusCode,
                        errorCode);

                // Resource not found - usually permanent
                case 404:
                    // 404 is classified as a resource-access problem and not as a retryable one.
                    return ErrorClassification.ResourceAccess(
                        "Resource not found (404)",
                        statusCode,
                        errorCode);

                // Gone - usually delta token expiration
                case 410:
                    // 410 is treated as a retryable delta-token case whose source is "Microsoft
                    // Graph", while ClassifyTransientError always passes "SharePoint".
                    return ErrorClassification.DeltaToken(
                        "Resource gone (410)",
                        true,
                        "Microsoft Graph");

                // Throttling - highly retryable
                case 429:
                    // If the server sends Retry-After: 120, the wait is 2 minutes; with no usable
                    // header, the wait falls back to 60 seconds.
                    var retryAfter = ExtractRetryAfterFromHeaders(apiException);
                    return ErrorClassification.RateLimit(
                        retryAfter ?? TimeSpan.FromSeconds(60),
                        statusCode,
                        errorCode);

                // Server errors - transient with exponential backoff
                case 500:
                    // The 5xx cases differ only in the suggested delay: 500 and 504 wait 30
                    // seconds, 502 waits 45, and 503 waits 60.
                    return ErrorClassification.Transient(
                        "Server error (500)",
                        TimeSpan.FromSeconds(30),
                        statusCode,
                        errorCode);

                case 502:
                    return ErrorClassification.Transient(
                        "Service unavailable (502)",
                        TimeSpan.FromSeconds(45),
                        statusCode,
                        errorCode);

                case 503:
                    return ErrorClassification.Transient(
                        "Service unavailable (503)",
                        TimeSpan.FromSeconds(60),
                        statusCode,
                        errorCode);

                case 504:
                    return ErrorClassification.Transient(
                        "Service unavailable (504)",
                        TimeSpan.FromSeconds(30),
                        statusCode,
                        errorCode);

                // Default handling for other status codes
                default:
                    // Throttling is checked first, so a code that appears in both the throttling
                    // and the retryable arrays follows the rate-limit path.
                    if (IsThrottlingErrorCode(errorCode))
                    {
                        // retryAfter was declared in the 429 section; switch sections share one
                        // scope, so the variable is assigned again here instead of being declared
                        // a second time.
                        retryAfter = ExtractRetryAfterFromHeaders(apiException);
                        return ErrorClassification.RateLimit(
                            retryAfter ?? TimeSpan.FromSeconds(60),
                            statusCode,
                            errorCode);
                    }

                    if (IsRetryableErrorCode(errorCode))
                    {
                        return ErrorClassification.Transient(
                            $"Transient Graph API issue: {message}",
                            TimeSpan.FromSeconds(30),
                            statusCode,
                            errorCode);
                    }

                    if (IsAuthenticationErrorCode(errorCode))
                    {
                        return ErrorClassification.Authentication(
                            $"Authentication issue detected: {message}",
                            statusCode,
                            errorCode);
                    }

                    // Default classification
                    if (statusCode >= 500)
                    {
                        // Catches 5xx statuses without their own case, such as 501 or 507, when
                        // the error code matched none of the arrays.
                        return ErrorClassification.Transient(
                            $"Server error ({statusCode})",
                            TimeSpan.FromSeconds(30),
                            statusCode,
                            errorCode);
                    }

                    // Any other status, for example 409 with no matching code, is permanent and
                    // has no suggested remedy.
                    return ErrorClassification.Permanent(
                        $"Client error ({statusCode})",
                        null,
                        statusCode,
                        errorCode);
            }
        }

        /// <summary>
        /// Every branch returns Transient, so an HttpRequestException is never classified as
        /// permanent; only the message and the delay change.
        /// </summary>
        private static ErrorClassification ClassifyHttpRequestException(HttpRequestException httpException)
        {
            var message = httpException.Message?.ToLowerInvariant() ?? string.Empty;
            
            // Checks run in order on the lowercased message, so "connection timed out" is reported
            // as a timeout and not as a network issue.
            if (message.Contains("timeout") || message.Contains("timed out"))
            {
                return ErrorClassification.Transient(
                    "HTTP request timeout",
                    TimeSpan.FromSeconds(30));
            }

            if (message.Contains("network") || message.Contains("connection"))
            {
                return ErrorClassification.Transient(
                    "Network connectivity issue",
                    TimeSpan.FromSeconds(30));
            }

            // A message containing both "dns" and "connection" has already matched the network
            // branch above, so it gets 30 seconds instead of 45.
            if (message.Contains("dns") || message.Contains("resolve"))
            {
                return ErrorClassification.Transient(
                    "DNS resolution issue",
                    TimeSpan.FromSeconds(45));
            }

            return ErrorClassification.Transient(
                $"HTTP issue: {httpException.Message}",
                TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Only TrustFailure and SecureChannelFailure are permanent; every other
        /// WebExceptionStatus, including ones not listed, is transient.
        /// </summary>
        private static ErrorClassification ClassifyWebException(WebException webException)
        {
            switch (webException.Status)
            {
                case WebExceptionStatus.Timeout:
                    return ErrorClassification.Transient(
                        "Request timeout",
                        TimeSpan.FromSeconds(30));

                case WebExceptionStatus.ConnectFailure:
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.KeepAliveFailure:
                    return ErrorClassification.Transient(
                        "Connection issue",
                        TimeSpan.FromSeconds(30));

                case WebExceptionStatus.NameResolutionFailure:
                    return ErrorClassification.Transient(
                        "DNS resolution failure",
                        TimeSpan.FromSeconds(45));

                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                    return ErrorClassification.Permanent(
                        "SSL/TLS certificate issue",
                        "Check certificate configuration");

                default:
                    return ErrorClassification.Transient(
                        $"Network error: {webException.Status}",
                        TimeSpan.FromSeconds(30));
            }
        }

        /// <summary>
        /// Always returns a retryable DeltaToken result with source "SharePoint"; the message only
        /// selects the text, and "trust" is tested before "expired".
        /// </summary>
        private static ErrorClassification ClassifyTransientError(string? message)
        {
            if (message?.ToLowerInvariant().Contains("trust") == true)
            {
                return ErrorClassification.DeltaToken(
                    "SharePoint delta token issue (retryable)",
                    true,
                    "SharePoint");
            }

            if (message?.ToLowerInvariant().Contains("expired") == true)
            {
                return ErrorClassification.DeltaToken(
                    "Delta token expired",
                    true,
                    "SharePoint");
            }

            return ErrorClassification.DeltaToken(
                "Delta token invalid",
                true,
                "SharePoint");
        }

        /// <summary>
        /// Relies only on the exception message text; an empty or null message yields no code.
        /// </summary>
        private static string? ExtractGraphErrorCode(ApiException apiException)
        {
            var message = apiException.Message;
            if (string.IsNullOrEmpty(message))
                return null;

            // Microsoft Graph often includes error codes in the message
            return ExtractErrorCodeFromMessage(message);
        }

        /// <summary>
        /// Returns null when the header is missing, empty, unparseable or a date that has already
        /// passed, and every caller replaces null with a 60 second default.
        /// </summary>
        private static TimeSpan? ExtractRetryAfterFromHeaders(ApiException apiException)
        {
            if (apiException.ResponseHeaders == null)
                return null;

            // Only the first Retry-After value is read when several are present.
            if (apiException.ResponseHeaders.TryGetValue("Retry-After", out var retryAfterValues))
            {
                var retryAfter = retryAfterValues?.FirstOrDefault();
                if (!string.IsNullOrEmpty(retryAfter))
                {
                    // Try parsing as seconds first
                    if (int.TryParse(retryAfter, out int seconds))
                    {
                        return TimeSpan.FromSeconds(seconds);
                    }

                    // Try parsing as HTTP date
                    if (DateTimeOffset.TryParse(retryAfter, out DateTimeOffset dateTime))
                    {
                        // An HTTP-date value becomes the time remaining from the current UTC time.
                        var delay = dateTime - DateTimeOffset.UtcNow;
                        return delay > TimeSpan.Zero ? delay : null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Captures the run of letters after "Code:", ignoring case, so "Code: itemNotFound.
        /// Message: ..." yields "itemNotFound"; the capture stops at the first non-letter.
        /// </summary>
        private static string? ExtractErrorCodeFromMessage(string message)
        {
            try
            {
                // Pattern to match Microsoft Graph error codes in messages
                var match = Regex.Match(message, @"Code:\s*([A-Za-z]+)", RegexOptions.IgnoreCase);
                return match.Success ? match.Groups[1].Value : null;
            }
            catch
            {
                // Any failure while matching is reported as no code rather than thrown out of the
                // classifier.
                return null;
            }
        }

        /// <summary>
        /// Substring keyword test on the lowercased message, unlike the code checks below, which
        /// need an exact match.
        /// </summary>
        private static bool IsSharePointDeltaTokenError(string? message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            var lowerMessage = message.ToLowerInvariant();
            // The last clause needs both "400" and "delta" in the same message, so a message that
            // mentions delta without 400 does not match through this clause.
            return lowerMessage.Contains("sitenotfound") ||
                   lowerMessage.Contains("expired") ||
                   lowerMessage.Contains("trust") ||
                   lowerMessage.Contains("trustpropertynotsupported") ||
                   lowerMessage.Contains(StringResourceTable.GetString(1600166172)) ||
                   (lowerMessage.Contains("400") && lowerMessage.Contains("delta"));
        }

        /// <summary>
        /// These four lookups compare the whole parsed code to each array entry, ignoring case, so
        /// a code that merely contains a pattern does not match.
        /// </summary>
        private static bool IsTransientErrorCode(string? errorCode)
        {
            if (string.IsNullOrEmpty(errorCode))
                return false;

            return TransientErrorPatterns.Contains(errorCode, StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsAuthenticationErrorCode(string? errorCode)
        {
            if (string.IsNullOrEmpty(errorCode))
                return false;

            return AuthenticationErrorPatterns.Contains(errorCode, StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsRetryableErrorCode(string? errorCode)
        {
            if (string.IsNullOrEmpty(errorCode))
                return false;

            return RetryableErrorPatterns.Contains(errorCode, StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsThrottlingErrorCode(string? errorCode)
        {
            if (string.IsNullOrEmpty(errorCode))
                return false;

            return ThrottlingIndicators.Contains(errorCode, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Substring match, so any message that mentions "token" counts here; ClassifyError runs
        /// the delta-token test first so that expired-token messages are not caught here.
        /// </summary>
        private static bool IsAuthenticationErrorMessage(string? message)
        {
            if (string.IsNullOrEmpty(message))
                return false;

            var lowerMessage = message.ToLowerInvariant();
            return lowerMessage.Contains("token") ||
                   lowerMessage.Contains("authentication") ||
                   lowerMessage.Contains("unauthorized") ||
                   lowerMessage.Contains("forbidden") ||
                   lowerMessage.Contains("access denied");
        }
    }
}
