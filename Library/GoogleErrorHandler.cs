/*
 * Sorts exceptions from Google API calls into retry, null-result, stop or wait outcomes.
 * HandleGoogleApiException returns true to request a retry or false for a null result. To stop it
 * throws NonRetryableException, and to delay it throws RetryAfterTimeException. Checks run in a
 * fixed order: cancellation, transient transport faults, non-Google exceptions, caller-supplied
 * retryable codes, caller-allowed codes, then message matching per status code. On 429 it also
 * reports throttling through NotifyThrottling, which resolves a notification manager from the DI
 * provider and does nothing if none is registered.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.Policies;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Google;
using NLog;


internal sealed class GoogleErrorHandler
{
    private static readonly Logger s_logger = LogManager.GetLogger("GoogleExtensionHelpers");

    /// <summary>
    /// Matches Google quota and rate-limit reasons by substring and returns false for null;
    /// "rateLimitExceeded" alone already matches "userRateLimitExceeded".
    /// </summary>
    private static bool IsUserRateRateMessage(string message)
    {
        return (message != null && (
            message.Contains("rateLimitExceeded") ||
            message.Contains("userRateLimitExceeded") ||
            message.Contains("batchRequestFailed") ||
            message.Contains("quotaExceeded")
            ));
    }

	/// <summary>
	/// Cancellation is recognised only by message text and is retried without logging.
	/// </summary>
	private static bool IsOperationCanceled(Exception ex)
	{
        return (ex.Message != null && ex.Message.Contains("A task was canceled"));
    }

    public static bool HandleGoogleApiException(Configuration performanceConfig, Exception ex, List<HttpStatusCode> allowedExceptionCodes, ReturnBehaviour returnBehaviour, List<HttpStatusCode> defaultExceptionCodes, bool? userMessageOut)
    {
        if (IsOperationCanceled(ex))
        {
            return true;
        }

        if (GoogleApiPolicyHelper.IsTransientTransportFault(ex))
        {
            s_logger.Warn(ex, "Transient transport fault processing request, will retry. {Message}", ex.Message);
            return true;
        }

        // Any exception that is neither transient nor a GoogleApiException stops processing at
        // once.
        if (ex is not GoogleApiException exception)
        {
            s_logger.Warn(ex, "Non-retryable, non-Google exception processing request. {Message}", ex.Message);
            throw new NonRetryableException(ex);
        }
        
        string cleanMessage = GoogleExceptionExtensions.ToDetailedMessage(exception);

        if (s_logger.IsTraceEnabled && performanceConfig.TraceGoogleWebRequests)
        {
            s_logger.Trace("Error: {ErrorMessage}, Exception: {Exception}", cleanMessage, exception);
        }

        // Default codes are checked before allowed codes, so a code that appears in both lists is
        // retried.
        if (defaultExceptionCodes != null && defaultExceptionCodes.Contains(exception.HttpStatusCode))
        {
            s_logger.Warn("Retryable exception processing request. {Message}", cleanMessage);
            return true;
        }

        if (allowedExceptionCodes != null && allowedExceptionCodes.Contains(exception.HttpStatusCode))
        {
            s_logger.Debug("Expected exception processing request. {Message}", cleanMessage);

            // Any other ReturnBehaviour value falls through to the generic handling below and is
            // logged as unexpected.
            switch (returnBehaviour)
            {
                case ReturnBehaviour.Throw:
                    throw new NonRetryableException(exception);
                case ReturnBehaviour.Null:
                    return false;
            }
        }

        // This message stops processing whatever the status code is.
        if (cleanMessage != null && cleanMessage.Contains("Google Chat is turned off"))
        {
            throw new NonRetryableException(cleanMessage, exception);
        }

        s_logger.Warn("Unexpected exception processing request. {Message}", cleanMessage);

        switch (exception.HttpStatusCode)
        {
            case HttpStatusCode.BadRequest:
                // On 400, invalidSharingRequest stops with a GoogleInvalidSharingRequestException
                // as the inner exception, failedPrecondition is retried and anything else stops.
                if (cleanMessage != null && cleanMessage.Contains("invalidSharingRequest"))
                {
                    throw new NonRetryableException(cleanMessage, new GoogleInvalidSharingRequestException(cleanMessage));
                }
                else if (cleanMessage != null && cleanMessage.Contains("failedPrecondition"))
                {
                    return true;
                }
                else
                {
                    throw new NonRetryableException(cleanMessage, exception);
                }
            case HttpStatusCode.Forbidden:
                // On 403, storage-quota messages stop, rate-limit reasons are retried and any
                // other message stops.
                if (cleanMessage.Contains("The user has exceeded their Drive storage quota") || cleanMessage.Contains("could not be shared because a Drive storage limit has been exceeded"))
                {
                    throw new NonRetryableException(cleanMessage, exception);
                }
                else if (IsUserRateRateMessage(cleanMessage))
                {
                    return true;
                }
                else
                {
                    throw new NonRetryableException(cleanMessage, exception);
                }
            case HttpStatusCode.InternalServerError:
                // A 500 is retried unless the message says the address has no Google account.
                if (cleanMessage != null && cleanMessage.Contains("Since there is no Google account associated with this email address"))
                {
                    throw new NonRetryableException(cleanMessage, exception);
                }
                return true;
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.ServiceUnavailable:
            case HttpStatusCode.GatewayTimeout:
                return true;
            case HttpStatusCode.TooManyRequests:
                // Throttling is reported before any decision, so even the daily-quota and
                // contacts-overflow cases update the notification.
                GoogleErrorHandler.NotifyThrottling(performanceConfig, true, userMessageOut);

                // The daily per-user quota and the contacts overflow below stop instead of
                // waiting.
                if (cleanMessage.Contains("per day per user"))
                {
                    throw new NonRetryableException(cleanMessage, exception);
                }

                if (cleanMessage.Contains("MY_CONTACTS_OVERFLOW_COUNT"))
                {
                    throw new NonRetryableException(cleanMessage, exception);
                }
                else
                {
                    DateTime retryAfter = DateTime.UtcNow;
                    bool foundDate = false;
                    if (cleanMessage.Contains("Retry after"))
                    {
                        // Expects a 24-character timestamp one character after "Retry after". For
                        // example, if that phrase starts at index 10, startOfTime is 10 + 11 + 1 =
                        // 22 and the message needs at least 46 characters.
                        const int ExpectedRetryAfterTimeLength = 24;

                        int startOfTime = cleanMessage.IndexOf("Retry after", StringComparison.Ordinal) + "Retry after".Length + 1;
                        if ((startOfTime + ExpectedRetryAfterTimeLength) <= cleanMessage.Length)
                        {
                            // A failed parse leaves foundDate false, which leads to the
                            // fixed-delay fallback.
                            foundDate = DateTime.TryParse(cleanMessage.Substring(startOfTime, ExpectedRetryAfterTimeLength), out retryAfter);
                        }
                    }

                    if (foundDate)
                    {
                        // The parsed value is converted to UTC because TryParse may yield a local
                        // or unspecified kind.
                        throw new RetryAfterTimeException(retryAfter.ToUniversalTime());
                    }
                    else
                    {
                        // The fixed numeric delay overload is used when no parsable time was
                        // found.
                        throw new RetryAfterTimeException(120000);
                    }
                }
            // Any other status, for example 404 or 401, stops processing.
            default:
                throw new NonRetryableException(cleanMessage, exception);
        }
    }

    /// <summary>
    /// True only for an HttpRequestException whose inner exception is a WebException with this one
    /// HResult; every other shape returns false.
    /// </summary>
    public static bool IsConnectionResetException(Exception ex)
    {
        bool retryHttp = false;
        if (ex is HttpRequestException &&
            ex.InnerException is WebException webEx)
        {
            s_logger.Trace("WebException.HResult {WebExceptionHResult}", webEx.HResult);

            retryHttp = (webEx.HResult == -2146233079);
        }
        return retryHttp;
    }

    public static void NotifyThrottling(Configuration configuration, bool isThrottleResponse, bool? userMessageOut)
    {
        // Resolved on each call; when nothing is registered the method returns before the argument
        // check below.
        IThrottlingNotificationManager throttlingNotificationManager =
            MelveVia.Migrate.Common.DI.DIProvider.Resolve<IThrottlingNotificationManager>();
        if (throttlingNotificationManager == null)
        {
            return;
        }

        ThrowIf.Argument.IsNull(configuration, "configuration");

        // A null userMessageOut defaults to Info; true gives Info and false gives Error.
        APIThroughputStateType userMessageTypeResponse = APIThroughputStateType.Info;

        if (userMessageOut.HasValue)
        {
            userMessageTypeResponse = (userMessageOut.Value == true) ? APIThroughputStateType.Info : APIThroughputStateType.Error;
        }

        // Both branches record the current UTC time with an empty message and differ only in
        // Throttled versus Sufficient.
        if (isThrottleResponse)
        {
            throttlingNotificationManager.UpdateThrottlingNotication(
                    configuration,
                    DateTime.UtcNow,
                    APIThroughputState.Throttled,
                    userMessageTypeResponse,
	                "");
        }
        else
        {
            throttlingNotificationManager.UpdateThrottlingNotication(
                configuration,
                DateTime.UtcNow,
                APIThroughputState.Sufficient,
                userMessageTypeResponse,
                "");
        }
    }
}
