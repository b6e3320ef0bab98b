// Stands in for the Admin SDK Directory API client (package Google.Apis.Admin.Directory.directory_v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see DirectoryApi.cs).
using Google.Apis.Admin.Directory.directory_v1.Data;
using Google.Apis.Download;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.Admin.Directory.directory_v1;

public class DirectoryService : LocalApiService
{
    /// <summary>
    /// The real DirectoryService constructor takes only the initializer and sends its requests over
    /// HTTP to the base URI. This one also passes a DirectoryApi instance to the base class.
    /// </summary>
    public DirectoryService(Initializer initializer) : base(initializer, new DirectoryApi())
    {
        Users = new UsersResource(this);
        Groups = new GroupsResource(this);
        Members = new MembersResource(this);
        Resources = new ResourcesResource(this);
        Domains = new DomainsResource(this);
    }

    public override string Name => "admin";

    protected override string DefaultBaseUri => "https://admin.googleapis.com/";

    public virtual UsersResource Users { get; }

    public virtual GroupsResource Groups { get; }

    public virtual MembersResource Members { get; }

    public virtual ResourcesResource Resources { get; }

    public virtual DomainsResource Domains { get; }

    public static class Scope
    {
        public const string AdminDirectoryUser = "https://www.googleapis.com/auth/admin.directory.user";
        public const string AdminDirectoryGroup = "https://www.googleapis.com/auth/admin.directory.group";
        public const string AdminDirectoryResourceCalendar = "https://www.googleapis.com/auth/admin.directory.resource.calendar";
    }
}

public class UsersResource(IClientService service)
{
    public virtual AliasesResource Aliases { get; } = new(service);

    public virtual GetRequest Get(string userKey) => new(service, userKey);

    public virtual ListRequest List() => new(service);

    public virtual PatchRequest Patch(User body, string userKey) => new(service, body, userKey);

    public virtual InsertRequest Insert(User body) => new(service, body);

    public class GetRequest(IClientService service, string userKey)
        : LocalApiRequest<User>(service, "GET", "admin/directory/v1/users/{userKey}", null)
    {
        [RequestParameter("userKey", RequestParameterType.Path)]
        public virtual string UserKey { get; } = userKey;
    }

