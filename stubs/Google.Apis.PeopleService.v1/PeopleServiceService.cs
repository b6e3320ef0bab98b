// Stands in for the People API client (package Google.Apis.PeopleService.v1), which no registry serves: only the members that
// the callers use, written from those calls. Its calls are served from a local folder (see PeopleServiceApi.cs).
using Google.Apis.Download;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using Stubs.GoogleApis;

namespace Google.Apis.PeopleService.v1;

public class PeopleServiceService : LocalApiService
{
    public PeopleServiceService(Initializer initializer) : base(initializer, new PeopleServiceApi())
    {
        People = new PeopleResource(this);
        ContactGroups = new ContactGroupsResource(this);
        OtherContacts = new OtherContactsResource(this);
    }

    public override string Name => "people";

    protected override string DefaultBaseUri => "https://people.googleapis.com/";

    public virtual PeopleResource People { get; }

    public virtual ContactGroupsResource ContactGroups { get; }

    public virtual OtherContactsResource OtherContacts { get; }
}

public class PeopleResource(IClientService service)
{
    public virtual ConnectionsResource Connections { get; } = new(service);

    public virtual CreateContactRequest CreateContact(Person body) => new(service, body);

    public virtual UpdateContactRequest UpdateContact(Person body, string resourceName) => new(service, body, resourceName);

    public virtual DeleteContactRequest DeleteContact(string resourceName) => new(service, resourceName);

    public virtual BatchCreateContactsRequest BatchCreateContacts(Data.BatchCreateContactsRequest body) => new(service, body);

    public virtual BatchUpdateContactsRequest BatchUpdateContacts(Data.BatchUpdateContactsRequest body) => new(service, body);

    public virtual BatchDeleteContactsRequest BatchDeleteContacts(Data.BatchDeleteContactsRequest body) => new(service, body);

    public virtual ListDirectoryPeopleRequest ListDirectoryPeople() => new(service);

    public class CreateContactRequest(IClientService service, Person body)
        : LocalApiRequest<Person>(service, "POST", "v1/people:createContact", body)
    {
        [RequestParameter("personFields", RequestParameterType.Query)]
        public virtual string PersonFields { get; set; }
    }

    public class UpdateContactRequest(IClientService service, Person body, string resourceName)
        : LocalApiRequest<Person>(service, "PATCH", "v1/{+resourceName}:updateContact", body)
    {
        [RequestParameter("resourceName", RequestParameterType.Path)]
        public virtual string ResourceName { get; } = resourceName;

        [RequestParameter("personFields", RequestParameterType.Query)]
        public virtual string PersonFields { get; set; }

        [RequestParameter("updatePersonFields", RequestParameterType.Query)]
        public virtual string UpdatePersonFields { get; set; }
    }

    public class DeleteContactRequest(IClientService service, string resourceName)
        : LocalApiRequest<Empty>(service, "DELETE", "v1/{+resourceName}:deleteContact", null)
    {
        [RequestParameter("resourceName", RequestParameterType.Path)]
        public virtual string ResourceName { get; } = resourceName;
    }

    public class BatchCreateContactsRequest(IClientService service, Data.BatchCreateContactsRequest body)
        : LocalApiRequest<BatchCreateContactsResponse>(service, "POST", "v1/people:batchCreateContacts", body)
    {
    }

    public class BatchUpdateContactsRequest(IClientService service, Data.BatchUpdateContactsRequest body)
        : LocalApiRequest<BatchUpdateContactsResponse>(service, "POST", "v1/people:batchUpdateContacts", body)
    {
    }

    public class BatchDeleteContactsRequest(IClientService service, Data.BatchDeleteContactsRequest body)
        : LocalApiRequest<Empty>(service, "POST", "v1/people:batchDeleteContacts", body)
    {
    }

