/*
 * Posts JSON to the web service over plain HTTP with a bearer token, retrying failures through a
 * Polly policy. MakePostRequest builds the full url, and each attempt calls MakePostRequestAsync,
 * resending once with a newly forced token on a 401. A remaining non-success status runs a HEAD
 * probe and throws, which starts the next attempt.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using NLog;
using Polly;
using Polly.Retry;

internal sealed class WebServiceHttpClient : IWebServiceWebClient
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(WebServiceHttpClient));

    /// <summary>
    /// One HttpClient shared by every instance, used for both the posts and the HEAD probes.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    private static DateTime DefaultCallSetLiveTo = DateTime.UtcNow.AddSeconds(-600);

    private readonly IGrpcServiceConfig _grpcServiceConfig;
    private readonly IServiceJwtProvider _jwtProvider;


    /// <summary>
    /// Any exception is retried 3 times after the first try, waiting retryAttempt seconds between
    /// tries (1s, 2s, then 3s), so there are at most 4 executions; the exception from the last one
    /// reaches the caller.
    /// </summary>
    private readonly AsyncRetryPolicy _retryPolicy = Policy.Handle<Exception>()
        .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(retryAttempt));

    private static string _jwt;

    public WebServiceHttpClient(IGrpcServiceConfig grpcServiceConfig, IServiceJwtProvider jwtProvider)
    {
        _jwt = string.Empty;

        _grpcServiceConfig = grpcServiceConfig;
        _jwtProvider = jwtProvider ?? throw new ArgumentNullException(nameof(jwtProvider));
    }

    public async Task MakePostRequest(string url, string data)
    {
        // The web API's address (host and port) is the one it writes into the master registry.
        url = $"{Uri.UriSchemeHttp}://{_grpcServiceConfig.GetPrimaryServiceUrl()}{url}";
        await _retryPolicy.ExecuteAsync(async () =>
        {
            var response = await MakePostRequestAsync(url, data);

            // If response is null, this check and the success check below are both false, so the
            // attempt ends without error.
            if (response?.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                Logger.Warn($"Unauthorised access to WebService");

                // This resend happens within the same attempt and replaces the first response for
                // the success check below.
                response = await MakePostRequestAsync(url, data, true);
            }

            // A failed post throws, and so triggers a retry; when a HEAD to the same url also
            // fails, that is logged before throwing.
            if (response?.IsSuccessStatusCode == false)
            {
                // Both branches throw the same exception, so the probe decides only whether the
                // warning is written.
                if (await IsResponseSuccessStatusCodeAsync(url))
                {
                    throw new HttpRequestException(
                        $"Failure during post request to {url} - Status code: {response.StatusCode.ToString()}");
                }

                Logger.Warn("Successful attempt to query {url}", url);

                throw new HttpRequestException(
                    $"Failure during post request to {url} - Status code: {response.StatusCode.ToString()}");
            }
        });
    }

    private async Task<HttpResponseMessage> MakePostRequestAsync(string url, string data, bool forceRecreateJwt = false)
    {
        // The flag is passed straight to GetToken; it is true only on the resend after a 401.
        var jwt = _jwtProvider.GetToken(forceRecreateJwt);

        var request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
        request.Content = new StringContent(data, Encoding.UTF8, "application/json");

        return await HttpClient.SendAsync(request);
    }

    private static async Task<bool> IsResponseSuccessStatusCodeAsync(string url)
    {
        try
        {
            // The probe sends no Authorization header, unlike the post.
            using var request = new HttpRequestMessage(HttpMethod.Head, url);
            using var response = await HttpClient.SendAsync(request);

            return response.IsSuccessStatusCode;
        }
        catch
        {
            // Any exception from the HEAD probe counts as unreachable.
            return false;
        }
    }
}
