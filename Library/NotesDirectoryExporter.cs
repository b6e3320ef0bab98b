/*
 * Exports a user's Notes address books into internal contact, group and group-member records, and
 * does not create mail. ExportAddressBooks picks databases from the configured migration mode and
 * hands each to ExportContacts or ExportGroups through ExportDatabases. Those walk people and
 * groups views into ExportContact and ExportGroup. Each saved group resolves its members through
 * ExportGroupMembers and FindGroupMemberDetails, which may export further contacts or nested
 * groups on the way. Two identifier sets, shared by every export call on this instance, are what
 * the member lookup checks to decide whether a person or group counts as exported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Notes;
using Domino;
using NLog;

internal sealed class NotesDirectoryExporter : NotesItemExporter
{
    /// <summary>
    /// Contact identifiers handed to ContinueMigration with each contact; FindGroupMemberDetails
    /// treats an identifier's presence here as proof that the contact is exported and can be
    /// referenced.
    /// </summary>
    private readonly HybridSet<string> _exportContactIds;
    /// <summary>
    /// Group identifiers, the counterpart of _exportContactIds, passed to ContinueMigration for
    /// groups and checked by the member lookup before it marks a member as a group.
    /// </summary>
    private readonly HybridSet<string> _exportGroupIds;

    /// <summary>
    /// The import name is passed to the base and also kept as _userId, which every record,
    /// identifier and existence check in this class is scoped by; both identifier sets start empty
    /// for each instance.
    /// </summary>
    public NotesDirectoryExporter(Configuration configSetting, NotesSession session, UserConfiguration user,
        IUserStatistics userStatistics, IImportMonitor monitor) : base(configSetting, user.ImportName)
    {
        Session = session;
        _user = user;
        _userId = user.ImportName;
        _userStatistics = userStatistics;
        ImportMonitor = monitor;
        _exportContactIds = new HybridSet<string>(true);
        _exportGroupIds = new HybridSet<string>(true);
    }

    private static readonly Logger Log = LogManager.GetLogger("MelveVia.Migrate.Migration.Notes.NotesExporterAddressBook");

    /// <summary>
    /// The three mode checks are independent, so one mode can run several passes:
    /// USERIMPORTEDSERVERANDOTHERSERVERS exports the user database, then the given servers with
    /// contacts and groups, then those servers again through ExportGroups.
    /// IMPORTEDSERVERANDOTHERSERVERS runs only the last two passes.
    /// </summary>
    public void ExportAddressBooks(string[] serverAddresses)
    {
        try
        {
            // Saved before any database is opened, so it is written even if every later pass
            // fails.
            ItemExporterBase.SaveAddressBook(_configuration, _userId, ObfuscatedStrings.Lookup(522557930));
            if (_configuration.NotesAddressBookMigration == AddressBookMigration.USERONLY ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.USERANDIMPORTEDSERVER ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.USERANDOTHERSERVERS ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.USERIMPORTEDSERVERANDOTHERSERVERS)
            {
                // The user database is addressed as server plus "!!" plus file name, the same form
                // ExportGroupMembers opens, and it gets both people and groups.
                ExportDatabases(new string[] { _configuration.NotesServerAddress + @"!!" + _configuration.NotesUserDatabase }, ExportMode.Contact, ExportContacts);
            }

            if (_configuration.NotesAddressBookMigration == AddressBookMigration.IMPORTEDSERVER ||
                _configuration.NotesAddressBookMigration ==
                AddressBookMigration.IMPORTEDSERVERANDOTHERSERVERS ||
                _configuration.NotesAddressBookMigration == AddressBookMigration.USERIMPORTEDSERVERANDOTHERSERVERS)
            {
                ExportDatabases(serverAddresses, ExportMode.Contact, ExportContacts);
            }

            if (_configuration.NotesAddressBookMigration == AddressBookMigration.OTHERSERVERS ||
                _configuration.NotesAddressBookMigration ==
                AddressBookMigration.IMPORTEDSERVERANDOTHERSERVERS ||
                _configuration.NotesAddressBookMigration ==
                AddressBookMigration.USERIMPORTEDSERVERANDOTHERSERVERS)
            {
                // Same server list as the previous pass, but the ExportGroups callback only reads
                // contacts from the view named by the lookup.
                ExportDatabases(serverAddresses, ExportMode.Contact, ExportGroups);
            }
        }
        catch (NotesExporterException nee)
        {
            // Only NotesExporterException is logged here before being rethrown; other exceptions
            // leave without this log entry.
            Log.Warn(nee, "Export address book failed.");
            throw;
        }
    }

    /// <summary>
    /// Export Contacts for a server's Address Book file
    /// </summary>
    /// <param name="database">Contains People view</param>
    /// <param name="serverAddress">server address</param>
    private void ExportGroups(NotesDatabase database, string serverAddress)
    {
        // Repeats the caller's mode test, so calling this callback under any other mode exports
        // nothing.
        Log.Debug("Export address book, database", database.Title);
        // Get Contacts
        if (_configuration.NotesAddressBookMigration == AddressBookMigration.OTHERSERVERS ||
            _configuration.NotesAddressBookMigration == AddressBookMigration.IMPORTEDSERVERANDOTHERSERVERS ||
            _configuration.NotesAddressBookMigration == AddressBookMigration.USERIMPORTEDSERVERANDOTHERSERVERS)
        {
            ExportView(database, ObfuscatedStrings.Lookup(522558511), ExportContact, ExportMode.Contact, GetContact, null);
        }
    }

    /// <summary>
    /// Export Contacts and Groups for an Address Book file
    /// </summary>
    /// <param name="database">Contains People and Groups view</param>
    /// <param name="serverAddress">server address</param>
    private void ExportContacts(NotesDatabase database, string serverAddress)
    {
        Log.Debug("Export address book, database", database.Title);
        // People are exported before groups. Member lookups without full search only accept
        // contact ids already in _exportContactIds, so people from this database can be matched as
        // members.
        ExportView(database, _configuration.NotesPeopleView, ExportContact, ExportMode.Contact, GetContact, null);
        ExportView(database, _configuration.NotesGroupsView, ExportGroup, ExportMode.Group, null, null);
    }

    /// <summary>
    /// Export group members
    /// </summary>
    /// <param name="database">Contains People and Groups view</param>
    /// <param name="ocf">Group to export</param>
    private void ExportGroupMembers(NotesDatabase database, InternalGroup ocf, List<string> memberPeople)
    {
        // Members are tried in order: this database's views, then the user database's views when
        // NotesExportAllGroupMembers is set, then the member's internet address. The first tier
        // that yields an id wins, and only one record is written per member name.
        Log.Debug("Export group, group|database", ocf.Name, database.Title);
        if (memberPeople == null || memberPeople.Count == 0)
        {
            return;
        }
        NotesName nn;
        string memberId;
        NotesView peopleView = null;
        NotesDatabase peopleDb = null;
        NotesView groupsView = null;
        NotesView notesView = null;
        NotesView notesView2 = null;
        nn = null;
        bool isGroup;
        try
        {
            // first get the people and groups views of the user database to look for details.

            peopleDb = OpenDatabase(string.Format(@"{0}!!{1}", _configuration.NotesServerAddress, _configuration.NotesUserDatabase), ExportMode.Contact);
            if (peopleDb != null)
            {
                peopleView = peopleDb.GetView(_configuration.NotesPeopleView);
                groupsView = peopleDb.GetView(_configuration.NotesGroupsView);
            }
            else
            {
                Log.Warn("Could not open domcfg.nsf database");
            }
            // now people view and groups view of this database as places to look for people details.
            notesView = database.GetView(_configuration.NotesPeopleView);
            notesView2 = database.GetView(_configuration.NotesGroupsView);
            Log.Debug("For all names listed in member list");
            foreach (string objectNameString in memberPeople)
            {
                if (string.IsNullOrEmpty(objectNameString))
                    continue;
                Log.Debug("Looking at", objectNameString);
                // Each member string is parsed as a Notes name so that its abbreviated form can be
                // used as the view key and its internet address as the last fallback.
                nn = Session.CreateName(objectNameString, string.Empty);
                if (nn == null)
                {
                    Log.Warn("Cannot parse as notes name", objectNameString);
                    continue;
                }
                Log.Debug("Got a", nn.Abbreviated);
                memberId = null;
                // Reset per member because FindGroupMemberDetails only ever sets this to true,
                // never back to false.
                isGroup = false;
                // for the types of db we want to search, find in normal user address books and migrate them
                if (notesView != null)
                {
                    // Without full search, a person here is matched only if already exported. A
                    // group is still exported on demand, which recurses into ExportGroup and this
                    // method for nested groups before the parent's member record is written.
                    memberId = FindGroupMemberDetails(database, notesView, notesView2, nn, false, ref isGroup);
                    if (memberId != null)
                    {
                        CreateGroupMemberRecord(ocf, memberId, isGroup);
                        continue;
                    }
                }

                // find in the user database if the option is set and migrate them
                if (_configuration.NotesExportAllGroupMembers && peopleView != null)
                {
                    memberId = FindGroupMemberDetails(database, peopleView, groupsView, nn, true, ref isGroup);
                    if (memberId != null)
                    {
                        CreateGroupMemberRecord(ocf, memberId, isGroup);
                        continue;
                    }
                }

                // if an internet address is present and is a valid email, add this as a contact
                if (nn.Addr821 != null && StringUtil.IsValidEmail(nn.Addr821))
                {
                    // The email fallback always yields a contact member, so isGroup stays false. A
                    // null id means the contact export threw, and the member is dropped.
                    memberId = ExportEmailContact(nn.Addr821, nn.Abbreviated);
                    if (memberId != null)
                    {
                        CreateGroupMemberRecord(ocf, memberId, isGroup);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the loop, so members after the failing one get no records, but
            // records already saved stay.
            Log.Warn(ex, "Cannot get the group member details for group|exeption", ocf.Name, ex.Message);
        }
        finally
        {
            // recycle the objects
            if (notesView != null)
            {
                // The views and the user database opened here are released even on failure. The
                // database passed in belongs to the caller and is not released.
                Marshal.ReleaseComObject(notesView);
            }

            if (notesView2 != null)
            {
                Marshal.ReleaseComObject(notesView2);
            }

            if (groupsView != null)
            {
                Marshal.ReleaseComObject(groupsView);
            }

            if (peopleView != null)
            {
                Marshal.ReleaseComObject(peopleView);
            }

            if (peopleDb != null)
            {
                Marshal.ReleaseComObject(peopleDb);
            }
        }
    }

    /// <summary>
    /// Writes one link between a group and a member id; isGroup tells whether the id is a group
    /// identifier or a contact identifier.
    /// </summary>
    private void CreateGroupMemberRecord(InternalGroup ocf, string member, bool isGroup)
    {
        InternalGroupMember memberItem = new InternalGroupMember(_configuration, _userId);
        memberItem.UserId = _userId;
        memberItem.GroupId = ocf.Id;
        memberItem.GroupName = ocf.Name;
        memberItem.IsGroup = isGroup;
        memberItem.MemberId = member;
        memberItem.Save();
    }

    /// <summary>
    /// Finds the group member details.
    /// </summary>
    /// <param name="people">The people view.</param>
    /// <param name="groups">The groups view.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    private string FindGroupMemberDetails(NotesDatabase database, NotesView people, NotesView groups, NotesName name, bool fullSearch, ref bool isGroup)
    {
        // The people view is searched first with an exact key match. The groups view is consulted
        // only when no person document matches, so a person match that cannot be used returns null
        // without trying groups.
        NotesDocument doc = null;
        try
        {
            doc = people.GetDocumentByKey(name.Abbreviated, true);
            if (doc != null)
            {
                Log.Debug("Get person ID from document.");
                string memberId = ContactMapper.FormatItemRef(doc, _userId);
                // Contact ids come from FormatItemRef and group ids from FormatItemLink, matching
                // the identifiers ExportContact and ExportGroup build for the same documents.
                if (_exportContactIds.Contains(memberId))
                {
                    Log.Debug("returning existing");
                    return memberId;
                }
                if (fullSearch)
                {
                    // parse the document and export it
                    Log.Debug("exporting new person");
                    // Success is judged by the id now being in the set, not by ExportContact's
                    // return value, which is false for a contact that already existed.
                    ExportContact(database, doc, _configuration.NotesPeopleView, GetContact);
                    if (_exportContactIds.Contains(memberId))
                    {
                        Log.Debug("returning new");
                        return memberId;
                    }
                }
            }
            else
            {
                doc = groups.GetDocumentByKey(name.Abbreviated, true);
                if (doc != null)
                {
                    Log.Debug("Getting group id from document");
                    string memberId = ContactMapper.FormatItemLink(doc, _userId);
                    if (_exportGroupIds.Contains(memberId))
                    {
                        Log.Debug("returning new");
                        // let the caller know which member type this is
                        isGroup = true;
                        return memberId;
                    }

                    Log.Debug("exporting new group");
                    // Unlike persons, groups are exported here regardless of fullSearch.
                    ExportGroup(database, doc, _configuration.NotesGroupsView, null);
                    if (_exportGroupIds.Contains(memberId))
                    {
                        Log.Debug("returning new");
                        // let the caller know what type of member this is
                        isGroup = true;
                        return memberId;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Lookup errors are logged and swallowed, so the caller falls through to its next tier
            // as if nothing was found.
            Log.Warn("Error accessing address book for name|details", name.Abbreviated, ex.Message);
        }

        Log.Debug("Returning null result");
        return null;
    }

    /// <summary>
    /// Export a group from a document
    /// </summary>
    /// <param name="database">database</param>
    /// <param name="doc">Document</param>
    /// <param name="viewName">ViewName</param>
    /// <returns>If migrated</returns>
    public bool ExportGroup(NotesDatabase database, NotesDocument doc, string viewName, ItemReader itemReader)
    {
        // The identifier is built before ContinueMigration, which decides whether this group is
        // processed at all; returning false there skips it without touching statistics.
        string identifier = ContactMapper.FormatItemLink(doc, _userId);

        Log.Debug("Export Group, id", identifier);

        if (!ItemExporterBase.ContinueMigration(_configuration, identifier, _exportGroupIds, MessageType.Group,
                _userStatistics, _userId))
        {
            return false;
        }

        // Initial export - this will be overridden when success or error
        ItemResultExport ire = ItemExporterBase.GetItemResultExport(_configuration, identifier, _userId,
            MessageType.Group);
        bool result = false;
        try
        {
            // Check if exists
            if (!sExistsGroup(identifier, _userId))
            {
                List<string> memberPeople = null;

                // CreateGroup fills memberPeople by reference. A group is saved only when both the
                // group and its member list are non-null.
                InternalGroup newGroup = ContactMapper.CreateGroup(_configuration, Session, doc, identifier, _userId, ref memberPeople);
                if (newGroup != null && memberPeople != null)
                {
                    ire.Details = string.Format("Name: {0}", newGroup.Name);
                    newGroup.Save();
                    ItemCount++;
                    // The group is saved before its members are resolved, so a nested group that
                    // refers back to this one finds it already existing.
                    ExportGroupMembers(database, newGroup, memberPeople);

                    result = true;
                }
            }
            else
            {
                // An existing group leaves result false, so this outcome is neither saved to the
                // record here nor counted as a success, and the method returns false.
                ire.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                ire.Reason = "Group already exported.";
            }

            if (result)
            {
                ire.Save(true);
                _userStatistics.GroupExportSuccess++;
            }

            return result;
        }
        catch (ImportThreadException)
        {
            // Rethrown unchanged so that it is not counted as an item failure.
            throw;
        }
        catch (Exception ex)
        {
            _userStatistics.GroupExportFailure++;
            ItemExporterBase.SaveItemError(ire, identifier, MessageType.Group, ex, null);
            return false;
        }
    }

    /// <summary>
    /// Adapter that matches the ItemReader shape ExportView expects and builds a contact from a
    /// people document.
    /// </summary>
    private InternalContact GetContact(NotesDocument doc, string identifier)
    {
        return ContactMapper.CreateContactFromDocument(_configuration, Session, doc, identifier, _userId);
    }

    /// <summary>
    /// Export a contact from a document
    /// </summary>
    /// <param name="database">database</param>
    /// <param name="doc">Document</param>
    /// <param name="viewName">ViewName</param>
    /// <returns>If migrated</returns>
    public bool ExportContact(NotesDatabase database, NotesDocument doc, string viewName, ItemReader getContact)
    {
        bool result = false;

        string identifier = ContactMapper.FormatItemRef(doc, _userId);

        Log.Debug("Export Contact, id", identifier);

        if (!ItemExporterBase.ContinueMigration(_configuration, identifier, _exportContactIds, MessageType.Contact,
                _userStatistics, _userId))
        {
            return result;
        }

        // Initial export - this will be overridden when success or error
        ItemResultExport ire = ItemExporterBase.GetItemResultExport(_configuration, identifier, _userId,
            MessageType.Contact);
        try
        {
            // Check if exists
            if (!sExistsContact(identifier, _userId))
            {
                // The delegate's result is cast to InternalContact, so a reader that returns
                // another type throws and is counted as a failure.
                InternalContact newcontact = getContact != null ? (InternalContact)getContact.Invoke(doc, identifier) : ContactMapper.CreateContactFromDocument(_configuration, Session, doc, identifier, _userId);

                if (newcontact != null)
                {
                    ire.Details = string.Format("Name: {0}", newcontact.DisplayName);
                    newcontact.Save();
                    ItemCount++;
                    result = true;
                }
            }
            else
            {
                ire.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                ire.Reason = "Contact already exported.";
            }

            if (result)
            {
                ire.Save(true);
                _userStatistics.ContactExportSuccess++;
            }

            return result;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _userStatistics.ContactExportFailure++;
            ItemExporterBase.SaveItemError(ire, identifier, MessageType.Contact, ex, null);
            return false;
        }
    }

    /// <summary>
    /// The identifier is the address, "!" and the user id; for address A and user U it is "A!U". It
    /// does not go through ContinueMigration.
    /// </summary>
    public string ExportEmailContact(string primaryAddress, string name)
    {
        string identifier = String.Format("{0}!{1}", primaryAddress, _userId);

        Log.Debug("Export Contact, id", identifier);

        // Initial export - this will be overridden when success or error
        ItemResultExport ire = ItemExporterBase.GetItemResultExport(_configuration, identifier, _userId,
            MessageType.Contact);
        bool result = false;
        try
        {
            // Check if exists
            if (!sExistsContact(identifier, _userId))
            {
                InternalContact newcontact = ContactMapper.CreateContactFromValues(_configuration, Session, identifier,
                    primaryAddress, name, _userId);

                if (newcontact != null)
                {
                    ire.Details = string.Format("Name: {0}", name);
                    newcontact.Save();
                    ItemCount++;
                    result = true;
                }
            }
            else
            {
                ire.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                ire.Reason = "Contact already exported.";
            }

            if (result)
            {
                ire.Save(true);
                _userStatistics.ContactExportSuccess++;
            }

            // The identifier is returned whenever no exception occurs: for a new contact, for an
            // existing one, and also when no contact was built.
            return identifier;
        }
        catch (ImportThreadException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _userStatistics.ContactExportFailure++;
            ItemExporterBase.SaveItemError(ire, identifier, MessageType.Contact, ex, null);
            // Null tells ExportGroupMembers to skip the member record.
            return null;
        }
    }

    /// <summary>
    /// Builds a throwaway item holding only the id and user scope, just to ask whether that record
    /// already exists.
    /// </summary>
    private bool sExistsContact(string id, string userId)
    {
        InternalContact internalItem = new InternalContact(_configuration, userId);
        internalItem.Id = id;
        return internalItem.Exists();
    }

    /// <summary>
    /// Group counterpart of sExistsContact, used by ExportGroup to detect groups exported in an
    /// earlier run or pass.
    /// </summary>
    private bool sExistsGroup(string id, string userId)
    {
        InternalGroup internalItem = new InternalGroup(_configuration, userId);
        internalItem.Id = id;
        return internalItem.Exists();
    }
}
