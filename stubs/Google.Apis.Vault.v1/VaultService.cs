// Stands in for the Vault API client (package Google.Apis.Vault.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see VaultApi.cs).
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Google.Apis.Vault.v1.Data;
using Stubs.GoogleApis;

namespace Google.Apis.Vault.v1;

public class VaultService : LocalApiService
{
    public VaultService(Initializer initializer) : base(initializer, new VaultApi())
    {
        Matters = new MattersResource(this);
    }

    public override string Name => "vault";

    protected override string DefaultBaseUri => "https://vault.googleapis.com/";

    public virtual MattersResource Matters { get; }

    public static class Scope
    {
        public const string Ediscovery = "https://www.googleapis.com/auth/ediscovery";
        public const string EdiscoveryReadonly = "https://www.googleapis.com/auth/ediscovery.readonly";
    }
}

/// <summary>
/// Only list, create, close and delete are here; the public MattersResource also offers get,
/// update, reopen, undelete, count and permission calls.
/// </summary>
public class MattersResource(IClientService service)
{
    public virtual HoldsResource Holds { get; } = new(service);

    public virtual ExportsResource Exports { get; } = new(service);

    public virtual ListRequest List() => new(service);

    public virtual CreateRequest Create(Matter body) => new(service, body);

    public virtual CloseRequest Close(CloseMatterRequest body, string matterId) => new(service, body, matterId);

    public virtual DeleteRequest Delete(string matterId) => new(service, matterId);

    public class ListRequest(IClientService service)
        : LocalApiRequest<ListMattersResponse>(service, "GET", "v1/matters", null)
    {
        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        [RequestParameter("state", RequestParameterType.Query)]
        public virtual string State { get; set; }
    }

    public class CreateRequest(IClientService service, Matter body)
        : LocalApiRequest<Matter>(service, "POST", "v1/matters", body)
    {
    }

    public class CloseRequest(IClientService service, CloseMatterRequest body, string matterId)
        : LocalApiRequest<CloseMatterResponse>(service, "POST", "v1/matters/{matterId}:close", body)
    {
        [RequestParameter("matterId", RequestParameterType.Path)]
        public virtual string MatterId { get; } = matterId;
    }

    public class DeleteRequest(IClientService service, string matterId)
        : LocalApiRequest<Matter>(service, "DELETE", "v1/matters/{matterId}", null)
    {
        [RequestParameter("matterId", RequestParameterType.Path)]
        public virtual string MatterId { get; } = matterId;
    }

    public class HoldsResource(IClientService service)
    {
        public virtual CreateRequest Create(Hold body, string matterId) => new(service, body, matterId);

        public virtual DeleteRequest Delete(string matterId, string holdId) => new(service, matterId, holdId);

        public class CreateRequest(IClientService service, Hold body, string matterId)
            : LocalApiRequest<Hold>(service, "POST", "v1/matters/{matterId}/holds", body)
        {
            [RequestParameter("matterId", RequestParameterType.Path)]
            public virtual string MatterId { get; } = matterId;
        }

        public class DeleteRequest(IClientService service, string matterId, string holdId)
            : LocalApiRequest<Empty>(service, "DELETE", "v1/matters/{matterId}/holds/{holdId}", null)
        {
            [RequestParameter("matterId", RequestParameterType.Path)]
            public virtual string MatterId { get; } = matterId;

            [RequestParameter("holdId", RequestParameterType.Path)]
            public virtual string HoldId { get; } = holdId;
        }
    }

    public class ExportsResource(IClientService service)
    {
        public virtual CreateRequest Create(Export body, string matterId) => new(service, body, matterId);

        public virtual GetRequest Get(string matterId, string exportId) => new(service, matterId, exportId);

        public virtual DeleteRequest Delete(string matterId, string exportId) => new(service, matterId, exportId);

        public class CreateRequest(IClientService service, Export body, string matterId)
            : LocalApiRequest<Export>(service, "POST", "v1/matters/{matterId}/exports", body)
        {
            [RequestParameter("matterId", RequestParameterType.Path)]
            public virtual string MatterId { get; } = matterId;
        }

        public class GetRequest(IClientService service, string matterId, string exportId)
            : LocalApiRequest<Export>(service, "GET", "v1/matters/{matterId}/exports/{exportId}", null)
        {
            [RequestParameter("matterId", RequestParameterType.Path)]
            public virtual string MatterId { get; } = matterId;

            [RequestParameter("exportId", RequestParameterType.Path)]
            public virtual string ExportId { get; } = exportId;
        }

        public class DeleteRequest(IClientService service, string matterId, string exportId)
            : LocalApiRequest<Empty>(service, "DELETE", "v1/matters/{matterId}/exports/{exportId}", null)
        {
            [RequestParameter("matterId", RequestParameterType.Path)]
            public virtual string MatterId { get; } = matterId;

            [RequestParameter("exportId", RequestParameterType.Path)]
            public virtual string ExportId { get; } = exportId;
        }
    }
}
