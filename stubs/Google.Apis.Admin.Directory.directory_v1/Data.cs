// Stands in for the data classes of the Admin SDK Directory API client (package Google.Apis.Admin.Directory.directory_v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.Admin.Directory.directory_v1.Data;

public class User : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string PrimaryEmail { get; set; }

    public virtual string CustomerId { get; set; }

    public virtual string Password { get; set; }

    public virtual bool? Suspended { get; set; }

    public virtual bool? Archived { get; set; }

    public virtual bool? ChangePasswordAtNextLogin { get; set; }

    public virtual UserName Name { get; set; }

    public virtual string ETag { get; set; }
}

public class UserName : IDirectResponseSchema
{
    public virtual string GivenName { get; set; }

    public virtual string FamilyName { get; set; }

    public virtual string FullName { get; set; }

    public virtual string ETag { get; set; }
}

public class Users : IDirectResponseSchema
{
    [Newtonsoft.Json.JsonProperty("users")]
    public virtual IList<User> UsersValue { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Group : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Email { get; set; }

    public virtual string Name { get; set; }

    public virtual string Description { get; set; }

    public virtual IList<string> Aliases { get; set; }

    public virtual string ETag { get; set; }
}

public class Groups : IDirectResponseSchema
{
    [Newtonsoft.Json.JsonProperty("groups")]
    public virtual IList<Group> GroupsValue { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Member : IDirectResponseSchema
{
    public virtual string Id { get; set; }

    public virtual string Email { get; set; }

    public virtual string Role { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class Members : IDirectResponseSchema
{
    [Newtonsoft.Json.JsonProperty("members")]
    public virtual IList<Member> MembersValue { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Alias : IDirectResponseSchema
{
    [Newtonsoft.Json.JsonProperty("alias")]
    public virtual string AliasValue { get; set; }

    public virtual string ETag { get; set; }
}

public class Aliases : IDirectResponseSchema
{
    [Newtonsoft.Json.JsonProperty("aliases")]
    public virtual IList<object> AliasesValue { get; set; }

    public virtual string ETag { get; set; }
}

public class CalendarResource : IDirectResponseSchema
{
    public virtual string ResourceId { get; set; }

    public virtual string ResourceName { get; set; }

    public virtual string ResourceEmail { get; set; }

    public virtual string ResourceType { get; set; }

    public virtual string ResourceDescription { get; set; }

    public virtual string ETag { get; set; }
}

public class CalendarResources : IDirectResponseSchema
{
    public virtual IList<CalendarResource> Items { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class Domains : IDirectResponseSchema
{
    public virtual string DomainName { get; set; }

    public virtual bool? Verified { get; set; }

    public virtual bool? IsPrimary { get; set; }

    public virtual string ETag { get; set; }
}

public class Domains2 : IDirectResponseSchema
{
    public virtual IList<Domains> Domains { get; set; }

    public virtual string ETag { get; set; }
}
