using Google;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v2;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.GData.Client;
using NLog;
using Polly;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;

namespace MelveVia.Migrate.Migration.Google.Policies
{
    /// <summary>
    /// Delivers a Polly <see cref="ISyncPolicy"/> that can be used to execute Google API requests
    /// which have a temporary issue, like rate-limiting, in which case the policy will wait for the
    /// given time span before executing the delegate (or throwing an exception if the max retries count
    /// was hit).
    /// What defines a retryable error is defined as well in this class. E.g. a 403 is only considered retryable
    /// if the error message indicates a rate limit or quota issue, otherwise it's a permissions issue and not retryable.
    /// <br/>
    /// This class defines static factory functions which will return a pre-defined policy - but a non-existing
    /// policy can be instantiated outside of this class to do a completely different retry strategy, if needed
    /// for some reason.
    /// </summary>

    public class GoogleApiPolicyHelper
    {
        private static    readonly     Logger        logger    = LogManager.GetLogger(nameof(GoogleApiPolicyHelper));

        /// <summary>
        /// A retry function with exponential backoff.
        /// </summary>
        /// <param name="maxRetries">How often shall it retry? Default is 10.</param>
        public static ISyncPolicy RetryWithExponentialBackOff(int maxRetries = 10) =>
            Policy
                .Handle<TokenResponseException>(IsRetryable)
                .Or<GoogleApiException>(IsRetryableApiException)
                .WaitAndRetry(maxRetries,
                              retryNumber => WaitWithJitter(retryNumber),
                              (exception, span, retryNumber, context) => logger.Warn(exception, $"Google Exception - will retry (number {retryNumber}, span {span})"))
                .WithPolicyKey($"{nameof(RetryWithExponentialBackOff)}(maxRetries = {maxRetries})");

        /// <summary>
        /// A retry function with exponential backoff.
        /// </summary>
        /// <typeparam name="T">The type of the model returned by the method.</typeparam>
        /// <param name="maxRetries">How often shall it retry? Default is 10.</param>
        public static ISyncPolicy<T> RetryWithExponentialBackOff<T>(int maxRetries = 10) =>
            RetryWithExponentialBackOff(maxRetries)
                .AsPolicy<T>()
                .WithPolicyKey($"{nameof(RetryWithExponentialBackOff)}(maxRetries = {maxRetries})");

        /// <summary>
        /// A retry function with a status code check and exponential backoff.
        /// </summary>
        /// <typeparam name="T">The type of the model returned by the method.</typeparam>
        /// <param name="statusCodes">If this is not null and the <paramref name="behaviour"/> is
        /// <see cref="ReturnBehaviour.Null"/>, then the default value is returned for these status codes.</param>
        /// <param name="behaviour">Used to define a return behaviour</param>
        /// <param name="maxRetries">How often shall it retry? Default is 10.</param>
        public static Policy<T> StatusCodeCheckBeforeRetryWithExponentialBackOff<T>(System.Collections.Generic.IList<HttpStatusCode> statusCodes,
                                                                                    ReturnBehaviour                                    behaviour   = ReturnBehaviour.Default,
                                                                                    int                                                maxRetries  = 10)
            where T: new()
        {
            // The fallback is the inner policy, so listed status codes with Null behaviour return
            // default at once without being retried; other errors pass out to the outer retry.
            return
                RetryWithExponentialBackOff<T>(maxRetries)
                .Wrap(Policy<T>.Handle<GoogleApiException>(e => statusCodes != null && behaviour == ReturnBehaviour.Null && statusCodes.Contains(e.HttpStatusCode))
                               .Fallback(() => { return default; }))
                .WithPolicyKey(nameof(StatusCodeCheckBeforeRetryWithExponentialBackOff));
        }

        /// <summary>
        /// Computes an exponential backoff delay with up to 500 ms of random jitter, capped at two minutes.
        /// </summary>
        /// <param name="retryAttempt">The current retry attempt.</param>
        private static TimeSpan WaitWithJitter(int retryAttempt)
        {
            // The jitter is 0 to 499 ms, since the upper bound of Next is exclusive.
            int milliSecondsJitter = MelveVia.Migrate.Common.SafeRandom.Next(0, 500);
            // The delay is 500 ms times 2^attempt plus jitter, capped at 120000 ms. For example,
            // attempt 1 gives 1000 to 1499 ms and attempt 3 gives 4000 to 4499 ms, and from
            // attempt 8 (128000 ms) the cap always applies.
            var totalSeconds = Math.Min((500 * Math.Pow(2, retryAttempt)) + milliSecondsJitter, 120 * 1000);
            var result = TimeSpan.FromMilliseconds((long)totalSeconds);

            return result;
        }
    
