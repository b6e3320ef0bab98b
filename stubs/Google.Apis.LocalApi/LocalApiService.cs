// Shared base of the Google API client stand-ins in stubs/Google.Apis.*/ (not a package of its own).
// Each stand-in service is a real Google.Apis BaseClientService whose HTTP client ends in LocalApiHandler,
// which serves the API's REST calls from a local folder instead of Google's servers.
using Google.Apis.Json;
using Google.Apis.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Stubs.GoogleApis;

public abstract class LocalApiService : BaseClientService
{
    private static readonly NewtonsoftJsonSerializer CamelCaseSerializer = new(new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        NullValueHandling = NullValueHandling.Ignore,
        DateParseHandling = DateParseHandling.None,
    });

    protected LocalApiService(Initializer initializer, LocalApi api) : base(Attach(initializer, api))
    {
    }

    /// <summary>The host name of the real API (gmail.googleapis.com); its data lives in a folder of that name.</summary>
    protected abstract string DefaultBaseUri { get; }

    public override string BaseUri => BaseUriOverride ?? DefaultBaseUri;

    public override string BasePath => "";

    public override IList<string> Features => Array.Empty<string>();

    private static Initializer Attach(Initializer initializer, LocalApi api)
    {
        initializer ??= new Initializer();
        initializer.HttpClientFactory = new LocalApiHttpClientFactory(api);
        initializer.Serializer = CamelCaseSerializer;
        return initializer;
    }
}
