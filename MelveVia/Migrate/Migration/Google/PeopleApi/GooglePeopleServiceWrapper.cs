/*
 * Wraps the People API for one user: the constructor builds a PeopleServiceService for that email
 * through GoogleServiceFactory, and every other method sends its requests through that client,
 * mostly via ExecuteWithRetry with the shared Configuration and the caller's isExport flag. The
 * list methods page through results by copying each response's NextPageToken back onto the same
 * request object until the token comes back empty. Batch create and update turn per-contact
 * results into BatchResult items keyed by the 'ContactId' client data entry, so their read masks
 * must bring clientData back. The dictionary lookups key people either by primary email or by a
 * chosen client data key. GetOtherContacts keeps a set of seen email addresses for the lifetime of
 * the instance.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace MelveVia.Migrate.Migration.Google.PeopleApi
{
    /// <summary>
    /// Each instance is bound to one user email and one export mode, both fixed when the
    /// constructor builds the service client.
    /// </summary>
    public class GooglePeopleServiceWrapper : IGooglePeopleServiceWrapper
    {
        /// <summary>
        /// Used when no specific field provided -> additional data for groups is still returned (memberCount and memberResourceNames)
        /// </summary>
        private static readonly string GroupFields_Default = "clientData,groupType,metadata,name";
        /// <summary>
        /// Used for create and update group requests -> exclude additional data (memberCount and memberResourceNames)
        /// </summary>
        private static readonly string GroupFields_CreateUpdate = "clientData,name";
        /// <summary>
        /// Used as update mask for contacts when no specific mask is provided
        /// </summary>
        private static readonly string _contactUpdateMask = "fileAses,addresses,biographies,birthdays,clientData,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,relations,sipAddresses,urls,userDefined";
        /// <summary>
        /// Max number of contacts to sent in a single batch
        /// </summary>
        private static readonly int BatchPeopleSize = 200;
        /// <summary>
        /// Both batch read masks include clientData because the result loops read the 'ContactId'
        /// entry from each returned person; without it every item would only be logged as a warning
        /// and left out of the results.
        /// </summary>
        private static readonly string BatchCreatePeopleReadMask = "metadata,clientData";
        private static readonly string BatchUpdatePeopleReadMask = "metadata,clientData";
        private readonly Configuration _configuration;
        private readonly string _userEmail;
        private readonly Logger _logger = LogManager.GetLogger("GooglePeopleServiceWrapper");
        /// <summary>
        /// Created once in the constructor for the given user email and export mode; every request
        /// in this class is built from it.
        /// </summary>
        private PeopleServiceService _peopleService;
        /// <summary>
        /// Holds email addresses already returned by GetOtherContacts when duplicate filtering is
        /// on; it is never cleared, so an address seen in one call is also filtered out of later
        /// calls on the same instance.
        /// </summary>
        private readonly HashSet<string> _exportedContacts = new HashSet<string>();

        public GooglePeopleServiceWrapper(Configuration configuration, string userEmail, bool isExport)
        {
            // Arguments are checked before the factory is used, so a null configuration or an
            // empty email fails here rather than while the service is being built.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userEmail, nameof(userEmail));

            _configuration = configuration;
            _userEmail = userEmail;
            var googleServiceFactory = new GoogleServiceFactory(_configuration);
            _peopleService = googleServiceFactory.PeopleService(userEmail, isExport);
        }

        /// <summary>
        /// Collects every page of the user's other contacts with names, emails, phone numbers and
        /// metadata; in both modes, persons without any email address are left out of the result.
        /// </summary>
        public List<Person> GetOtherContacts(bool filterDuplicates, bool isExport)
        {
            ListOtherContactsResponse result;
            List<Person> persons = new List<Person>();

            _logger.Trace("Get Users Other Contacts for email: {UserEmail}", _userEmail);
            var otherContactsList_request = _peopleService.OtherContacts.List();
            otherContactsList_request.ReadMask = "emailAddresses,names,phoneNumbers,metadata";
            do
            {
                result = otherContactsList_request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "GetOtherContacts");
                // Copying the next page token back onto the request makes the next
                // ExecuteWithRetry fetch the following page; an empty token ends the loop once the
                // current page has been processed.
                otherContactsList_request.PageToken = result.NextPageToken;
                if (result.OtherContacts != null && result.OtherContacts.Any())
                {
                    // Only persons with a single address are de-duplicated: that address must be
                    // non-empty and not yet in _exportedContacts. Persons with two or more
                    // addresses are always kept. Example: a page with A [a@x] and B [a@x, b@x],
                    // then a page with C [a@x], yields A and B; C is dropped because a@x was
                    // recorded for A.
                    if (filterDuplicates)
                    {
                        //Filtering duplicated other contacts that may be returned (especially when there are multiple email addresses)
                        //PeopleService.V1 returns contact as many times as number of email addresses the contact has (Google bug?).
                        //In such case --> return only the first email address
                        List<Person> filtered = new List<Person>();
                        foreach (Person person in result.OtherContacts)
                        {
                            if (person.EmailAddresses != null && person.EmailAddresses.Any())
                            {
                                if (person.EmailAddresses.Count() == 1)
                                {
                                    string email = person.EmailAddresses.First().Value;
                                    if (!string.IsNullOrEmpty(email) && !_exportedContacts.Contains(email))
                                    {
                                        _exportedContacts.Add(email);
                                        filtered.Add(person);
                                    }
                                }
                                else
                                {
                                    filtered.Add(person);
                                }
                            }
                        }
                        if (filtered.Any())
                        {
                            persons.AddRange(filtered);
                        }
                    }
                    else
                    {
                        // Without filtering, having at least one email address is the only
                        // condition, so repeated persons are kept.
                        persons.AddRange(result.OtherContacts.Where(x => x.EmailAddresses != null && x.EmailAddresses.Any()));
                    }
                }
            } while (!string.IsNullOrEmpty(otherContactsList_request.PageToken));
            _logger.Trace("Obtained {ResultCount} Users Other Contacts for email: {UserEmail}", persons.Count, _userEmail);
            return persons;
        }

        /// <summary>
        /// Reads every page of the user's own connections with the full person field list. When a
        /// statistics object is given, it also stores the returned sync token in it.
        /// </summary>
        public List<Person> GetContacts(bool isExport, IUserStatistics userStatistics)
        {
            List<Person> persons = new List<Person>();

            _logger.Trace("Get User Contacts for email: {UserEmail}", _userEmail);

            var connectionsList_Request =
              _peopleService.People.Connections.List("people/me");
            connectionsList_Request.PersonFields =
              "fileAses,addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";
            connectionsList_Request.RequestSyncToken = true; // NOTE: when initial sync is performed, this has to be set to true (otherwise error is returned)

            // Declared outside the loop so the last response stays available after paging ends.
            ListConnectionsResponse? result;
            do
            {
                result = connectionsList_Request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "GetContacts");
                connectionsList_Request.PageToken = result.NextPageToken;
                // The token is stored only when it is non-empty, so pages without one never
                // overwrite a stored value with null.
                if (userStatistics != null && !string.IsNullOrEmpty(result.NextSyncToken)) //NOTE: NextSyncToken is returned only on last request (first will be null) 
                {
                    userStatistics.ContactSyncToken = result.NextSyncToken;
                }
                if (result.Connections != null && result.Connections.Any())
                {
                    persons.AddRange(result.Connections);
                }
            }
            while (!string.IsNullOrEmpty(connectionsList_Request.PageToken));
            _logger.Trace("Obtained {ResultCount} User Contacts for email: {UserEmail}", persons.Count, _userEmail);
            return persons;
        }

        /// <summary>
        /// Sends one create request and returns the created person with the full field list; the
        /// joined email string is used only in the two trace messages.
        /// </summary>
        public Person CreateContact(Person contact, bool isExport)
        {
            ThrowIf.Argument.IsNull(contact, nameof(contact));

            string emails = string.Empty;
            if (contact.EmailAddresses != null && contact.EmailAddresses.Any())
            {
                // Null address values join as empty entries, so [a@x, null] becomes 'a@x, '.
                emails = string.Join(", ", contact.EmailAddresses.Select(e => e.Value));
            }

            _logger.Trace("Executing create contact request ({Emails}) for user {UserEmail}", emails, _userEmail);
            // The contact object is sent as the request body as given; no fields are copied or
            // filtered here.
            var createContactRequest = _peopleService.People.CreateContact(contact);
            createContactRequest.PersonFields =
                "fileAses,addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";
            var result = createContactRequest.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "CreateContact");
            _logger.Trace("Executed created contact request ({Emails}) for user {UserEmail}", emails, _userEmail);

            return result;
        }

        //https://developers.google.com/people/api/rest/v1/people/batchCreateContacts
        public List<BatchResult> BatchCreateContacts(IEnumerable<Person> contacts, bool isExport)
        {
            // The same list is returned in the empty-input, failure and success paths, so callers
            // always receive a list and never null.
            List<BatchResult> results = new List<BatchResult>();

            if (contacts == null || !contacts.Any())
            {
                return results;
            }
            // The guard throws for 200 or more, so at most 199 contacts pass. Any() and Count()
            // each enumerate the sequence, as do the loops below, so a lazily built sequence is
            // evaluated several times.
            if (contacts.Count() >= BatchPeopleSize)
            {
                throw new GoogleImporterException($"Trying to create {contacts.Count()} in a batch. Up to {BatchPeopleSize} in a single request is allowed.");
            }

            // The batch body wraps each input person in a ContactToCreate and asks for only
            // metadata and clientData back.
            _logger.Trace("Batch Create Contacts");
            BatchCreateContactsRequest batchRequest = new BatchCreateContactsRequest()
            {
                Contacts = new List<ContactToCreate>(),
                ReadMask = BatchCreatePeopleReadMask
            };
            foreach (var contact in contacts)
            {
                // Each person is wrapped as given; the 'ContactId' client data it carries is what
                // later ties the created person back to its source.
                batchRequest.Contacts.Add(new ContactToCreate() { ContactPerson = contact });
            }

            PeopleResource.BatchCreateContactsRequest request = _peopleService.People.BatchCreateContacts(batchRequest);
            BatchCreateContactsResponse response;
            try
            {
                // Unlike the other calls, this one passes BadGateway as the status-code list and
                // an Unknown scope to ExecuteWithRetry.
                response = request.ExecuteWithRetry(
                              _configuration,
                              isExport: isExport,
                              statusCodes: new List<HttpStatusCode>() { HttpStatusCode.BadGateway },
                              scope: ScopeMessageType.Unknown,
                              callerMemberName: "BatchCreateContacts");
            }
            catch (Exception ex)
            {
                //Will be graped by Polly once max number of retries is executed
                var status = new Status()
                {
                    Code = 0,
                    Message = ex.Message,
                };
                // A GoogleApiException supplies its HTTP status as the code, for example 503; any
                // other exception keeps code 0 and its own message. Because Code is set in both
                // cases, GetBatchResult reports the code and message for each contact rather than
                // success.
                if (ex is GoogleApiException gaex)
                {
                    status.Code = (int)gaex.HttpStatusCode;
                    status.Message = gaex.Message;
                }

                // No response exists here, so ids are read from the input contacts. Contacts
                // without a 'ContactId' entry get no result, so the returned list can be shorter
                // than the input.
                foreach (var contact in contacts)
                {
                    //Contact id is defined here as ClientData with key 'ContactId' (has same format as Google Contact id)
                    var id = contact?.ClientData?.FirstOrDefault(x => x.Key == "ContactId")?.Value;
                    if (string.IsNullOrEmpty(id))
                    {
                        _logger.Warn(ex, "Unable to create history result for individual contact. Resource name in destination: {ContactResourceName} Client Data is empty.",
                                         contact?.ResourceName);
                        continue;
                    }
                    else
                    {
                        var result = GetBatchResult(id, status, "Failed");
                        results.Add(result);
                    }
                }
                // Returning here means a failed batch is not rethrown; callers see the failure
                // only as result items.
                return results;
            }

            //Make-up result of a batch insert
            foreach (var res in response.CreatedPeople)
            {
                // Each created person's own status is passed on; a missing status or a status
                // without a code counts as success with reason 'Created'.
                var id = getIdFromClientData(res.Person);
                if (id == null)
                {
                    _logger.Warn("Unable to create history result for individual contact. Resource name in destination: {CpPersonResourceName} Client Data is empty.",
                                 res.Person?.ResourceName);
                }
                else
                {
                    var result = GetBatchResult(id, res.Status, "Created");
                    results.Add(result);
                }
            }
            _logger.Trace("Executed Batch Create Contacts");
            return results;
        }

        /// <summary>
        /// UpdateContact API is replacing fields! (eg. if you don't send object field (null), it will be deleted in Google contact)
        /// Max 200 in one batch
        /// </summary>
        /// <param name="contacts"></param>
        /// <exception cref="GoogleImporterException"></exception>
        public List<BatchResult> BatchUpdateContacts(IEnumerable<Person> contacts, bool isExport, string? updateMask = null)
        {
            List<BatchResult> results = new List<BatchResult>();
            if (contacts == null || !contacts.Any())
            {
                return results;
            }
            // The same limit as batch create applies: 200 or more contacts throw before any
            // request is built.
            if (contacts.Count() >= BatchPeopleSize)
            {
                throw new GoogleImporterException($"Trying to update {contacts.Count()} in a batch. Up to {BatchPeopleSize} in a single request is allowed.");
            }

            _logger.Trace("Batch Update Contacts");
            // With no mask given, the full _contactUpdateMask is used, so every listed field that
            // a contact lacks is cleared on the server.
            BatchUpdateContactsRequest batchRequest = new BatchUpdateContactsRequest()
            {
                Contacts = new Dictionary<string, Person>(),
                ReadMask = BatchUpdatePeopleReadMask,
                UpdateMask = string.IsNullOrEmpty(updateMask) ? _contactUpdateMask : updateMask
            };
            foreach (var contact in contacts)
            {
                // Keyed by resource name: a duplicate resource name makes Dictionary.Add throw
                // ArgumentException, and a null one ArgumentNullException, before any request is
                // sent.
                batchRequest.Contacts.Add(contact.ResourceName, contact);
            }
            var request = _peopleService.People.BatchUpdateContacts(batchRequest);
            // There is no catch here, so a failed request propagates to the caller instead of
            // becoming failed result items as in BatchCreateContacts.
            var response = request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "BatchUpdateContacts");

            //Make-up result of a batch insert
            foreach (var res in response.UpdateResult)
            {
                // UpdateResult maps resource names to per-contact responses; when res.Value is
                // null the id is null and the entry is only logged.
                var id = getIdFromClientData(res.Value?.Person);
                if (id == null)
                {
                    _logger.Warn("Unable to create history result for individual contact. Resource name in destination: {UpValuePersonResourceName} Client Data is empty.",
                                 res.Value?.Person?.ResourceName);
                }
                else
                {
                    // A response without a status code becomes a success with reason 'Updated';
                    // otherwise its code and message are copied.
                    var result = GetBatchResult(id, res.Value?.Status, "Updated");
                    results.Add(result);
                }
            }
            _logger.Trace("Executed Batch Update Contacts");
            return results;
        }

        /// <summary>
        /// NOTE: 500 internal error may be thrown when contact is not found. Batch Create threw random errors too. REPEAT request should be tried in 
        /// potential delete failed results
        /// </summary>
        /// <param name="resourceNames"></param>
        /// <param name="isExport"></param>
        public void BatchDeleteContacts(IEnumerable<string> resourceNames, bool isExport)
        {
            // A null or empty set returns without sending any request.
            if (resourceNames == null || !resourceNames.Any())
            {
                return;
            }
            _logger.Trace("Batch Delete Contacts");
            // ToList materializes the names once for the request body.
            BatchDeleteContactsRequest req = new BatchDeleteContactsRequest()
            {
                ResourceNames = resourceNames.ToList()
            };

            var request = _peopleService.People.BatchDeleteContacts(req);
            // Nothing from the response is used; returning without an exception is the only sign
            // of success.
            request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "BatchDeleteContacts");
            _logger.Trace("Executed Batch Delete Contacts");
        }

        /// <summary>
        /// WARNING - when contact is updated with this API: fields are replaced, so if you don't include value for eg. URIs in Person object (passed in function)
        /// -> Google contact will not have set URIs anymore.
        /// </summary>
        /// <param name="contact"></param>
        /// <returns></returns>
        public Person UpdateContact(Person contact, bool isExport, string? updateMask = null)
        {
            // The null check comes first because the log line and the request path both
            // dereference the contact.
            ThrowIf.Argument.IsNull(contact, nameof(contact));

            string emails = contact.EmailAddresses != null
                ? string.Join(", ", contact.EmailAddresses.Select(x => x.Value).ToArray())
                : string.Empty;
            _logger.Trace("Executing update contact request ({Emails}) for user {UserEmail}", emails, _userEmail);
            // The request path comes from contact.ResourceName, so the contact must already carry
            // its server resource name.
            PeopleResource.UpdateContactRequest request = _peopleService.People.UpdateContact(contact, contact.ResourceName);
            // UpdatePersonFields selects which fields are replaced on the server, while
            // PersonFields on the next line selects which fields the returned person contains.
            request.UpdatePersonFields = string.IsNullOrEmpty(updateMask) ? _contactUpdateMask : updateMask;
            request.PersonFields =
                "fileAses,addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";
            var result = request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "UpdateContact");
            _logger.Trace("Executed update contact request ({Emails}) for user {UserEmail}", emails, _userEmail);
            return result;
        }

        /// <summary>
        /// No argument check is done here; the resource name goes straight into the request.
        /// </summary>
        public void DeleteContact(string resourceName, bool isExport)
        {
            _logger.Trace("Executing delete contact request with resourceName {ResourceName}", resourceName);
            PeopleResource.DeleteContactRequest request = _peopleService.People.DeleteContact(resourceName);
            request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "DeleteContact");
            _logger.Trace("Executed delete contact request with resourceName {ResourceName}", resourceName);
        }

        /// <summary>
        /// NOTE: this method takes time to return data (over 10 seconds)
        /// </summary>
        /// <param name="extProperty"></param>
        /// <returns></returns>
        public Dictionary<string, Person> GetUserContactsAsDictionary(string extProperty, bool isExport)
        {
            // Uses the same paging as GetContacts but requests no sync token, and merges each page
            // into one dictionary through AddToAsDictionary, so a later person with the same key
            // replaces an earlier one.
            _logger.Trace("Get User Contacts as Dictionary for email: {UserEmail}. ClientData Key is: {ExtProperty}", _userEmail, extProperty);
            Dictionary<string, Person> persons = new Dictionary<string, Person>();

            var connectionsList_Request =
              _peopleService.People.Connections.List("people/me");
            connectionsList_Request.PersonFields =
              "fileAses,addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";

            ListConnectionsResponse? result;
            do
            {
                result = connectionsList_Request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "GetUserContactsAsDictionary");
                connectionsList_Request.PageToken = result.NextPageToken;
                if (result.Connections != null && result.Connections.Any())
                {
                    AddToAsDictionary(persons, result.Connections, extProperty);
                }
            }
            while (!string.IsNullOrEmpty(connectionsList_Request.PageToken));
            _logger.Trace("Obtained {ResultCount} User Contacts as Dictionary for email: {UserEmail}. ClientData Key is: {ExtProperty}", persons.Count(), _userEmail, extProperty);
            return persons;
        }

        /// <summary>
        /// Both directory lookups share GetDirectoryPeople and differ only in the source: shared
        /// domain contacts here, domain profiles below.
        /// </summary>
        public Dictionary<string, Person> GetSharedContactsAsDictionary(string extProperty, bool isExport)
        {
            return GetDirectoryPeople(PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINCONTACT, extProperty, isExport);
        }

        public Dictionary<string, Person> GetDomainProfilesAsDictionary(string extProperty, bool isExport)
        {
            return GetDirectoryPeople(PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINPROFILE, extProperty, isExport);
        }

        /// <summary>
        /// Returns a single group read with GroupFields_Default; the resource name is passed to the
        /// request without any check.
        /// </summary>
        public ContactGroup GetContactGroup(string resourceName, bool isExport)
        {
            _logger.Trace("Obtain Contact Group by resource name {ResourceName}", resourceName);
            var getRequest = _peopleService.ContactGroups.Get(resourceName);
            getRequest.GroupFields = GroupFields_Default;
            var result = getRequest.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "GetContactGroup");
            _logger.Trace("Obtained Contact Group by resource name {ResourceName}", resourceName);

            return result;
        }

        public List<ContactGroup> GetContactGroups(bool isExport)
        {
            _logger.Trace("Obtain Contact Groups");
            List<ContactGroup> groups = new List<ContactGroup>();

            ContactGroupsResource.ListRequest? listRequest = _peopleService.ContactGroups.List();
            listRequest.GroupFields = GroupFields_Default;

            ListContactGroupsResponse? result;
            do
            {
                // Each page's groups are appended in order; a page with no groups adds nothing but
                // still advances the token.
                result = listRequest.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "GetContactGroups");
                listRequest.PageToken = result.NextPageToken;
                if (result.ContactGroups != null && result.ContactGroups.Any())
                {
                    groups.AddRange(result.ContactGroups);
                }
            }
            while (!string.IsNullOrEmpty(listRequest.PageToken));
            _logger.Trace("Obtained {ResultCount} Contact Groups", groups.Count());

            return groups;
        }

        public ContactGroup CreateContactGroup(ContactGroup group, bool isExport)
        {
            _logger.Trace("Executing create group request. Group name: {GroupName}", group.Name);
            // Only Name and ClientData are copied, so the resource name, etag and other fields of
            // the source group are not sent with the create request.
            ContactGroup newGroup = new ContactGroup()
            {
                Name = group.Name,
                ClientData = group.ClientData
            };
            var request = _peopleService.ContactGroups.Create(new CreateContactGroupRequest() { ContactGroup = newGroup });
            var result = request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "CreateContactGroup");
            _logger.Trace("Executed create group request. Group name: {GroupName}", group.Name);
            return result;
        }

        //https://developers.google.com/people/api/rest/v1/contactGroups/update
        //When Update contact group is sent with clientData, which has same key as record in Google contact group, value will be updated (not added as new clientData element). This is good (contact state tracking)
        public ContactGroup UpdateContactGroup(ContactGroup group, bool isExport)
        {
            _logger.Trace("Executing update group request. Group name: {GroupName}", group.Name);
            // Name, client data and ETag are copied from the caller's group; UpdateGroupFields
            // limits the write to clientData and name, and ReadGroupFields reads the group back
            // with the default fields.
            ContactGroup newGroup = new ContactGroup()
            {
                Name = group.Name,
                ClientData = group.ClientData,
                ETag = group.ETag
            };
            var req = new UpdateContactGroupRequest()
            {
                ContactGroup = newGroup,
                UpdateGroupFields = GroupFields_CreateUpdate,
                ReadGroupFields = GroupFields_Default
            };

            // The target comes from group.ResourceName, not from the new object, which carries no
            // resource name.
            var request = _peopleService.ContactGroups.Update(req, group.ResourceName);
            var result = request.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "UpdateContactGroup");
            _logger.Trace("Executed update group request. Group name: {GroupName}", group.Name);
            return result;
        }

        /// <summary>
        /// Checks access by sending one-item requests with plain Execute instead of
        /// ExecuteWithRetry, so the first failure surfaces directly as an exception to the caller.
        /// </summary>
        public void TestConnection()
        {
            var connectionsList_Request = _peopleService.People.Connections.List("people/me");
            connectionsList_Request.PersonFields = "fileAses,addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";
            connectionsList_Request.PageSize = 1;
            connectionsList_Request.Execute();

            var otherContactsList_request = _peopleService.OtherContacts.List();
            otherContactsList_request.ReadMask = "emailAddresses,names,phoneNumbers,metadata";
            otherContactsList_request.PageSize = 1;

            ContactGroupsResource.ListRequest contactsGroups_request = _peopleService.ContactGroups.List();
            contactsGroups_request.GroupFields = GroupFields_Default;
            contactsGroups_request.PageSize = 1;
            contactsGroups_request.Execute();
        }

        #region Private Methods

        /// <summary>
        /// Pages through ListDirectoryPeople for one source and merges every page into a dictionary
        /// keyed the same way as GetUserContactsAsDictionary. The unspecified source returns null
        /// instead of an empty dictionary, so direct callers of this method must allow for null.
        /// </summary>
        private Dictionary<string, Person> GetDirectoryPeople(PeopleResource.ListDirectoryPeopleRequest.SourcesEnum source, string extProperty, bool isExport)
        {
            if (source == PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEUNSPECIFIED)
            {
                _logger.Trace("Can't List Directory People. Source type is {People}", PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEUNSPECIFIED);
                return null;
            }

            string whatIsRequested = string.Empty;
            // The switch only picks a label for the trace message; any source other than the two
            // cases logs an empty label.
            switch (source)
            {
                case PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINCONTACT:
                    {
                        whatIsRequested = "Google Workspace domain shared contacts";
                    }
                    break;
                case PeopleResource.ListDirectoryPeopleRequest.SourcesEnum.DIRECTORYSOURCETYPEDOMAINPROFILE:
                    {
                        whatIsRequested = "Google Workspace domain profiles";
                    }
                    break;
            }
            _logger.Trace("List Directory People: {Log}. ClientData Key is: {ExtProperty}", whatIsRequested, extProperty);

            Dictionary<string, Person> persons = new Dictionary<string, Person>();

            var listRequest = _peopleService.People.ListDirectoryPeople();
            listRequest.ReadMask = "fileAses,addresses,ageRanges,biographies,birthdays,calendarUrls,clientData,coverPhotos,emailAddresses,events,externalIds,genders,imClients,interests,locales,locations,memberships,metadata,miscKeywords,names,nicknames,occupations,organizations,phoneNumbers,photos,relations,sipAddresses,skills,urls,userDefined";
            listRequest.Sources = source;
            do
            {
                // The full person field list goes in ReadMask here, because this request uses a
                // read mask rather than PersonFields.
                var next = listRequest.ExecuteWithRetry(_configuration, isExport: isExport, callerMemberName: "ListDirectoryPeople");
                listRequest.PageToken = next.NextPageToken;
                if (next.People != null && next.People.Any())
                {
                    AddToAsDictionary(persons, next.People, extProperty);
                }
            }
            while (!string.IsNullOrEmpty(listRequest.PageToken));
            return persons;
        }

        /// <summary>
        /// Keys each person by its primary email when extProperty is null or empty, and otherwise
        /// by the value of the client data entry whose key equals extProperty exactly
        /// (case-sensitive). People with no primary email, or with no matching non-empty entry, are
        /// skipped. The indexer overwrites, so with extProperty 'ContactId' two people carrying
        /// 'c1' leave only the later one under 'c1'.
        /// </summary>
        private void AddToAsDictionary(Dictionary<string, Person> dict, IList<Person> people, string extProperty)
        {
            string key = extProperty;
            foreach (var person in people)
            {
                if (string.IsNullOrEmpty(key))
                {
                    if (person.EmailAddresses != null)
                    {
                        // Only an address whose metadata marks it primary is used; a person whose
                        // addresses all lack that flag is not added.
                        var email = person.EmailAddresses.FirstOrDefault(e => e.Metadata != null && e.Metadata.Primary == true);
                        if (email != null)
                        {
                            dict[email.Value] = person;
                        }
                    }
                }
                else
                {
                    if (person.ClientData != null && person.ClientData.Any())
                    {
                        //Is Client Data key present
                        var clientData = person.ClientData.FirstOrDefault(x => string.Equals(x.Key, key));
                        if (clientData != null && !string.IsNullOrEmpty(clientData.Value))
                        {
                            dict[clientData.Value] = person;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null status, or a status with no code, becomes success with the given reason, such as
        /// 'Created' or 'Updated'. A status with any code, including 0, has that code and its
        /// message copied into the result, and an error is logged.
        /// </summary>
        private BatchResult GetBatchResult(string id, Status status, string defaultReason)
        {
            var result = new BatchResult() { Id = id };

            if (status == null || !status.Code.HasValue)
            {
                result.Code = ItemResult.RESULT_SUCCESS;
                result.Reason = defaultReason;
            }
            else if (status != null)
            {
                if (status.Code.HasValue)
                {
                    string log = $"Error while inserting contacts in a batch. Code: {status.Code.Value}, message: {status.Message}";
                    FlattenStatusDetails(status.Details);
                    _logger.Error(log);
                    result.Code = status.Code.Value;
                    result.Reason = status.Message;
                }
                else
                {
                    result.Code = ItemResult.RESULT_FAILURE;
                    result.Reason = "Unknown error while inserting contacts in a batch. Status was null.";
                }
            }

            return result;
        }

        /// <summary>
        /// Writes every key and value of each detail dictionary on its own line, so {reason: x}
        /// becomes 'reason x'. Null or empty input gives an empty string, and any exception while
        /// formatting is logged at trace level and also yields an empty string.
        /// </summary>
        private string FlattenStatusDetails(IList<IDictionary<string, object>> details)
        {
            if (details == null || !details.Any())
            {
                return string.Empty;
            }
            try
            {
                var sb = new System.Text.StringBuilder();
                foreach (var detail in details)
                {
                    foreach (var item in detail)
                    {
                        sb.AppendLine($"{item.Key} {item.Value}");
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                _logger.Trace(ex, "Error while trying to flatten status details");
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first 'ContactId' client data value, or null when the person, its client
        /// data or a matching entry is missing; both batch methods use it to map server results
        /// back to source ids.
        /// </summary>
        private string getIdFromClientData(Person person)
        {
            return person?.ClientData?.FirstOrDefault(x => x.Key == "ContactId")?.Value;
        }

        #endregion Private Methods
    }
}
