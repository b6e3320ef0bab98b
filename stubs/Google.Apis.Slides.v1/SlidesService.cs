// Stands in for the Slides API client (package Google.Apis.Slides.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see SlidesApi.cs).
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Slides.v1.Data;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Slides.v1;

public class SlidesService : LocalApiService
{
    public SlidesService(Initializer initializer) : base(initializer, new SlidesApi())
    {
        Presentations = new PresentationsResource(this);
    }

    public override string Name => "slides";

    protected override string DefaultBaseUri => "https://slides.googleapis.com/";

    public virtual PresentationsResource Presentations { get; }

    /// <summary>
    /// Holds only Presentations, while the client library's Scope also has the read-only and Drive
    /// scopes.
    /// </summary>
    public static class Scope
    {
        public const string Presentations = "https://www.googleapis.com/auth/presentations";
    }
}

/// <summary>
/// Offers no Create or Pages, unlike the client library's resource.
/// </summary>
public class PresentationsResource(IClientService service)
{
    public virtual GetRequest Get(string presentationId) => new(service, presentationId);

    public virtual BatchUpdateRequest BatchUpdate(BatchUpdatePresentationRequest body, string presentationId) => new(service, body, presentationId);

    public class GetRequest(IClientService service, string presentationId)
        : LocalApiRequest<Presentation>(service, "GET", "v1/presentations/{presentationId}", null)
    {
        [RequestParameter("presentationId", RequestParameterType.Path)]
        public virtual string PresentationId { get; } = presentationId;
    }

    public class BatchUpdateRequest(IClientService service, BatchUpdatePresentationRequest body, string presentationId)
        : LocalApiRequest<BatchUpdatePresentationResponse>(service, "POST", "v1/presentations/{presentationId}:batchUpdate", body)
    {
        [RequestParameter("presentationId", RequestParameterType.Path)]
        public virtual string PresentationId { get; } = presentationId;
    }
}
