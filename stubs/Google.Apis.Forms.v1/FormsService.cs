// Stands in for the Forms API client (package Google.Apis.Forms.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see FormsApi.cs).
using Google.Apis.Download;
using Google.Apis.Forms.v1.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Forms.v1;

public class FormsService : LocalApiService
{
    public FormsService(Initializer initializer) : base(initializer, new FormsApi())
    {
        Forms = new FormsResource(this);
    }

    public override string Name => "forms";

    protected override string DefaultBaseUri => "https://forms.googleapis.com/";

    public virtual FormsResource Forms { get; }
}

public class FormsResource(IClientService service)
{
    public virtual ResponsesResource Responses { get; } = new(service);

    public virtual GetRequest Get(string formId) => new(service, formId);

    public class GetRequest(IClientService service, string formId)
        : LocalApiRequest<Form>(service, "GET", "v1/forms/{formId}", null)
    {
        [RequestParameter("formId", RequestParameterType.Path)]
        public virtual string FormId { get; } = formId;
    }

    public class ResponsesResource(IClientService service)
    {
        public virtual ListRequest List(string formId) => new(service, formId);

        public class ListRequest(IClientService service, string formId)
            : LocalApiRequest<ListFormResponsesResponse>(service, "GET", "v1/forms/{formId}/responses", null)
        {
            [RequestParameter("formId", RequestParameterType.Path)]
            public virtual string FormId { get; } = formId;

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }
        }
    }
}
