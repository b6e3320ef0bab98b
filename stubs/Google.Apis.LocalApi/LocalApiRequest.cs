// Shared base of the stand-in requests (see LocalApiService.cs): a real Google.Apis ClientServiceRequest
// whose parameters are its [RequestParameter] properties, executed by the served library over LocalApiHandler.
using System.Reflection;
using Google.Apis.Discovery;
using Google.Apis.Download;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Stubs.GoogleApis;

public abstract class LocalApiRequest<TResponse> : ClientServiceRequest<TResponse>
{
    private readonly object _body;

    protected LocalApiRequest(IClientService service, string httpMethod, string restPath, object body = null) : base(service)
    {
        HttpMethod = httpMethod;
        RestPath = restPath;
        _body = body;
        InitParameters();
    }

    /// <summary>
    /// MethodName returns the REST path, where the library's generated requests return the API
    /// method's short name, such as "get".
    /// </summary>
    public override string MethodName => RestPath;

    /// <summary>
    /// Only fields, prettyPrint and quotaUser are declared here, while the library's generated base
    /// requests also declare alt, key, access_token, uploadType and the other standard query
    /// parameters.
    /// </summary>
    [RequestParameter("fields", RequestParameterType.Query)]
    public virtual string Fields { get; set; }

    [RequestParameter("prettyPrint", RequestParameterType.Query)]
    public virtual bool? PrettyPrint { get; set; }

    [RequestParameter("quotaUser", RequestParameterType.Query)]
    public virtual string QuotaUser { get; set; }

    public override string HttpMethod { get; }

    public override string RestPath { get; }

    protected override object GetBody() => _body;

    protected override void InitParameters()
    {
        base.InitParameters();
        foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
            var attribute = CustomAttributeExtensions.GetCustomAttribute<RequestParameterAttribute>(property);
            if (attribute == null || RequestParameters.ContainsKey(attribute.Name))
            {
                continue;
            }
            var isPath = attribute.Type == RequestParameterType.Path;
            RequestParameters.Add(attribute.Name, new Parameter
            {
                Name = attribute.Name,
                IsRequired = isPath,
                ParameterType = isPath ? "path" : "query",
            });
        }
    }

    /// <summary>The request's own URI with alt=media, for the requests whose callers download content.</summary>
    protected string MediaUri()
    {
        var uri = GenerateRequestUri();
        return uri + (uri.Contains('?') ? "&" : "?") + "alt=media";
    }

    protected IDownloadProgress DownloadMedia(Stream stream, MediaDownloader downloader) =>
        downloader.Download(MediaUri(), stream);

    protected Task<IDownloadProgress> DownloadMediaAsync(Stream stream, MediaDownloader downloader, CancellationToken cancellationToken = default) =>
        downloader.DownloadAsync(MediaUri(), stream, cancellationToken);
}