    public class ListDirectoryPeopleRequest(IClientService service)
        : LocalApiRequest<ListDirectoryPeopleResponse>(service, "GET", "v1/people:listDirectoryPeople", null)
    {
        [RequestParameter("readMask", RequestParameterType.Query)]
        public virtual string ReadMask { get; set; }

        [RequestParameter("sources", RequestParameterType.Query)]
        public virtual Repeatable<SourcesEnum> Sources { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }

        public enum SourcesEnum
        {
            [StringValue("DIRECTORY_SOURCE_TYPE_UNSPECIFIED")] DIRECTORYSOURCETYPEUNSPECIFIED,
            [StringValue("DIRECTORY_SOURCE_TYPE_DOMAIN_CONTACT")] DIRECTORYSOURCETYPEDOMAINCONTACT,
            [StringValue("DIRECTORY_SOURCE_TYPE_DOMAIN_PROFILE")] DIRECTORYSOURCETYPEDOMAINPROFILE,
        }
    }

    public class ConnectionsResource(IClientService service)
    {
        public virtual ListRequest List(string resourceName) => new(service, resourceName);

        public class ListRequest(IClientService service, string resourceName)
            : LocalApiRequest<ListConnectionsResponse>(service, "GET", "v1/{+resourceName}/connections", null)
        {
            [RequestParameter("resourceName", RequestParameterType.Path)]
            public virtual string ResourceName { get; } = resourceName;

            [RequestParameter("personFields", RequestParameterType.Query)]
            public virtual string PersonFields { get; set; }

            /// <summary>
            /// Unlike the client library's request, this one has no SyncToken for sending a
            /// returned nextSyncToken back, so every listing here is a full one.
            /// </summary>
            [RequestParameter("requestSyncToken", RequestParameterType.Query)]
            public virtual bool? RequestSyncToken { get; set; }

            [RequestParameter("pageSize", RequestParameterType.Query)]
            public virtual int? PageSize { get; set; }

            [RequestParameter("pageToken", RequestParameterType.Query)]
            public virtual string PageToken { get; set; }
        }
    }
}

public class ContactGroupsResource(IClientService service)
{
    public virtual GetRequest Get(string resourceName) => new(service, resourceName);

    public virtual ListRequest List() => new(service);

    public virtual CreateRequest Create(CreateContactGroupRequest body) => new(service, body);

    public virtual UpdateRequest Update(UpdateContactGroupRequest body, string resourceName) => new(service, body, resourceName);

    public class GetRequest(IClientService service, string resourceName)
        : LocalApiRequest<ContactGroup>(service, "GET", "v1/{+resourceName}", null)
    {
        [RequestParameter("resourceName", RequestParameterType.Path)]
        public virtual string ResourceName { get; } = resourceName;

        [RequestParameter("groupFields", RequestParameterType.Query)]
        public virtual string GroupFields { get; set; }
    }

    public class ListRequest(IClientService service)
        : LocalApiRequest<ListContactGroupsResponse>(service, "GET", "v1/contactGroups", null)
    {
        [RequestParameter("groupFields", RequestParameterType.Query)]
        public virtual string GroupFields { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }

    public class CreateRequest(IClientService service, CreateContactGroupRequest body)
        : LocalApiRequest<ContactGroup>(service, "POST", "v1/contactGroups", body)
    {
    }

    public class UpdateRequest(IClientService service, UpdateContactGroupRequest body, string resourceName)
        : LocalApiRequest<ContactGroup>(service, "PUT", "v1/{+resourceName}", body)
    {
        [RequestParameter("resourceName", RequestParameterType.Path)]
        public virtual string ResourceName { get; } = resourceName;
    }
}

public class OtherContactsResource(IClientService service)
{
    public virtual ListRequest List() => new(service);

    public class ListRequest(IClientService service)
        : LocalApiRequest<ListOtherContactsResponse>(service, "GET", "v1/otherContacts", null)
    {
        [RequestParameter("readMask", RequestParameterType.Query)]
        public virtual string ReadMask { get; set; }

        [RequestParameter("pageSize", RequestParameterType.Query)]
        public virtual int? PageSize { get; set; }

        [RequestParameter("pageToken", RequestParameterType.Query)]
        public virtual string PageToken { get; set; }
    }
}
