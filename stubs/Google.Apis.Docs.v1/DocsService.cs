// Stands in for the Docs API client (package Google.Apis.Docs.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see DocsApi.cs).
using Google.Apis.Docs.v1.Data;
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Docs.v1;

public class DocsService : LocalApiService
{
    public DocsService(Initializer initializer) : base(initializer, new DocsApi())
    {
        Documents = new DocumentsResource(this);
    }

    public override string Name => "docs";

    protected override string DefaultBaseUri => "https://docs.googleapis.com/";

    public virtual DocumentsResource Documents { get; }

    /// <summary>
    /// Only the documents scope is defined here, while the client library's Scope also lists the
    /// read-only and Drive scopes.
    /// </summary>
    public static class Scope
    {
        public const string Documents = "https://www.googleapis.com/auth/documents";
    }
}

public class DocumentsResource(IClientService service)
{
    public virtual GetRequest Get(string documentId) => new(service, documentId);

    public virtual BatchUpdateRequest BatchUpdate(BatchUpdateDocumentRequest body, string documentId) => new(service, body, documentId);

    public class GetRequest(IClientService service, string documentId)
        : LocalApiRequest<Document>(service, "GET", "v1/documents/{documentId}", null)
    {
        [RequestParameter("documentId", RequestParameterType.Path)]
        public virtual string DocumentId { get; } = documentId;

        [RequestParameter("includeTabsContent", RequestParameterType.Query)]
        public virtual bool? IncludeTabsContent { get; set; }
    }

    public class BatchUpdateRequest(IClientService service, BatchUpdateDocumentRequest body, string documentId)
        : LocalApiRequest<BatchUpdateDocumentResponse>(service, "POST", "v1/documents/{documentId}:batchUpdate", body)
    {
        [RequestParameter("documentId", RequestParameterType.Path)]
        public virtual string DocumentId { get; } = documentId;
    }
}
