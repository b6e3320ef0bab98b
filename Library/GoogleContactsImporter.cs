/*
 * Pushes one user's locally stored contacts to Google through a people-service wrapper, either
 * into the user's own contacts with group memberships or into the domain's shared contacts and
 * profiles. ImportContacts turns each local contact row into GoogleContact entries tagged with an
 * operation code (0 create, 1 update, 2 delete, 3 identical) and sends them in batches through
 * SendContacts. For user contacts, ImportContactGroups runs first: it fills __targetGroups and
 * __memberAtGroups, which GetGroupMemberships joins. SendContacts passes results to
 * ItemResultsHelper and resends the ids it returns, after a backoff, until none remain or the
 * retry limit is hit.
 */
using NLog;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.PeopleApi;

using Google.Apis.PeopleService.v1.Data;

using Google.GData.Client;

using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class GoogleContactsImporter : BackoffRetryBase
{
    private static readonly Logger _logger = LogManager.GetLogger("GoogleContactsImporter");
    
    /// <summary>
    /// Key looked up in __targetGroups to decide whether to add the My Contacts membership; it can
    /// be found there only as the name of a system group or as a ClientData GroupId value.
    /// </summary>
    private static readonly string _myContactsGroup = "myContacts";

    /// <summary>
    /// Maps a group key to (destination resource name, display name). The key is the group name for
    /// system groups and the ClientData "GroupId" value for user groups, so source group ids and
    /// address book ids can be looked up directly.
    /// </summary>
    private readonly Dictionary<string, KeyValuePair<string, string>> __targetGroups = new Dictionary<string, KeyValuePair<string, string>>();
    /// <summary>
    /// Maps a source member id to the distinct source group ids it belongs to. Filled by
    /// ImportContactGroups and never cleared, so a second call adds to the existing lists.
    /// </summary>
    private readonly Dictionary<string, List<string>> __memberAtGroups = new Dictionary<string, List<string>>();

    /// <summary>
    /// Address book name to local address book id, built on first use by GetPersonalGroupMapping
    /// and then reused for the rest of this importer's life.
    /// </summary>
    private Dictionary<string, string> _personalGroupMapping;

    private readonly IDbAccess _groupMemberDb;
    private readonly string _destinationEmail;
    private readonly IGooglePeopleServiceWrapper _peopleService;

    public GoogleContactsImporter(Configuration config, UserConfiguration user, IGooglePeopleServiceWrapper peopleService) : base(config)
    {
        // statusText carries the import name and is the "UserId" filter for every local database
        // query in this class.
        this.statusText = user.ImportName;
        this._destinationEmail = GoogleAddressUtil.GetEmail(user, config, Direction.Destination);

        // Group member rows are read through this handle in ImportContactGroups and removed
        // through it in DeleteLocalGroupMembers.
        this._groupMemberDb = DbAccessFactory.Create(configuration, typeof(InternalGroupMember), this.statusText, true);
        this._peopleService = peopleService;
    }

    private Dictionary<string, Person> GetUserContacts()
    {
        return this._peopleService.GetUserContactsAsDictionary("ContactId", false);
    }

    private Dictionary<string, Person> GetSharedContacts()
    {
        return this._peopleService.GetSharedContactsAsDictionary("ContactId", false);
    }

    private Dictionary<string, Person> GetDomainProfiles()
    {
        return this._peopleService.GetDomainProfilesAsDictionary(null, false);
    }

    /// <summary>
    /// Must run before any membership lookup: destination groups are loaded first, then local
    /// member rows, so GetGroupMemberships can translate a member's source group ids into
    /// destination resource names.
    /// </summary>
    public void ImportContactGroups()
    {
        _logger.Debug("Processing Contact Groups");

        this.LoadTargetGroups();

        // Only rows for this user that are members rather than groups, ordered by GroupId.
        var tmpEntries = this._groupMemberDb.GetEntriesOrdered(
            new Dictionary<string, object> { { "UserId", this.statusText }, { "IsGroup", false } }, "GroupId");

        var members = new List<InternalGroupMember>();

        for (var i = 0; i < tmpEntries.Length; i++)
        {
            var tmpGr = new InternalGroupMember(this.configuration, this.statusText);
            tmpGr.Load(tmpEntries[i].Id);
            members.Add(tmpGr);
        }
                    
        _logger.Debug("Loading Contact Group Members");

        // Logging only: members are grouped by (GroupId, GroupName) and counted, e.g. three rows
        // for group G1 log "has 3 members".
        foreach (var groupCount in members.GroupBy(member => new KeyValuePair<string, string>(member.GroupId, member.GroupName))
            .OrderBy(group => group.Key.Key)
            .Select(group => new KeyValuePair<KeyValuePair<string, string>, int>(group.Key, group.Count())))
        {
            _logger.Debug("Group: {LoggedGroupKeyName} with ID: {LoggedGroupKeyId} has {LoggedGroupCount} members",
                groupCount.Key.Value, groupCount.Key.Key, groupCount.Value);
        }

        // A member row repeated for the same group adds nothing; e.g. rows (M, G1), (M, G1), (M,
        // G2) leave M mapped to [G1, G2].
        foreach (var member in members)
        {
            if (this.__memberAtGroups.ContainsKey(member.MemberId))
            {
                if (!this.__memberAtGroups[member.MemberId].Contains(member.GroupId))
                {
                    this.__memberAtGroups[member.MemberId].Add(member.GroupId);
                    _logger.Trace("MemberId: {MemberMemberId} is in Group: {MemberGroupName}",
                        member.MemberId, member.GroupName);
                }
                continue;
            }

            var groupIds = new List<string>
            {
                member.GroupId
            };
            this.__memberAtGroups[member.MemberId] = groupIds;
            _logger.Trace("MemberId: {MemberMemberId} is in Group: {MemberGroupName}",
                member.MemberId, member.GroupName);
        }
    }

    private Dictionary<string, string> GetPersonalGroupMapping()
    {
        if (this._personalGroupMapping == null)
        {
            this._personalGroupMapping = new Dictionary<string, string>();

            // Reads every address book row for this user and loads each by id to get its name.
            var tmpEntries = DbAccessFactory.Create(configuration, typeof(InternalAddressBook), statusText, true).GetEntries("UserId", statusText);
                        
            for (var i = 0; i < tmpEntries.Length; i++)
            {
                var tmpAb = new InternalAddressBook(this.configuration, this.statusText);
                tmpAb.Load(tmpEntries[i].Id);
                
                // The entry with this marker name is left out, so contacts in it never get an
                // address-book group.
                if (tmpAb.Name != "%%MAIN_CONTACTS_FOLDER%%")
                {
                    // Dictionary.Add throws ArgumentException if two address books of this user
                    // share a name.
                    this._personalGroupMapping.Add(tmpAb.Name, tmpAb.Id);
                }
            }
        }

        return this._personalGroupMapping;
    }

    /// <summary>
    /// Reads the destination's contact groups and records the ones that can be matched back to
    /// source ids; a group that is neither a system group nor carries ClientData is only logged and
    /// skipped.
    /// </summary>
    private void LoadTargetGroups()
    {
        var tmpGroups = this._peopleService.GetContactGroups(false);

        _logger.Debug("Reading Google groups");

        foreach (var group in tmpGroups)
        {
            _logger.Trace("Reading group name {EntryName}", group.Name);
            var resourceName = group.ResourceName;

            if (group.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString())
            {
                _logger.Trace("Group {EntryName} is System Contact Group. Store group id {GroupId}", group.Name, resourceName);
                // System groups are keyed by their name; a later group with the same key
                // overwrites an earlier one.
                this.__targetGroups[group.Name] = new KeyValuePair<string, string>(resourceName, group.Name);
                continue;
            }

            if (group.ClientData != null && group.ClientData.Any())
            {
                // Only the first ClientData item with key "GroupId" counts; a group whose
                // ClientData has no such item, or an empty value, is skipped.
                var groupIdData = group.ClientData.FirstOrDefault(data => data.Key == "GroupId");
                if (groupIdData != null && !string.IsNullOrEmpty(groupIdData.Value))
                {
                    _logger.Trace("Store id {EntryResourceName} of a group {EntryName} Client Data Id: {PropValue}",
                        group.ResourceName, group.Name, groupIdData.Value);
                    
                    this.__targetGroups[groupIdData.Value] = new KeyValuePair<string, string>(resourceName, group.Name);
                }

                continue;
            }

            _logger.Trace("Group {EntryName} has no ClientData. Can't process this group.", group.Name);
        }
    }

    /// <summary>
    /// Collects destination group resource names for a contact from three sources: its source
    /// groups via __memberAtGroups, My Contacts when configured, and its address book group when
    /// configured. E.g. member of G1 (found as contactGroups/abc) and G9 (not in destination), with
    /// UseMyContacts on: result is [contactGroups/abc, contactGroups/myContacts] and an error is
    /// logged for G9.
    /// </summary>
    public List<string> GetGroupMemberships(string contactId, string addressBook)
    {
        var contactGroups = new List<string>();

        if (this.__memberAtGroups.ContainsKey(contactId))
        {
            var groupIds = this.__memberAtGroups[contactId];
            for (var i = 0; i < groupIds.Count; i++)
            {
                var groupId = groupIds[i];
                var resourceName = string.Empty;
                var groupName = string.Empty;
                if (this.__targetGroups.ContainsKey(groupId))
                {
                    resourceName = this.__targetGroups[groupId].Key;
                    groupName = this.__targetGroups[groupId].Value;
                }

                // An empty resource name means the source group had no matching destination group,
                // which is logged as an error instead of added.
                if (!string.IsNullOrEmpty(resourceName))
                {
                    contactGroups.Add(resourceName);
                    _logger.Trace(
                        "Contact: {ContactID} is Member of Group Name: {GroupName} Resource Name: {ResourceName}",
                        contactId, groupName, resourceName);
                    continue;
                }

                _logger.Error("Can't assign group membership to contact: {ContactID}. Group ID: {GrpId} is not found in destination.",
                    contactId, groupId);
            }
        }

        if (this.configuration.UseMyContacts && this.__targetGroups.ContainsKey(_myContactsGroup))
        {
            // Adds a fixed resource name built from the key, not the resource name stored in
            // __targetGroups.
            contactGroups.Add("contactGroups/" + _myContactsGroup);
        }

        if (this.configuration.CreateAddressBookGroups && this.HasAddressBookGroup(addressBook))
        {
            if (addressBook != null)
            {
                // Two lookups: address book name to local address book id, then that id as a
                // ClientData GroupId in __targetGroups to the destination resource name.
                // HasAddressBookGroup has already checked both keys exist.
                var addressBookResourceName = this.__targetGroups[this.GetPersonalGroupMapping()[addressBook]].Key;
                _logger.Trace("Contact: {ContactID} is Member of Address Book {AddressBook} : {Rn}",
                    contactId, addressBook, addressBookResourceName);
                contactGroups.Add(addressBookResourceName);
            }
            else
            {
                _logger.Warn("Address Book {AddressBook} is not found in destination.", addressBook);
            }
        }

        // Distinct drops repeats, e.g. when the same group comes from both a member group and the
        // address book.
        return contactGroups.Distinct().ToList();
    }

    /// <summary>
    /// True only for a non-empty address book name that is in the personal mapping and whose id has
    /// a matching destination group.
    /// </summary>
    private bool HasAddressBookGroup(string addressBook)
    {
        if (string.IsNullOrEmpty(addressBook))
        {
            return false;
        }

        if (!this.GetPersonalGroupMapping().ContainsKey(addressBook))
        {
            return false;
        }

        return this.__targetGroups.ContainsKey(this.GetPersonalGroupMapping()[addressBook]);
    }

    /// <summary>
    /// Null-safe: false for a null contact or one with no entry, so such contacts are never queued
    /// for sending.
    /// </summary>
    private bool HasEntry(GoogleContact contact)
    {
        return contact?.Entry != null;
    }

    /// <summary>
    /// systemAddressBook picks the whole path: true reads shared contacts and domain profiles and
    /// sends each item individually to the domain; false loads groups and the user's own contacts
    /// and sends by operation batches to the destination address. Only local contacts of the given
    /// type are handled.
    /// </summary>
    public void ImportContacts(IUserStatistics userStatistics, InternalContact.ContactType contactType, bool systemAddressBook)
    {
        _logger.Debug("Processing contacts");

        List<GoogleContact> contacts;
        
        InternalContact tmpContact;
        Dictionary<string, Person> userPeople = null;
        Dictionary<string, Person> sharedPeople = null;
        Dictionary<string, Person> domainProfiles = null;

        if (systemAddressBook)
        {
            sharedPeople = this.GetSharedContacts();
            domainProfiles = this.GetDomainProfiles();
        }
        else
        {
            // Runs before any contact is built so CreateUserContact can attach group memberships.
            this.ImportContactGroups();
            userPeople = this.GetUserContacts();
        }

        var tmpDbContact = DbAccessFactory.Create(configuration, typeof(InternalContact), statusText, true);
        var entries = tmpDbContact.GetEntries("UserId", statusText);

        contacts = new List<GoogleContact>();
        
        var success = true;
        for (var i = 0; i < entries.Length; i++)
        {
            // Checked before each contact, so a stop request aborts the import with an exception;
            // batches already sent stay sent.
            if (Controller.Stop)
            {
                throw new GoogleImporterException("Import stopped");
            }

            tmpContact = new InternalContact(this.configuration, this.statusText);

            // Rows that fail to load or are of another contact type are skipped without counting.
            if (!tmpContact.Load(entries[i].Id) || tmpContact.Type != (int)contactType)
            {
                continue;
            }

            if (systemAddressBook)
            {
                var systemContacts = this.CreateSystemAddressBookContacts(sharedPeople, domainProfiles, tmpContact);
                if (systemContacts != null)
                {
                    foreach (var systemContact in systemContacts)
                    {
                        if (this.HasEntry(systemContact))
                        {
                            contacts.Add(systemContact);
                        }
                    }
                }
            }
            else
            {
                var userContact = this.CreateUserContact(userPeople, tmpContact);
                if (this.HasEntry(userContact))
                {
                    _logger.Trace("GMailContact initialised for: {ContactEmailAddress}", tmpContact.EmailAddress);
                    contacts.Add(userContact);
                }
                else
                {
                    _logger.Trace("GMailContact NOT initialised for: {ContactEmailAddress}", tmpContact.EmailAddress);
                }
            }

            // A batch is sent as soon as it reaches either GMailMaxBatchCount or 100, whichever
            // comes first. The count is checked after every contact, so a system contact that adds
            // two entries and steps past a limit still sends the batch at that point.
            if (contacts.Count < this.configuration.GMailMaxBatchCount && contacts.Count < 100)
            {
                continue;
            }

            // success is overwritten by every send, so after the loop it holds the result of the
            // last batch only.
            success = this.SendContacts(
                contacts.ToArray(), tmpDbContact, userStatistics, systemAddressBook ? this.configuration.GMailDomain : this._destinationEmail, systemAddressBook);
            contacts = new List<GoogleContact>();
        }

        if (contacts.Count > 0)
        {
            success = this.SendContacts(
                contacts.ToArray(), tmpDbContact, userStatistics, systemAddressBook ? this.configuration.GMailDomain : this._destinationEmail, systemAddressBook);
        }

        // Local group member rows are kept when the last send failed or when local data is to be
        // retained.
        if (success && !this.configuration.RetainLocalData)
        {
            this.DeleteLocalGroupMembers();
        }
    }


    /// <summary>
    /// Chooses the operation by matching the local contact id against destination contacts: no
    /// match is a create (0); a match whose computed hash equals the stored MD5Hash is identical
    /// (3); otherwise an update (1). Group memberships are then attached using the contact's Guid
    /// as the member id.
    /// </summary>
    private GoogleContact CreateUserContact(Dictionary<string, Person> userPeople, InternalContact contact)
    {
        GoogleContact gContact;

        if (userPeople.ContainsKey(contact.Id))
        {
            var tmpPerson = userPeople[contact.Id];
            var hash = GoogleContact.GetContactHash(tmpPerson);
            gContact = GoogleContact.CreateContact(this.configuration, contact, tmpPerson);

            // A null hash never matches, so such a contact is always updated.
            if (hash != null && hash.Equals(contact.MD5Hash))
            {
                gContact.Operation = 3;
                _logger.Debug("Contact: {ContactEmailAddress} is identical in destination", contact.EmailAddress);
            }
            else
            {
                gContact.Operation = 1;
                _logger.Debug("Update Contact: {ContactEmailAddress}", contact.EmailAddress);
            }
        }
        else
        {
            gContact = GoogleContact.CreateContact(this.configuration, contact);
            gContact.Operation = 0;
            _logger.Debug("Create Contact: {ContactEmailAddress}", contact.EmailAddress);
        }

        gContact.AddGroupMembership(this.GetGroupMemberships(gContact.Guid, contact.AddressBook));
        
        return gContact;
    }

    /// <summary>
    /// Can return zero, one or two contacts. With ProfilesAndContacts, a domain profile matched by
    /// lowercased email is queued as an update (1) and marks the local contact as operation 2; a
    /// shared contact with the same id is then queued as a delete (2), giving two entries. Without
    /// a profile match, a shared contact is updated or identical, and no shared contact means a
    /// create.
    /// </summary>
    private List<GoogleContact> CreateSystemAddressBookContacts(Dictionary<string, Person> sharedPeople,
                                            Dictionary<string, Person> domainProfiles,
                                            InternalContact contact)
    {
        _logger.Trace("Get System Address Book Contacts");

        var result = new List<GoogleContact>();
        string lookupValue;

        GoogleContact gContact;

        if (this.configuration.SystemAddressBookSyncType == SystemAddressBookSyncType.ProfilesAndContacts ||
            this.configuration.SystemAddressBookSyncType == SystemAddressBookSyncType.Profiles)
        {
            _logger.Trace("Searching in domain profiles by email: {ContactEmailAddress}", contact.EmailAddress);

            if (!string.IsNullOrEmpty(contact.EmailAddress))
            {
                lookupValue = contact.EmailAddress.ToLowerInvariant();
                if (domainProfiles.ContainsKey(lookupValue))
                {
                    _logger.Trace("Found a domain profile for email: {ContactEmailAddress}", contact.EmailAddress);

                    var profile = domainProfiles[lookupValue];
                    gContact = this.CreateContactFromPerson(contact, profile);
                    gContact.Operation = 1;
                    // Marks the local contact so the shared-contact step below deletes an existing
                    // shared copy and skips creating a new one.
                    contact.Operation = 2;
                    result.Add(gContact);
                }
            }
        }

        // Profiles-only sync stops here, so shared contacts are never created, updated or deleted
        // in that mode.
        if (this.configuration.SystemAddressBookSyncType != SystemAddressBookSyncType.ProfilesAndContacts &&
            this.configuration.SystemAddressBookSyncType != SystemAddressBookSyncType.Contacts)
        {
            return result;
        }

        _logger.Trace("Searching in shared contacts by email: {ContactEmailAddress}", contact.EmailAddress);
        
        gContact = null;

        // Shared contacts are matched by local contact id, not by email.
        if (sharedPeople.ContainsKey(contact.Id))
        {
            _logger.Trace("Found a shared contact for email: {ContactEmailAddress}", contact.EmailAddress);
            var sharedPerson = sharedPeople[contact.Id];
            lookupValue = GoogleContact.GetContactHash(sharedPerson);

            var identical = false;
            if (lookupValue != null && lookupValue.Equals(contact.MD5Hash))
            {
                identical = true;
            }

            gContact = this.CreateContactFromPerson(contact, sharedPerson);

            // A delete takes precedence over the hash comparison.
            if (contact.Operation == 2)
            {
                gContact.Operation = 2;
            }
            else if (identical)
            {
                gContact.Operation = 3;
            }
            else
            {
                gContact.Operation = 1;
            }
        }
        else if (contact.Operation != 2)
        {
            gContact = GoogleContact.CreateContact(this.configuration, contact);
            gContact.Operation = 0;
        }

        if (gContact != null)
        {
            result.Add(gContact);
        }

        return result;
    }

    private GoogleContact CreateContactFromPerson(InternalContact contact, Person person)
    {
        return GoogleContact.CreateContact(this.configuration, contact, person);
    }

    /// <summary>
    /// Builds create-style contacts for the given local ids, skipping ids that fail to load, with
    /// group memberships but no address book group.
    /// </summary>
    private List<GoogleContact> LoadContacts(List<string> contactIds)
    {
        var contacts = new List<GoogleContact>();
        InternalContact tmpAddr;
        GoogleContact gContact;

        foreach (var contactId in contactIds)
        {
            tmpAddr = new InternalContact(this.configuration, this.statusText);
            if (!tmpAddr.Load(contactId))
            {
                continue;
            }

            gContact = GoogleContact.CreateContact(this.configuration, tmpAddr);
            gContact.AddGroupMembership(this.GetGroupMemberships(gContact.Guid, null));
            contacts.Add(gContact);
        }

        return contacts;
    }

    /// <summary>
    /// Resends the contacts of the sent batch whose ids are to be retried, as they were sent: with
    /// their operation, destination entry and groups. The backoff wait runs before the resend.
    /// </summary>
    private bool RetryContacts(List<string> contactIds, GoogleContact[] sentContacts, IDbAccess dbAccess,
                            IUserStatistics userStatistics, string domain, bool sendIndividually)
    {
        // Every contact in the sent batch whose Guid is in the retry list is taken again, with its
        // operation and entry unchanged.
        var contacts = sentContacts.Where(c => contactIds.Contains(c.Guid)).ToList();
        this.ApplyBackoff();
        
        // Goes back through SendContacts, so retries nest until no ids are returned or the retry
        // limit throws.
        return this.SendContacts(contacts.ToArray(), dbAccess, userStatistics, domain, sendIndividually);
    }

    /// <summary>
    /// Sends contacts one call at a time and builds one result per contact, defaulting to success;
    /// only GDataRequestException is turned into a result, other exceptions escape to the caller.
    /// </summary>
    private List<BatchResult> SendIndividualContacts(GoogleContact[] contacts, bool allowDelete)
    {
        BatchResult results;
        var batchResults = new List<BatchResult>();

        foreach (var gContact in contacts)
        {
            results = new BatchResult
            {
                Id = gContact.Guid,
                Code = ItemResult.RESULT_SUCCESS
            };

            try
            {
                // Deletes happen only when allowed; the contact then matches none of the branches
                // below, so it reports success with reason "Deleted".
                if (allowDelete && gContact.Operation == 2)
                {
                    this._peopleService.DeleteContact(gContact.Entry.ResourceName, false);
                    results.Reason = "Deleted";
                }

                if (gContact.Operation == 0)
                {
                    this._peopleService.CreateContact(gContact.Entry, false);
                    results.Reason = "Created";
                }
                else if (gContact.Operation == 1)
                {
                    this._peopleService.UpdateContact(gContact.Entry, false, gContact.UpdateFieldsMask);
                    results.Reason = "Updated";
                }
                else if (gContact.Operation == 3)
                {
                    results.Reason = "Identical";
                    results.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                }
            }
            catch (GDataRequestException gDataException)
            {
                if (gDataException.InnerException != null)
                {
                    // The parsed result does not come with this contact's id, so Id is set
                    // afterwards to keep results aligned with contacts; an unparsable response
                    // becomes a plain failure.
                    results = BackoffRetryBase.ParseBatchResult(gDataException.InnerException.Message, gDataException.ResponseString);

                    if (results == null)
                    {
                        results = new BatchResult
                        {
                            Code = ItemResult.RESULT_FAILURE,
                            Reason = gDataException.Message
                        };
                    }

                    results.Id = gContact.Guid;
                }
                else
                {
                    results.Code = ItemResult.RESULT_FAILURE;
                    results.Reason = gDataException.Message;
                }
            }

            batchResults.Add(results);
        }

        return batchResults;
    }

    /// <summary>
    /// Sends one batch, either item by item or grouped by operation, then checks the codes and
    /// passes all results to ItemResultsHelper, which returns the ids to retry.
    /// </summary>
    private bool SendContacts(GoogleContact[] contacts, IDbAccess dbAccess,
                            IUserStatistics userStatistics, string domain, bool sendIndividually)
    {
        var batchResults = new List<BatchResult>();
        bool success;

        if (sendIndividually)
        {
            _logger.Debug("Sending individual contacts from a batch of size: {ContactsLength}", contacts.Length);
            batchResults = this.SendIndividualContacts(contacts, true);
        }
        else
        {
            _logger.Debug("Sending batch of size: {ContactsLength}", contacts.Length);
            
            // Grouped by operation code; each group goes in its own batch call, and results are
            // appended in the order creates, updates, deletes, identical.
            var createEntries = contacts.Where(c => c.Operation == 0).Select(c => c.Entry);
            var updateEntries = contacts.Where(c => c.Operation == 1).Select(c => c.Entry);
            var deleteResourceNames = contacts.Where(c => c.Operation == 2).Select(c => c.Entry.ResourceName);
            var identicalIds = contacts.Where(c => c.Operation == 3).Select(c => c.Guid);
                            
            if (createEntries.Any())
            {
                var createResults = this._peopleService.BatchCreateContacts(createEntries, false);
                batchResults.AddRange(createResults);
            }
            
            if (updateEntries.Any())
            {
                var updateResults = this._peopleService.BatchUpdateContacts(updateEntries, false);
                batchResults.AddRange(updateResults);
            }
            
            if (deleteResourceNames.Any())
            {
                this._peopleService.BatchDeleteContacts(deleteResourceNames, false);

                // The delete call yields no per-item results, so a success result is made for each
                // deleted contact once the call returns.
                foreach (var deletedId in contacts.Where(c => c.Operation == 2).Select(c => c.Guid))
                {
                    batchResults.Add(new BatchResult
                    {
                        Id = deletedId,
                        Code = ItemResult.RESULT_SUCCESS,
                        Reason = "Deleted"
                    });
                }
            }

            // Identical contacts need no call; they get RESULT_SUCCESS_EXISTS results so
            // ItemResultsHelper still records them.
            foreach (var identicalId in identicalIds)
            {
                batchResults.Add(new BatchResult
                {
                    Id = identicalId,
                    Code = ItemResult.RESULT_SUCCESS_EXISTS,
                    Reason = "Identical"
                });
            }
        }

        MemoryUtils.FlushMemory(true);
        
        success = true;
        // success turns false at the first code that is neither success nor exists; the loop then
        // stops, since later codes cannot change it.
        foreach (var batchResult in batchResults)
        {
            switch (batchResult.Code)
            {
                // OK
                case ItemResult.RESULT_SUCCESS:
                // Identical
                case ItemResult.RESULT_SUCCESS_EXISTS:
                    continue;
                default:
                    success = false;
                    break;
            }

            break;
        }

        {
            // The retry decision rests on the ids returned here, not on success.
            var retryIds = ItemResultsHelper.ProcessResults(configuration, dbAccess, userStatistics, batchResults.ToArray(), MessageType.Address, statusText);

            if (retryIds.Count <= 0)
            {
                // A batch with nothing to retry resets the attempt counter, so the next batch
                // starts fresh.
                retryAttempt = 1;
                return success;
            }

            // With GMailRetryCount 3, a batch that still has ids to retry once retryAttempt
            // reaches 3 throws and ends the import.
            if (retryAttempt > this.configuration.GMailRetryCount - 1)
            {
                _logger.Warn("Retry count exceeded for batch processing with code 503. Account processing failed");
                throw new GoogleImporterException(
                    "Retry count exceeded for batch processing with code 503. Account processing failed.");
            }

            return this.RetryContacts(retryIds, contacts, dbAccess, userStatistics, domain, sendIndividually);
        }

    }

    /// <summary>
    /// Removes every group member row stored for this user, one delete per row id.
    /// </summary>
    private void DeleteLocalGroupMembers()
    {
        var entries = this._groupMemberDb.GetEntries("UserId", this.statusText);

        for (var i = 0; i < entries.Length; i++)
        {
            this._groupMemberDb.Delete(entries[i].Id);
        }
    }
}