        /// <summary>
        /// A token error is retried unless it is a known permanent failure: an unknown user or a
        /// client or scope that is not authorized.
        /// </summary>
        public static bool IsRetryable(TokenResponseException ex)  => 
            !IsInvalidGrantError(ex)
            &&
            !IsAccessDeniedError(ex);

        /// <summary>
        /// All three parts must match, so an invalid_grant with any other description is still
        /// retried.
        /// </summary>
        internal static bool IsInvalidGrantError(TokenResponseException ex) =>
            string.Equals(ex.Error.Error, "invalid_grant", StringComparison.InvariantCultureIgnoreCase) &&
            !string.IsNullOrEmpty(ex.Error.ErrorDescription) &&
            ex.Error.ErrorDescription.StartsWith("Invalid email or User ID");

        internal static bool IsAccessDeniedError(TokenResponseException ex) =>
            ex.Error != null &&      
            string.Equals(ex.Error.Error, "access_denied", StringComparison.InvariantCultureIgnoreCase) &&
            !string.IsNullOrEmpty(ex.Error.ErrorDescription) &&
            (ex.Error.ErrorDescription.StartsWith("Requested client not authorized")
             ||
             ex.Error.ErrorDescription.StartsWith("Requested scopes not allowed"));

        /// <summary>
        /// Only the status code and message decide this; the exception type itself makes no
        /// difference.
        /// </summary>
        internal static bool IsRetryableApiException(GoogleApiException ex) =>
            IsRetryable(ex.HttpStatusCode, ex.Message);

        /// <summary>
        /// The numeric code is converted to HttpStatusCode. A code with no matching name fails
        /// TryParse, so it is not retried.
        /// </summary>
        internal static bool IsRetryableRequestError(RequestError ex) => 
            Enum.TryParse(ex.Code.ToString(), out HttpStatusCode httpStatusCode) && IsRetryable(httpStatusCode, ex.Message);

        /// <summary>
        /// Helper to determine if a known error is retryable within this application.
        /// </summary>
        /// <param name="statusCode">The <see cref="HttpStatusCode"/> of the response.</param>
        /// <param name="message">The body of the response.</param>
        /// <returns>True if the request should be retried. False otherwise.</returns>
        public static bool IsRetryable(HttpStatusCode statusCode, string message)
        {
            HttpStatusCode httpStatusCode = statusCode;
            // Any 2xx status is never retried. Every other status leaves the loop on its first
            // pass.
            while (httpStatusCode < HttpStatusCode.OK || httpStatusCode > (HttpStatusCode)299)
            {
                switch (httpStatusCode)
                {
                    // A 403 is retried only when the message shows a rate or quota limit.
                    // Otherwise it is a permissions failure and retrying cannot help.
                    case HttpStatusCode.Forbidden:
                        if (string.IsNullOrEmpty(message))
                        {
                            return false;
                        }
                        return message.Contains("rateLimitExceeded") || message.Contains("userRateLimitExceeded") || message.Contains("User Rate Limit Exceeded") || message.Contains("batchRequestFailed") || message.Contains("quotaExceeded");
                    // A 500 is retried unless the message says the email address has no account,
                    // which retrying cannot change.
                    case HttpStatusCode.InternalServerError:
                        if (!string.IsNullOrEmpty(message) && message.Contains("Since there is no Google account associated with this email address"))
                        {
                            return false;
                        }
                        return true;
                    case HttpStatusCode.BadGateway:
                    case HttpStatusCode.ServiceUnavailable:
                    case HttpStatusCode.GatewayTimeout:
                        return true;
                    case HttpStatusCode.TooManyRequests:
                        return true;
                    default:
                        break;
                }
                // Statuses not listed above, such as 400 and 404, are treated as permanent.
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true for network-level failures found anywhere in the chain of inner exceptions.
        /// API responses are handled by the status-code rules instead.
        /// </summary>
        public static bool IsTransientTransportFault(Exception ex)
        {
            if (ex is GoogleApiException)
                return false;

            for (var current = ex; current is not null; current = current.InnerException)
            {
                if (current is WebException webException)
                {
                    // A ProtocolError means the server did send an HTTP response, so it is not
                    // treated as a transport fault. The search then goes on to the inner
                    // exceptions.
                    if (webException.Status != WebExceptionStatus.ProtocolError)
                        return true;
                }
                else if (current is HttpRequestException
                         or AuthenticationException
                         or System.Net.Sockets.SocketException
                         or System.IO.IOException)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
