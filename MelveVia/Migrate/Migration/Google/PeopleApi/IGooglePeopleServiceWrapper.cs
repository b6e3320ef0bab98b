/*
 * Wraps the Google People API: it reads other contacts, personal contacts, shared contacts and
 * domain profiles; creates, updates and deletes contacts one at a time or in batches; and reads,
 * lists, creates and updates contact groups. Every method except TestConnection takes an export
 * flag. The dictionary getters take an extProperty argument along with that flag.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using ContactGroup = Google.Apis.PeopleService.v1.Data.ContactGroup;
using Person = Google.Apis.PeopleService.v1.Data.Person;

namespace MelveVia.Migrate.Migration.Google.PeopleApi;

public interface IGooglePeopleServiceWrapper
{
    /// <summary>
    /// filterDuplicates is a separate switch that applies only to other contacts.
    /// </summary>
    List<Person> GetOtherContacts(bool filterDuplicates, bool isExport);

    /// <summary>
    /// Alone among the readers, this one takes the user statistics object.
    /// </summary>
    List<Person> GetContacts(bool isExport, IUserStatistics userStatistics);

    Person CreateContact(Person contact, bool isExport);

    List<BatchResult> BatchCreateContacts(IEnumerable<Person> contacts, bool isExport);

    /// <summary>
    /// updateMask defaults to null, as it does for the single UpdateContact.
    /// </summary>
    List<BatchResult> BatchUpdateContacts(IEnumerable<Person> contacts, bool isExport, string updateMask = null);

    /// <summary>
    /// Deletes by resource name rather than by Person object, and returns no per-item results,
    /// unlike the batch create and update calls.
    /// </summary>
    void BatchDeleteContacts(IEnumerable<string> resourceName, bool isExports);

    Person UpdateContact(Person contact, bool isExport, string updateMask = null);

    void DeleteContact(string resourceName, bool isExport);

    Dictionary<string, Person> GetUserContactsAsDictionary(string extProperty, bool isExport);

    Dictionary<string, Person> GetSharedContactsAsDictionary(string extProperty, bool isExport);

    Dictionary<string, Person> GetDomainProfilesAsDictionary(string extProperty, bool isExport);

    ContactGroup GetContactGroup(string resourceName, bool isExport);

    /// <summary>
    /// Lists every contact group, while GetContactGroup fetches one by resource name.
    /// </summary>
    List<ContactGroup> GetContactGroups(bool isExport);

    ContactGroup CreateContactGroup(ContactGroup group, bool isExport);

    ContactGroup UpdateContactGroup(ContactGroup group, bool isExport);

    void TestConnection();
}
