// Stands in for the data classes of the People API client (package Google.Apis.PeopleService.v1), which no registry serves:
// only the members that the callers use, written from those calls.
using Google.Apis.Requests;

namespace Google.Apis.PeopleService.v1.Data;

/// <summary>
/// Unlike the library's Person, no member carries a JsonProperty attribute, so JSON names come only
/// from the serializer's naming rules; fields the library has, such as photos, genders, skills or
/// coverPhotos, have no member here and are left out when a response is read.
/// </summary>
public class Person : IDirectResponseSchema
{
    public virtual string ResourceName { get; set; }

    public virtual PersonMetadata Metadata { get; set; }

    public virtual IList<Name> Names { get; set; }

    public virtual IList<Nickname> Nicknames { get; set; }

    public virtual IList<EmailAddress> EmailAddresses { get; set; }

    public virtual IList<PhoneNumber> PhoneNumbers { get; set; }

    public virtual IList<Address> Addresses { get; set; }

    public virtual IList<Organization> Organizations { get; set; }

    public virtual IList<Biography> Biographies { get; set; }

    public virtual IList<Birthday> Birthdays { get; set; }

    public virtual IList<Event> Events { get; set; }

    public virtual IList<ImClient> ImClients { get; set; }

    public virtual IList<Relation> Relations { get; set; }

    public virtual IList<Url> Urls { get; set; }

    public virtual IList<UserDefined> UserDefined { get; set; }

    public virtual IList<Occupation> Occupations { get; set; }

    public virtual IList<Location> Locations { get; set; }

    public virtual IList<FileAs> FileAses { get; set; }

    public virtual IList<ClientData> ClientData { get; set; }

    public virtual IList<Membership> Memberships { get; set; }

    /// <summary>
    /// The library's Person maps ETag to "etag" by attribute; here its JSON name rests on the
    /// serializer's naming alone.
    /// </summary>
    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's deleted, objectType, linkedPeopleResourceNames and previousResourceNames.
/// </summary>
public class PersonMetadata : IDirectResponseSchema
{
    public virtual IList<Source> Sources { get; set; }

    public virtual string ETag { get; set; }
}

public class Source : IDirectResponseSchema
{
    public virtual string Type { get; set; }

