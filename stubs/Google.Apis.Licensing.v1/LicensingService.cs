// Stands in for the Enterprise License Manager API client (package Google.Apis.Licensing.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see LicensingApi.cs).
using Google.Apis.Download;
using Google.Apis.Licensing.v1.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Licensing.v1;

public class LicensingService : LocalApiService
{
    public LicensingService(Initializer initializer) : base(initializer, new LicensingApi())
    {
        LicenseAssignments = new LicenseAssignmentsResource(this);
    }

    public override string Name => "licensing";

    protected override string DefaultBaseUri => "https://licensing.googleapis.com/";

    public virtual LicenseAssignmentsResource LicenseAssignments { get; }

    public static class Scope
    {
        public const string AppsLicensing = "https://www.googleapis.com/auth/apps.licensing";
    }
}

public class LicenseAssignmentsResource(IClientService service)
{
    public virtual ListForProductRequest ListForProduct(string productId, string customerId) => new(service, productId, customerId);

    public virtual GetRequest Get(string productId, string skuId, string userId) => new(service, productId, skuId, userId);

    public virtual InsertRequest Insert(LicenseAssignmentInsert body, string productId, string skuId) => new(service, body, productId, skuId);

    public class ListForProductRequest(IClientService service, string productId, string customerId)
        : LocalApiRequest<LicenseAssignmentList>(service, "GET", "apps/licensing/v1/product/{productId}/users", null)
    {
        [RequestParameter("productId", RequestParameterType.Path)]
        public virtual string ProductId { get; } = productId;

        /// <summary>
        /// Registered as an optional query parameter by LocalApiRequest, so a null customerId goes
        /// out unchecked, where the published client rejects it as required.
        /// </summary>
        [RequestParameter("customerId", RequestParameterType.Query)]
        public virtual string CustomerId { get; } = customerId;

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class GetRequest(IClientService service, string productId, string skuId, string userId)
        : LocalApiRequest<LicenseAssignment>(service, "GET", "apps/licensing/v1/product/{productId}/sku/{skuId}/user/{userId}", null)
    {
        [RequestParameter("productId", RequestParameterType.Path)]
        public virtual string ProductId { get; } = productId;

        [RequestParameter("skuId", RequestParameterType.Path)]
        public virtual string SkuId { get; } = skuId;

        [RequestParameter("userId", RequestParameterType.Path)]
        public virtual string UserId { get; } = userId;
    }

    public class InsertRequest(IClientService service, LicenseAssignmentInsert body, string productId, string skuId)
        : LocalApiRequest<LicenseAssignment>(service, "POST", "apps/licensing/v1/product/{productId}/sku/{skuId}/user", body)
    {
        [RequestParameter("productId", RequestParameterType.Path)]
        public virtual string ProductId { get; } = productId;

        [RequestParameter("skuId", RequestParameterType.Path)]
        public virtual string SkuId { get; } = skuId;
    }
}
