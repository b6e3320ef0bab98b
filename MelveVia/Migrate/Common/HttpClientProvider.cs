/*
 * Shares one HttpClient across the process, created on first access to Client with a 30-second
 * timeout and a User-Agent header from VersionHelper. Lazy<T> in its default mode is thread-safe,
 * so concurrent first calls build only one client.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MelveVia.Migrate.Common
{
    public static class HttpClientProvider
    {
        private static readonly Lazy<HttpClient> _client = new(() =>
        {
            var client = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };

            client.DefaultRequestHeaders.UserAgent
                .ParseAdd(VersionHelper.GetUserAgent());

            return client;
        });

        public static HttpClient Client => _client.Value;
    }
}
