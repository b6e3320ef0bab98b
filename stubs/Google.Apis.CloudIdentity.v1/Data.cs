// Stands in for the data classes of the Cloud Identity API client (package Google.Apis.CloudIdentity.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.CloudIdentity.v1.Data;

public class ListPoliciesResponse : IDirectResponseSchema
{
    public virtual IList<Policy> Policies { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Policy : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Customer { get; set; }

    public virtual string Type { get; set; }

    public virtual PolicyQuery PolicyQuery { get; set; }

    public virtual Setting Setting { get; set; }

    public virtual string ETag { get; set; }
}

public class PolicyQuery : IDirectResponseSchema
{
    public virtual string OrgUnit { get; set; }

    public virtual string Group { get; set; }

    public virtual string Query { get; set; }

    public virtual string ETag { get; set; }
}

public class Setting : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual IDictionary<string,object> Value { get; set; }

    public virtual string ETag { get; set; }
}
