// Stands in for the data classes of the Enterprise License Manager API client (package Google.Apis.Licensing.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Licensing.v1.Data;

public class LicenseAssignment : IDirectResponseSchema
{
    public virtual string UserId { get; set; }

    public virtual string ProductId { get; set; }

    public virtual string SkuId { get; set; }

    public virtual string ETag { get; set; }
}

public class LicenseAssignmentInsert : IDirectResponseSchema
{
    public virtual string UserId { get; set; }

    public virtual string ETag { get; set; }
}

public class LicenseAssignmentList : IDirectResponseSchema
{
    public virtual IList<LicenseAssignment> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}