    public virtual string Id { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Has only primary, where the library's FieldMetadata also carries source, sourcePrimary and
/// verified.
/// </summary>
public class FieldMetadata : IDirectResponseSchema
{
    public virtual bool? Primary { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's displayNameLastFirst.
/// </summary>
public class Name : IDirectResponseSchema
{
    public virtual FieldMetadata Metadata { get; set; }

    public virtual string DisplayName { get; set; }

    public virtual string GivenName { get; set; }

    public virtual string FamilyName { get; set; }

    public virtual string MiddleName { get; set; }

    public virtual string HonorificPrefix { get; set; }

    public virtual string HonorificSuffix { get; set; }

    public virtual string PhoneticGivenName { get; set; }

    public virtual string PhoneticFamilyName { get; set; }

    public virtual string PhoneticMiddleName { get; set; }

    public virtual string UnstructuredName { get; set; }

    public virtual string ETag { get; set; }
}

public class Nickname : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class EmailAddress : IDirectResponseSchema
{
    public virtual FieldMetadata Metadata { get; set; }

    public virtual string Value { get; set; }

    public virtual string Type { get; set; }

    public virtual string FormattedType { get; set; }

    public virtual string ETag { get; set; }
}

public class PhoneNumber : IDirectResponseSchema
{
    public virtual FieldMetadata Metadata { get; set; }

    public virtual string Value { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class Address : IDirectResponseSchema
{
    public virtual FieldMetadata Metadata { get; set; }

    public virtual string Type { get; set; }

    public virtual string City { get; set; }

    public virtual string Country { get; set; }

    public virtual string CountryCode { get; set; }

    public virtual string ExtendedAddress { get; set; }

    public virtual string FormattedValue { get; set; }

    public virtual string PoBox { get; set; }

    public virtual string PostalCode { get; set; }

    public virtual string Region { get; set; }

    public virtual string StreetAddress { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's current, startDate, endDate and domain, among other fields.
/// </summary>
public class Organization : IDirectResponseSchema
{
    public virtual string Name { get; set; }

    public virtual string Title { get; set; }

    public virtual string Department { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class Biography : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class Birthday : IDirectResponseSchema
{
    public virtual Date Date { get; set; }

    public virtual string Text { get; set; }

    public virtual string ETag { get; set; }
}

public class Date : IDirectResponseSchema
{
    public virtual int? Year { get; set; }

    public virtual int? Month { get; set; }

    public virtual int? Day { get; set; }

    public virtual string ETag { get; set; }
}

public class Event : IDirectResponseSchema
{
    public virtual Date Date { get; set; }

    public virtual string Type { get; set; }

    public virtual string FormattedType { get; set; }

    public virtual string ETag { get; set; }
}

public class ImClient : IDirectResponseSchema
{
    public virtual string Username { get; set; }

    public virtual string Protocol { get; set; }

    public virtual string FormattedProtocol { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class Relation : IDirectResponseSchema
{
    public virtual string Person { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class Url : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string Type { get; set; }

    public virtual string ETag { get; set; }
}

public class UserDefined : IDirectResponseSchema
{
    public virtual string Key { get; set; }

    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class Occupation : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class Location : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class FileAs : IDirectResponseSchema
{
    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

public class ClientData : IDirectResponseSchema
{
    public virtual string Key { get; set; }

    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's domainMembership and metadata.
/// </summary>
public class Membership : IDirectResponseSchema
{
    public virtual ContactGroupMembership ContactGroupMembership { get; set; }

    public virtual string ETag { get; set; }
}

public class ContactGroupMembership : IDirectResponseSchema
{
    public virtual string ContactGroupResourceName { get; set; }

    public virtual string ContactGroupId { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's memberCount, memberResourceNames and metadata.
/// </summary>
public class ContactGroup : IDirectResponseSchema
{
    public virtual string ResourceName { get; set; }

    public virtual string Name { get; set; }

    public virtual string FormattedName { get; set; }

    public virtual string GroupType { get; set; }

    public virtual IList<GroupClientData> ClientData { get; set; }

    public virtual string ETag { get; set; }
}

public class GroupClientData : IDirectResponseSchema
{
    public virtual string Key { get; set; }

    public virtual string Value { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's totalPeople and totalItems counts.
/// </summary>
public class ListConnectionsResponse : IDirectResponseSchema
{
    public virtual IList<Person> Connections { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string NextSyncToken { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks nextSyncToken and totalSize, which the library's class has.
/// </summary>
public class ListOtherContactsResponse : IDirectResponseSchema
{
    public virtual IList<Person> OtherContacts { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ListDirectoryPeopleResponse : IDirectResponseSchema
{
    public virtual IList<Person> People { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

public class ListContactGroupsResponse : IDirectResponseSchema
{
    public virtual IList<ContactGroup> ContactGroups { get; set; }

    public virtual string NextPageToken { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's sources field.
/// </summary>
public class BatchCreateContactsRequest : IDirectResponseSchema
{
    public virtual IList<ContactToCreate> Contacts { get; set; }

    public virtual string ReadMask { get; set; }

    public virtual string ETag { get; set; }
}

public class ContactToCreate : IDirectResponseSchema
{
    public virtual Person ContactPerson { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchCreateContactsResponse : IDirectResponseSchema
{
    public virtual IList<PersonResponse> CreatedPeople { get; set; }

    public virtual string ETag { get; set; }
}

/// <summary>
/// Lacks the library's httpStatusCode and requestedResourceName.
/// </summary>
public class PersonResponse : IDirectResponseSchema
{
    public virtual Person Person { get; set; }

    public virtual Status Status { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdateContactsRequest : IDirectResponseSchema
{
    public virtual IDictionary<string,Person> Contacts { get; set; }

    public virtual string ReadMask { get; set; }

    public virtual string UpdateMask { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchUpdateContactsResponse : IDirectResponseSchema
{
    public virtual IDictionary<string,PersonResponse> UpdateResult { get; set; }

    public virtual string ETag { get; set; }
}

public class BatchDeleteContactsRequest : IDirectResponseSchema
{
    public virtual IList<string> ResourceNames { get; set; }

    public virtual string ETag { get; set; }
}

public class CreateContactGroupRequest : IDirectResponseSchema
{
    public virtual ContactGroup ContactGroup { get; set; }

    public virtual string ETag { get; set; }
}

public class UpdateContactGroupRequest : IDirectResponseSchema
{
    public virtual ContactGroup ContactGroup { get; set; }

    public virtual string ReadGroupFields { get; set; }

    public virtual string UpdateGroupFields { get; set; }

    public virtual string ETag { get; set; }
}

public class Status : IDirectResponseSchema
{
    public virtual int? Code { get; set; }

    public virtual string Message { get; set; }

    public virtual IList<IDictionary<string,object>> Details { get; set; }

    public virtual string ETag { get; set; }
}

public class Empty : IDirectResponseSchema
{
    public virtual string ETag { get; set; }
}
