// Stands in for the Cloud Identity API client (package Google.Apis.CloudIdentity.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see CloudIdentityApi.cs).
using Google.Apis.CloudIdentity.v1.Data;
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.CloudIdentity.v1;

public class CloudIdentityService : LocalApiService
{
    public CloudIdentityService(Initializer initializer) : base(initializer, new CloudIdentityApi())
    {
        Policies = new PoliciesResource(this);
    }

    public override string Name => "cloudidentity";

    protected override string DefaultBaseUri => "https://cloudidentity.googleapis.com/";

    public virtual PoliciesResource Policies { get; }
}

public class PoliciesResource(IClientService service)
{
    public virtual ListRequest List() => new(service);

    public class ListRequest(IClientService service)
        : LocalApiRequest<ListPoliciesResponse>(service, "GET", "v1/policies", null)
    {
        [RequestParameter("filter", RequestParameterType.Query)]
        public virtual string Filter { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }
}
