/*
 * Checks GraphErrorClassifier.ClassifyError, which turns a failure into a category, a retry flag,
 * an optional delay and the status and Graph code it read. Each test builds a Kiota ApiException
 * through GraphError, or passes a plain .NET exception or null, and asserts on the result it gets
 * back. The tests share no state. They cover the HTTP status, the Retry-After header, the message
 * text for statuses with no mapping of their own, network exceptions, and anything else.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Kiota.Abstractions;
using Xunit;

namespace MelveVia.Tests.Microsoft
{
    // Every failed Graph call goes through the classifier: its answer decides whether the job
    // waits and retries (throttling, server trouble), skips (delta tokens) or gives up.
    public class GraphThrottlingTests
    {
        /// <summary>
        /// Builds the exception Kiota raises for a failed request. The status goes into
        /// ResponseStatusCode, and a Retry-After header is added only when retryAfter is given, so
        /// a call without it tests the classifier's own default wait.
        /// </summary>
        private static ApiException GraphError(int status, string message = "Graph call failed", string retryAfter = null)
        {
            var error = new ApiException(message) { ResponseStatusCode = status };
            if (retryAfter != null)
            {
                // Kiota keys headers by name, each with a list of values; one value is enough
                // here.
                error.ResponseHeaders = new Dictionary<string, IEnumerable<string>> { ["Retry-After"] = new[] { retryAfter } };
            }

            return error;
        }

        [Fact]
        public void Throttling_waits_as_long_as_the_service_asks()
        {
            // A Retry-After of 120 gives a delay of exactly 120 seconds, so the service's seconds
            // take the place of the 60-second default checked in the next test.
            var result = GraphErrorClassifier.ClassifyError(GraphError(429, retryAfter: "120"));

            Assert.Equal(ErrorCategory.RateLimit, result.Category);
            Assert.True(result.ShouldRetry);
            Assert.Equal(TimeSpan.FromSeconds(120), result.RetryDelay);
            Assert.Equal(429, result.HttpStatusCode);
        }

        [Fact]
        public void Throttling_without_a_wait_from_the_service_waits_a_minute()
        {
            Assert.Equal(TimeSpan.FromSeconds(60), GraphErrorClassifier.ClassifyError(GraphError(429)).RetryDelay);
            // A Retry-After date already past counts as no wait given.
            Assert.Equal(TimeSpan.FromSeconds(60), GraphErrorClassifier.ClassifyError(GraphError(429, retryAfter: "Tue, 01 Jan 2019 00:00:00 GMT")).RetryDelay);
        }

        /// <summary>
        /// Each server status has its own pause: for example, 503 waits 60 seconds, 502 waits 45
        /// and the others wait 30. A change to any of these delays must change these rows.
        /// </summary>
        [Theory]
        [InlineData(500, 30)]
        [InlineData(502, 45)]
        [InlineData(503, 60)]
        [InlineData(504, 30)]
        [InlineData(507, 30)]
        public void Server_errors_are_retried_after_a_pause(int status, int seconds)
        {
            var result = GraphErrorClassifier.ClassifyError(GraphError(status));

            Assert.Equal(ErrorCategory.Transient, result.Category);
            Assert.True(result.ShouldRetry);
            Assert.Equal(TimeSpan.FromSeconds(seconds), result.RetryDelay);
        }

        /// <summary>
        /// Refusals (401, 403) and a missing item (404) get their own categories, while 400 and 409
        /// fall to Permanent. None is retried and none carries a delay, so a caller must not treat
        /// RetryDelay as a wait for these.
        /// </summary>
        [Theory]
        [InlineData(401, ErrorCategory.Authentication)]
        [InlineData(403, ErrorCategory.Authentication)]
        [InlineData(404, ErrorCategory.ResourceAccess)]
        [InlineData(400, ErrorCategory.Permanent)]
        [InlineData(409, ErrorCategory.Permanent)]
        public void Refusals_and_missing_items_are_not_retried(int status, ErrorCategory category)
        {
            var result = GraphErrorClassifier.ClassifyError(GraphError(status));

            Assert.Equal(category, result.Category);
            Assert.False(result.ShouldRetry);
            Assert.Null(result.RetryDelay);
        }

        [Fact]
        public void An_expired_delta_token_lets_the_folder_go_on()
        {
            var gone = GraphErrorClassifier.ClassifyError(GraphError(410));
            // A plain 400 is Permanent in the test above, but a message about the delta link turns
            // it into DeltaToken, so for a 400 the message can override the status. A 410 is
            // DeltaToken by status alone, and both are retried.
            var badDelta = GraphErrorClassifier.ClassifyError(GraphError(400, "400 Bad Request: the delta link is no longer valid"));

            Assert.Equal(ErrorCategory.DeltaToken, gone.Category);
            Assert.True(gone.ShouldRetry);
            Assert.Equal(ErrorCategory.DeltaToken, badDelta.Category);
            Assert.True(badDelta.ShouldRetry);
        }

        /// <summary>
        /// Status 418 has no mapping of its own, so the word after "Error Code:" in the message
        /// picks the category. "timeout" gives Transient with a 30-second wait and is kept as
        /// GraphErrorCode, "forbidden" gives Authentication, and a message with no code ends in
        /// Permanent.
        /// </summary>
        [Fact]
        public void For_an_unlisted_status_the_code_in_the_message_decides()
        {
            var timeout = GraphErrorClassifier.ClassifyError(GraphError(418, "Error Code: timeout"));
            var forbidden = GraphErrorClassifier.ClassifyError(GraphError(418, "Error Code: forbidden"));
            var none = GraphErrorClassifier.ClassifyError(GraphError(418, "I'm a teapot"));

            Assert.Equal(ErrorCategory.Transient, timeout.Category);
            Assert.Equal(TimeSpan.FromSeconds(30), timeout.RetryDelay);
            Assert.Equal("timeout", timeout.GraphErrorCode);
            Assert.Equal(ErrorCategory.Authentication, forbidden.Category);
            Assert.Equal(ErrorCategory.Permanent, none.Category);
        }

        /// <summary>
        /// Exceptions without an HTTP status are sorted by type. A TimeoutException waits 30
        /// seconds and an HttpRequestException waits 45. A WebException is judged by its Status, so
        /// a closed connection is retried and a TrustFailure is not.
        /// </summary>
        [Fact]
        public void Network_trouble_is_retried_and_certificate_trouble_is_not()
        {
            Assert.Equal(TimeSpan.FromSeconds(30), GraphErrorClassifier.ClassifyError(new TimeoutException()).RetryDelay);
            Assert.Equal(TimeSpan.FromSeconds(45), GraphErrorClassifier.ClassifyError(new HttpRequestException("DNS lookup failed")).RetryDelay);
            Assert.True(GraphErrorClassifier.ClassifyError(new WebException("closed", WebExceptionStatus.ConnectionClosed)).ShouldRetry);
            Assert.False(GraphErrorClassifier.ClassifyError(new WebException("bad certificate", WebExceptionStatus.TrustFailure)).ShouldRetry);
        }

        [Fact]
        public void Unknown_failures_are_not_retried()
        {
            var result = GraphErrorClassifier.ClassifyError(new InvalidOperationException("boom"));

            Assert.Equal(ErrorCategory.Unknown, result.Category);
            Assert.False(result.ShouldRetry);
            // Any other exception type is Unknown and not retried, while a null exception yields
            // Permanent instead of an exception from the classifier.
            Assert.Equal(ErrorCategory.Permanent, GraphErrorClassifier.ClassifyError(null).Category);
        }
    }
}