    public class ListRequest(IClientService service)
        : LocalApiRequest<Data.Users>(service, "GET", "admin/directory/v1/users", null)
    {
        [RequestParameter("customer", RequestParameterType.Query)]
        public virtual string Customer { get; set; }

        [RequestParameter("domain", RequestParameterType.Query)]
        public virtual string Domain { get; set; }

        [RequestParameter("query", RequestParameterType.Query)]
        public virtual string Query { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class PatchRequest(IClientService service, User body, string userKey)
        : LocalApiRequest<User>(service, "PATCH", "admin/directory/v1/users/{userKey}", body)
    {
        [RequestParameter("userKey", RequestParameterType.Path)]
        public virtual string UserKey { get; } = userKey;
    }

    public class InsertRequest(IClientService service, User body)
        : LocalApiRequest<User>(service, "POST", "admin/directory/v1/users", body)
    {
    }

    public class AliasesResource(IClientService service)
    {
        public virtual ListRequest List(string userKey) => new(service, userKey);

        public virtual InsertRequest Insert(Alias body, string userKey) => new(service, body, userKey);

        public class ListRequest(IClientService service, string userKey)
            : LocalApiRequest<Aliases>(service, "GET", "admin/directory/v1/users/{userKey}/aliases", null)
        {
            [RequestParameter("userKey", RequestParameterType.Path)]
            public virtual string UserKey { get; } = userKey;
        }

        public class InsertRequest(IClientService service, Alias body, string userKey)
            : LocalApiRequest<Alias>(service, "POST", "admin/directory/v1/users/{userKey}/aliases", body)
        {
            [RequestParameter("userKey", RequestParameterType.Path)]
            public virtual string UserKey { get; } = userKey;
        }
    }
}

public class GroupsResource(IClientService service)
{
    public virtual AliasesResource Aliases { get; } = new(service);

    public virtual GetRequest Get(string groupKey) => new(service, groupKey);

    public virtual ListRequest List() => new(service);

    public virtual InsertRequest Insert(Group body) => new(service, body);

    public class GetRequest(IClientService service, string groupKey)
        : LocalApiRequest<Group>(service, "GET", "admin/directory/v1/groups/{groupKey}", null)
    {
        [RequestParameter("groupKey", RequestParameterType.Path)]
        public virtual string GroupKey { get; } = groupKey;
    }

    public class ListRequest(IClientService service)
        : LocalApiRequest<Data.Groups>(service, "GET", "admin/directory/v1/groups", null)
    {
        [RequestParameter("customer", RequestParameterType.Query)]
        public virtual string Customer { get; set; }

        [RequestParameter("domain", RequestParameterType.Query)]
        public virtual string Domain { get; set; }

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class InsertRequest(IClientService service, Group body)
        : LocalApiRequest<Group>(service, "POST", "admin/directory/v1/groups", body)
    {
    }

    public class AliasesResource(IClientService service)
    {
        public virtual InsertRequest Insert(Alias body, string groupKey) => new(service, body, groupKey);

        public class InsertRequest(IClientService service, Alias body, string groupKey)
            : LocalApiRequest<Alias>(service, "POST", "admin/directory/v1/groups/{groupKey}/aliases", body)
        {
            [RequestParameter("groupKey", RequestParameterType.Path)]
            public virtual string GroupKey { get; } = groupKey;
        }
    }
}

public class MembersResource(IClientService service)
{
    public virtual ListRequest List(string groupKey) => new(service, groupKey);

    public virtual InsertRequest Insert(Member body, string groupKey) => new(service, body, groupKey);

    public class ListRequest(IClientService service, string groupKey)
        : LocalApiRequest<Data.Members>(service, "GET", "admin/directory/v1/groups/{groupKey}/members", null)
    {
        [RequestParameter("groupKey", RequestParameterType.Path)]
        public virtual string GroupKey { get; } = groupKey;

        [RequestParameter("maxResults", RequestParameterType.Query)]
        public virtual int? MaxResults { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class InsertRequest(IClientService service, Member body, string groupKey)
        : LocalApiRequest<Member>(service, "POST", "admin/directory/v1/groups/{groupKey}/members", body)
    {
        [RequestParameter("groupKey", RequestParameterType.Path)]
        public virtual string GroupKey { get; } = groupKey;
    }
}

public class ResourcesResource(IClientService service)
{
    public virtual CalendarsResource Calendars { get; } = new(service);

    public class CalendarsResource(IClientService service)
    {
        public virtual ListRequest List(string customer) => new(service, customer);

        public virtual GetRequest Get(string customer, string calendarResourceId) => new(service, customer, calendarResourceId);

        public virtual InsertRequest Insert(CalendarResource body, string customer) => new(service, body, customer);

        public class ListRequest(IClientService service, string customer)
            : LocalApiRequest<CalendarResources>(service, "GET", "admin/directory/v1/customer/{customer}/resources/calendars", null)
        {
            [RequestParameter("customer", RequestParameterType.Path)]
            public virtual string Customer { get; } = customer;

            [RequestParameter("maxResults", RequestParameterType.Query)]
            public virtual int? MaxResults { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }
        }

        public class GetRequest(IClientService service, string customer, string calendarResourceId)
            : LocalApiRequest<CalendarResource>(service, "GET", "admin/directory/v1/customer/{customer}/resources/calendars/{calendarResourceId}", null)
        {
            [RequestParameter("customer", RequestParameterType.Path)]
            public virtual string Customer { get; } = customer;

            [RequestParameter("calendarResourceId", RequestParameterType.Path)]
            public virtual string CalendarResourceId { get; } = calendarResourceId;
        }

        public class InsertRequest(IClientService service, CalendarResource body, string customer)
            : LocalApiRequest<CalendarResource>(service, "POST", "admin/directory/v1/customer/{customer}/resources/calendars", body)
        {
            [RequestParameter("customer", RequestParameterType.Path)]
            public virtual string Customer { get; } = customer;
        }
    }
}

public class DomainsResource(IClientService service)
{
    public virtual ListRequest List(string customer) => new(service, customer);

    public class ListRequest(IClientService service, string customer)
        : LocalApiRequest<Domains2>(service, "GET", "admin/directory/v1/customer/{customer}/domains", null)
    {
        [RequestParameter("customer", RequestParameterType.Path)]
        public virtual string Customer { get; } = customer;
    }
}
