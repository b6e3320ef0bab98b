/// <summary>
/// Combines Google API request interception, failed-response handling and client setup, and
/// supplies a user-agent string.
/// </summary>
internal interface IGoogleHttpHandler : Google.Apis.Http.IHttpExecuteInterceptor, Google.Apis.Http.IHttpUnsuccessfulResponseHandler, Google.Apis.Http.IConfigurableHttpClientInitializer
{
    string GetUserAgent();
}
