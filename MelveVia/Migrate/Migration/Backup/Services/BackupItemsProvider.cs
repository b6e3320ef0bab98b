/*
 * Fetches one typed page of backup items by POSTing the request as JSON to a caller-supplied
 * endpoint, authenticated with a bearer token that the secret manager returns for that endpoint.
 * GetAsync checks its arguments, then runs SendItemsRequestAsync inside a Polly wait-and-retry
 * policy that the constructor builds once and every call shares. A missing token or a non-success
 * status becomes a BackupRestoreException, which the policy retries; other exception types pass
 * straight through. The response body is deserialized with Newtonsoft.Json into
 * BackupItemsResponse<T>.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI.MaaS;
using MelveVia.Migrate.Migration.Backup.Exceptions;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Backup.Models;
using NLog;
using Polly;
using Polly.Retry;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    /// <summary>
    /// Provides backup items from a REST API endpoint with built-in retry logic.
    /// </summary>
    public sealed class BackupItemsProvider : IBackupItemsProvider
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISecretManager _secretManager;
        private readonly AsyncRetryPolicy _retryPolicy;
        private static readonly Logger _logger = LogManager.GetLogger(nameof(BackupItemsProvider));
        private static readonly Random _jitterer = new Random();

        /// <summary>
        /// retryCount counts retries after the first try, so the default of 5 allows up to six
        /// attempts before the last BackupRestoreException reaches the caller.
        /// </summary>
        public BackupItemsProvider(IHttpClientFactory httpClientFactory, ISecretManager secretManager, int retryCount = 5)
        {
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));

            // Configure retry policy: exponential backoff with jitter for transient failures
            _retryPolicy = Policy
                .Handle<BackupRestoreException>() // Retry only BackupRestore exceptions
                .WaitAndRetryAsync(
                    retryCount: retryCount,
                    sleepDurationProvider: (attempt) =>
                    {
                        // Calculate delay with exponential backoff and jitter
                        var delay = TimeSpan.FromMilliseconds(50 * Math.Pow(2, attempt) + _jitterer.Next(1, 100));
                        // Polly numbers attempts from 1, so the first retry waits 100ms plus
                        // 1–99ms of jitter (101–199ms) and the fifth waits 1600ms plus jitter
                        // (1601–1699ms).
                        _logger.Warn("Retry attempt {0} after {1}ms delay", attempt, delay.TotalMilliseconds);
                        return delay;
                    });
        }

        /// <summary>
        /// Fetches backup items from the specified endpoint with retry logic.
        /// </summary>
        public async Task<BackupItemsResponse<T>> GetAsync<T>(BackupItemsRequest request, string endpoint) where T : class
        {
            // These checks run before the policy, so a null request or an empty endpoint fails at
            // once and is never retried.
            ThrowIf.Argument.IsNull(request, nameof(request));
            ThrowIf.Argument.IsEmpty(endpoint, nameof(endpoint));

            // Execute HTTP request with retry policy
            return await GetRetryPolicy().ExecuteAsync(async () => await SendItemsRequestAsync<T>(request, endpoint));
        }

        /// <summary>
        /// Each retry repeats this whole method, so every attempt gets a new client and a new
        /// token.
        /// </summary>
        private async Task<BackupItemsResponse<T>> SendItemsRequestAsync<T>(BackupItemsRequest request, string endpoint) where T : class
        {
            try
            {
                // The client comes from the factory on each attempt, so the Authorization header
                // set below is confined to this attempt's client.
                var client = _httpClientFactory.CreateClient();
                var token = await _secretManager.GetIdentityTokenAsync(endpoint);

                // A null or empty token is turned into a BackupRestoreException so that it is
                // retried like a failed request.
                if (string.IsNullOrEmpty(token))
                {
                    throw new BackupRestoreException("Failed to retrieve identity token from secret manager.");
                }

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, endpoint)
                {
                    Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json")
                };

                var response = await client.SendAsync(httpRequest);
                // Any non-2xx status is retried without its body being read; only the status code
                // goes into the message.
                if (!response.IsSuccessStatusCode)
                {
                    throw new BackupRestoreException($"{response.StatusCode}: request failed with this status code.");
                }

                var json = await response.Content.ReadAsStringAsync();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<BackupItemsResponse<T>>(json);
            }
            catch (Exception ex)
            {
                // Every failed attempt is logged, including those that later succeed on retry, and
                // the bare throw keeps the original exception type for the policy to match.
                _logger.Error(ex, "Failed to fetch backup items: {0}", ex.Message);
                throw; // Propagate to Polly
            }
        }

        private AsyncRetryPolicy GetRetryPolicy() => _retryPolicy;
    }
}
