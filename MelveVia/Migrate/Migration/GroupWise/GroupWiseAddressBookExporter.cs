/*
 * Exports one GroupWise address book, read through its COM objects, into the migration's internal
 * contact, group and group-member records. ProcessAddressBook runs one pass for contacts (users =
 * true) and one for groups (users = false). Group members are resolved first against the shared
 * exported-contact ID set, then by email address, and last by an extra export of the member. The
 * contact and group ID sets passed to the constructor are shared with the caller and drop
 * duplicate entries. In system address book mode, MarkSystemAddressBookOperations compares the
 * contact set with IDs stored by the previous run, marks cached contacts as new, update or delete,
 * and then replaces the stored list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;
using Controller = MelveVia.Migrate.Migration.Core.Controller;

namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// Uses the GroupWise COM interface
    /// </summary>
    internal class GroupWiseAddressBookExporter : ItemExporterBase
    {
        private static Logger _logger = LogManager.GetLogger("GroupWiseAddressBookExporter");
        /// <summary>
        /// Read only by GetLastError, which adds the account's last error property to failure
        /// reasons.
        /// </summary>
        private Account8 _account;
        private AddressBook _addressBook;
        /// <summary>
        /// True when the book's ObjType is the guest global type. In that case each contact keeps a
        /// single address, checked for duplicates, and gets no IM addresses. It is separate from
        /// _processSystemAddressBook, which the caller sets.
        /// </summary>
        private bool _isSystemAddressBook;
        /// <summary>
        /// Owned by the caller and shared across exporters, so a contact ID added while exporting
        /// one address book is skipped in the others. Add returning false is taken as "already
        /// handled". Removal happens only when a frequent contact is excluded.
        /// </summary>
        private HybridSet<string> _exportedContactIds;
        /// <summary>
        /// Shared group ID set, used like _exportedContactIds but for entries of type
        /// AddressGroupWise.
        /// </summary>
        private HybridSet<string> _exportedGroupIds;
        /// <summary>
        /// Lowercased, trimmed addresses already given to a contact by this instance.
        /// CheckContactAdded uses it so only the first contact with a given address is kept.
        /// </summary>
        private List<string> _emailAddresses = new List<string>();
        /// <summary>
        /// When set, IDs get no user suffix and migration history is ignored. Excluded sync
        /// addresses are filtered out, and groups and group members are not saved.
        /// </summary>
        private bool _processSystemAddressBook = false;
        /// <summary>
        /// Name written into each contact's and group's AddressBook field. The primary book gets
        /// the fixed token set in the constructor instead of its own name.
        /// </summary>
        private string _addressBookName;
        /// <summary>
        /// Contact group that mirrors this address book. It is set only in the contacts pass of
        /// ProcessAddressBook, and contacts are added to it in ProcessContact.
        /// </summary>
        private InternalGroup _addressBookGroup;
        /// <summary>
        /// Keeps the primary book out of the address-book contact group created in
        /// ProcessAddressBook.
        /// </summary>
        private bool _isPrimaryAddressBook;

        /// <summary>
        /// Write-only switch, so the caller must set it before ProcessAddressBook for it to affect
        /// ID generation and filtering.
        /// </summary>
        public bool ProcessSystemAddressBook { set { _processSystemAddressBook = value; } }

        /// <summary>
        /// Keeps the user's import name as _userId. That value is appended to contact IDs in normal
        /// mode and owns every record this instance writes.
        /// </summary>
        public GroupWiseAddressBookExporter(Configuration configuration, Account8 account, AddressBook addressBook, UserConfiguration user, HybridSet<string> exportedContactIds, HybridSet<string> exportedGroupIds) :
            base(configuration, user.ImportName)
        {
            _account = account;
            _addressBook = addressBook;

            // The primary book's name is replaced by a fixed token, so its contacts all get the
            // same AddressBook value whatever the book is called.
            if (_addressBook.Subtype == AddressBookSubtypeConstants.AddressBookSubtypePrimary)
            {
                _addressBookName = "%%MAIN_CONTACTS_FOLDER%%";
                _isPrimaryAddressBook = true;
            }
            else
            {
                _addressBookName = _addressBook.Name;
            }

            _user = user;
            _userId = _user.ImportName;
            _exportedContactIds = exportedContactIds;
            _exportedGroupIds = exportedGroupIds;

            // Only the guest global book type turns on single-address handling; any other ObjType
            // leaves _isSystemAddressBook false.
            if (_addressBook.ObjType == AddressBookTypeConstants.AddressBookGuestGlobal)
            {
                _isSystemAddressBook = true;
            }
        }

        /// <summary>
        /// Reads every stored system address book ID, under the configured GroupWise user name
        /// rather than the migrating user, so the list covers the previous run as a whole. Errors
        /// are logged and rethrown.
        /// </summary>
        private List<string> GetLastRunProcessedIds()
        {
            var retList = new List<string>();
            try
            {
                var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalSystemAddressBookContact),
                    _configuration.GroupwiseUserName, true, false, false);
                var entries = dbAccess.GetAllEntries();
                foreach (var tableEntry in entries)
                {
                    retList.Add(tableEntry.Id);
                }

                return retList;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting last run of system address book ids. Message was: {ExMessage}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Must run after every address book has been exported, since it relies on
        /// _exportedContactIds holding this run's full set. Example: last run {A, B}, this run {B,
        /// C}. A is cached and gets Operation 2 (delete), B gets 1 (update), and C, if cached, gets
        /// 0 (new). The stored list then becomes {B, C}.
        /// </summary>
        public void MarkSystemAddressBookOperations()
        {
            _logger.Debug("Marking system address book operations.");
            try
            {
                var lastRunIds = GetLastRunProcessedIds();
                _logger.Debug("Got {LastRunIdsCount} Ids from last processed run. Checking for updates.", lastRunIds.Count);

                // Do updated and deletes for items that are NOT marked for 'New' but had been processed in the previous run:
                foreach (var lastRunId in lastRunIds)
                {
                    var existingContact = new InternalContact(_configuration, _userId)
                    {
                        Id = lastRunId
                    };
                    // IDs from the last run with no cached contact are only logged, so they get no
                    // operation.
                    if (existingContact.Exists())
                    {
                        // It exists in the cache, was it processed this run?
                        if (_exportedContactIds.Contains(lastRunId))
                        {
                            // Yes. Mark as 'update'
                            _logger.Debug("Last run contact {LastRunId} found in this run, marking for Update.", lastRunId);
                            // The cached contact is reloaded before it is re-saved, so its stored
                            // fields are kept and only UserId and Operation change.
                            existingContact.Load(lastRunId);
                            existingContact.UserId = _userId;
                            existingContact.Operation = 1;
                            existingContact.Save(true);
                        }
                        else
                        {
                            // No. Mark for deletion
                            _logger.Debug("Last run contact {LastRunId} not found in this run, marking for Delete.", lastRunId);
                            // A contact missing from this run is saved with Operation 2 on the
                            // record built from its ID alone.
                            existingContact.UserId = _userId;
                            existingContact.Operation = 2;
                            existingContact.Save(true);
                        }
                    }
                    else
                    {
                        _logger.Debug("Last run contact {LastRunId} does not exist.", lastRunId);
                    }
                }

                _logger.Debug("Processing this run for {ExportedContactIdsKeysCount} 'New' sync items.", _exportedContactIds.Keys.Count);
                
                // Do 'new' items not marked for deletion or update:
                foreach (string exportedContactId in _exportedContactIds.Keys)
                {
                    var existingContact = new InternalContact(_configuration, _userId)
                    {
                        Id = exportedContactId
                    };
                    // IDs also in the last run were already marked as updates by the first loop,
                    // so only IDs new to this run are handled here.
                    if (!lastRunIds.Contains(exportedContactId))
                    {
                        // Does not exist in this run. Mark as 'new'
                        _logger.Debug("Contact {ThisRunId} not found in last run, creating 'New' entry.", exportedContactId);
                        if (existingContact.Exists())
                        {
                            _logger.Debug("Contact {ThisRunId} found in database cache, marking for 'New' entry.", exportedContactId);
                            existingContact.Load(exportedContactId);
                            existingContact.UserId = _userId;
                            existingContact.Operation = 0;
                            existingContact.Save(true);
                        }
                        else
                        {
                            _logger.Debug("Contact {ThisRunId} not found in database cache, likely skipped", exportedContactId);
                        }
                    }
                }

                // Now, write all the new Id's to our system sync DB:
                ClearAddressBookSyncIds();
                // Runs right after ClearAddressBookSyncIds, so the stored list is replaced rather
                // than merged. The next run's GetLastRunProcessedIds then returns exactly this
                // run's contact IDs.
                WriteAddressBookSyncIds();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error processing system address book update type. Message was: {ExMessage}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Saves one record per ID in _exportedContactIds under the GroupWise user name. These are
        /// the IDs the next call to GetLastRunProcessedIds returns.
        /// </summary>
        private void WriteAddressBookSyncIds()
        {
            foreach (string exportedContactId in _exportedContactIds.Keys)
            {
                var entry = new InternalSystemAddressBookContact(_configuration, _configuration.GroupwiseUserName)
                {
                    Id = exportedContactId
                };
                entry.Save(false);
            }
        }

        /// <summary>
        /// Empties the stored system address book ID table through the same DbAccessFactory
        /// settings GetLastRunProcessedIds uses.
        /// </summary>
        private void ClearAddressBookSyncIds()
        {
            var dbAccess = DbAccessFactory.Create(_configuration, typeof(InternalSystemAddressBookContact),
                    _configuration.GroupwiseUserName, true, false, false);
            dbAccess.Clear();
        }

        /// <summary>
        /// The users flag picks the pass: true saves the address book, may create its contact
        /// group, and exports internal and external entries. False exports only entries of type
        /// AddressGroupWise. Running the contacts pass first lets group members be found by ID in
        /// _exportedContactIds.
        /// </summary>
        public void ProcessAddressBook(IUserStatistics statistics, bool users)
        {
            _logger.Debug("Processing address book {AddressBookName}, {Users}", _addressBook.Name, users ? "for users" : "for groups");

            AddressBookEntries addressBookEntries = null;
            try
            {
                // The entries collection is fetched once and released in the outer finally,
                // whichever pass runs or if an exception escapes.
                addressBookEntries = _addressBook.AddressBookEntries;
                if (users)
                {
                    SaveAddressBook(_configuration, _userId, _addressBookName);
                    // The address-book group is created only for books that are neither primary
                    // nor guest global. Otherwise _addressBookGroup stays unset.
                    if (_configuration.CreateAddressBookGroups && !_isPrimaryAddressBook && !this._isSystemAddressBook)
                    {
                        _addressBookGroup = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, statistics, _addressBookName, _userId);
                    }

                    // The loop runs i from 1 through Count, the index range passed to Item. For an
                    // empty book it does nothing.
                    for (var i = 1; i < addressBookEntries.Count + 1; i++)
                    {
                        // Checked before every entry. The exception leaves the whole pass, and the
                        // finally blocks still release the COM objects.
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }
                        AddressBookEntry4 addressBookEntry = null;
                        try
                        {
                            try
                            {
                                // An entry that cannot be fetched is recorded as a contact failure
                                // with no ID. The continue still runs the inner finally, which is
                                // handed a null entry.
                                addressBookEntry = (AddressBookEntry4)addressBookEntries.Item(i);
                            }
                            catch (Exception ex)
                            {
                                ItemResult.RecordItemExportFailure(_configuration, null, _userId, MessageType.Contact, ex.Message, statistics, null);
                                continue;
                            }

                            // Group and other entry types are skipped in this pass. Each fetched
                            // entry is released in the finally, whether or not it was processed.
                            if (addressBookEntry.ObjType == AddressTypeConstants.AddressExternal ||
                                addressBookEntry.ObjType == AddressTypeConstants.AddressInternal)
                            {
                                ProcessAddressBookEntry(addressBookEntry, statistics);
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref addressBookEntry);
                        }
                    }
                }
                else
                {
                    for (var i = 1; i < addressBookEntries.Count + 1; i++)
                    {
                        if (Controller.Stop)
                        {
                            throw new GroupWiseExporterException("Export stopped");
                        }
                        AddressBookEntry4 addressBookEntry = null;
                        try
                        {
                            try
                            {
                                addressBookEntry = (AddressBookEntry4)addressBookEntries.Item(i);
                            }
                            catch (Exception ex)
                            {
                                // The same fetch-failure handling as the contacts pass, but
                                // recorded as a group failure.
                                ItemResult.RecordItemExportFailure(_configuration, null, _userId, MessageType.Group, ex.Message, statistics, null);
                                continue;
                            }

                            // Only entries of type AddressGroupWise are exported in this pass;
                            // contacts were handled by the users pass.
                            if (addressBookEntry.ObjType == AddressTypeConstants.AddressGroupWise)
                            {
                                ProcessAddressBookEntry(addressBookEntry, statistics);
                            }
                        }
                        finally
                        {
                            ComObjectReleaseUtil.Release(ref addressBookEntry);
                        }
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref addressBookEntries);
            }
        }

        /// <summary>
        /// Exports a single contact or group entry and saves its ItemResultExport. The entry is
        /// skipped if it is excluded, has no ID, is already in migration history, or is already in
        /// the shared ID set. Contacts that already exist or that ProcessContact rejects get their
        /// own result handling.
        /// </summary>
        private void ProcessAddressBookEntry(AddressBookEntry4 addressBookEntry, IUserStatistics statistics)
        {
            _logger.Debug("Processing Address Book Entry: {0}", addressBookEntry.DisplayName == null ? "Unknown" : addressBookEntry.DisplayName);

            // Excluded sync addresses are filtered only in system address book mode, and only for
            // internal entries (see GetExcludeFromSync).
            if (this._processSystemAddressBook && GetExcludeFromSync(addressBookEntry))
            {
                _logger.Debug("Excluding address book entry as address has been specified in excluded addresses");
                return;
            }
            var id = GetContactId(addressBookEntry);

            _logger.Info("Got contact ID of {Id}", id);
            // With no PABGuid, GUID or External GUID field, the entry's fields are logged and
            // nothing is recorded for it.
            if (id == null)
            {
                GroupWiseItemExporter.PrintFields(addressBookEntry.Fields);
                _logger.Warn("Unable to obtain unique ID, cannot process entry");
                return;
            }
            var result = new ItemResultExport(_configuration, this._userId) { Id = id, Details = $"Title: {addressBookEntry.DisplayName}", UserId = this._userId };

            if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternal || addressBookEntry.ObjType == AddressTypeConstants.AddressExternal)
            {
                // History is ignored in system mode so that entries migrated before are exported
                // again. That keeps them in _exportedContactIds for
                // MarkSystemAddressBookOperations.
                if (!this._processSystemAddressBook && MigrationHistoryManager.HadHistoryResult(this._configuration, this._userId, id))
                {
                    _logger.Debug("Item with id '{Id}' has already been migrated, skipping", id);
                    ItemResult.SaveAlreadyMigratedResult(this._configuration, statistics, id, this._userId, MessageType.Contact, true, true, "Already Migrated");
                    return;
                }
                // A duplicate ID returns before any result is saved, so a contact reached through
                // two address books is counted once.
                if (!this._exportedContactIds.Add(id))
                {
                    return;
                }
                result.DetailedType = MessageType.Contact.ToString();
            }
            else if (addressBookEntry.ObjType == AddressTypeConstants.AddressGroupWise)
            {
                if (!this._processSystemAddressBook && MigrationHistoryManager.HadHistoryResult(this._configuration, this._userId, id))
                {
                    _logger.Debug("Item with id '{Id}' has already been migrated, skipping", id);
                    ItemResult.SaveAlreadyMigratedResult(this._configuration, statistics, id, this._userId, MessageType.Group, true, true, "Already Migrated");
                    return;
                }
                if (!this._exportedGroupIds.Add(id))
                {
                    return;
                }
                result.DetailedType = MessageType.Group.ToString();
            }

            try
            {
                if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternal || addressBookEntry.ObjType == AddressTypeConstants.AddressExternal)
                {
                    var save = true;

                    // For an existing contact, save stays true: the result is saved as
                    // RESULT_SUCCESS_EXISTS and still counted as a success. If ProcessContact
                    // returns false (excluded frequent contact, invalid or duplicate address), no
                    // result or statistic is written.
                    if (!ContactExists(addressBookEntry))
                    {
                        save = this.ProcessContact(addressBookEntry, InternalContact.ContactType.Main, statistics);
                    }
                    else
                    {
                        result.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                        result.Reason = "Contact already exists";
                    }

                    if (save)
                    {
                        result.Save(true);
                        ++statistics.ContactExportSuccess;
                    }
                }
                else if (addressBookEntry.ObjType == AddressTypeConstants.AddressGroupWise)
                {
                    var save = true;

                    if (!GroupExists(addressBookEntry))
                    {
                        save = this.ProcessContactGroup(addressBookEntry, InternalContact.ContactType.Main, statistics);
                    }
                    else
                    {
                        result.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                        result.Reason = "Group already exists";
                    }

                    // In system mode neither the group result nor the group success count is
                    // written, though the group's members are still processed.
                    if (!this._processSystemAddressBook && save)
                    {
                        result.Save(true);
                        ++statistics.GroupExportSuccess;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are counted by entry type, and group failures only outside system mode.
                // The failure result is saved in every case.
                if (addressBookEntry.ObjType == AddressTypeConstants.AddressInternal || addressBookEntry.ObjType == AddressTypeConstants.AddressExternal)
                {
                    ++statistics.ContactExportFailure;
                }
                else if (!this._processSystemAddressBook && addressBookEntry.ObjType == AddressTypeConstants.AddressGroupWise)
                {
                    ++statistics.GroupExportFailure;
                }

                result.Code = ItemResult.RESULT_FAILURE;
                result.Reason = ex.Message;
                // For anything but a NullReferenceException, the account's last error code, if
                // non-empty, is added to the reason. Example: reason "X" and code "E1" give "X
                // Code: E1".
                if (!(ex is NullReferenceException))
                {
                    var code = this.GetLastError();
                    if (!String.IsNullOrEmpty(code))
                    {
                        result.Reason += " Code: " + code;
                    }
                }
                result.Save(true);
                _logger.Warn(ex, "Message ID: {Id}. Exception processing contact or group, will be skipped", id);
            }
        }

        /// <summary>
        /// Explicit export of a group member that could not be resolved, called from
        /// GetGroupMemberContactId. Only internal members are exported. For other types the method
        /// returns without saving a result.
        /// </summary>
        private void ProcessAddressBookEntry(GroupMember groupMember, IUserStatistics statistics)
        {
            _logger.Debug("Processing GroupMember Entry: {0}", groupMember.DisplayName == null ? "Unknown" : groupMember.DisplayName);

            if (this._processSystemAddressBook && GetExcludeFromSync(groupMember))
            {
                _logger.Debug("Excluding address book entry as address has been specified in excluded addresses");
                return;
            }

            var id = this.GetContactId(groupMember);
            if (id == null)
            {
                GroupWiseItemExporter.PrintFields(groupMember.Fields);
                _logger.Warn("Unable to obtain unique ID, cannot process entry");
                return;
            }
            // Unlike the entry overload, this history check applies in system mode too. It is
            // recorded as a contact.
            if (MigrationHistoryManager.HadHistoryResult(this._configuration, this._userId, id))
            {
                _logger.Debug("Item with id '{Id}' has already been migrated, skipping", id);
                ItemResult.SaveAlreadyMigratedResult(this._configuration, statistics, id, this._userId, MessageType.Contact, true, true, "Already Migrated");
                return;
            }
            var result = new ItemResultExport(_configuration, this._userId) { Id = id, UserId = this._userId, Details = $"Title: {groupMember.DisplayName}" };

            // Adding to the shared set here lets the follow-up lookup in GetGroupMemberContactId
            // find the member by ID.
            if (groupMember.ObjType == AddressTypeConstants.AddressInternal)
            {
                if (!this._exportedContactIds.Add(id))
                {
                    return;
                }
                result.DetailedType = MessageType.Contact.ToString();
            }

            try
            {
                if (groupMember.ObjType == AddressTypeConstants.AddressInternal)
                {
                    var save = true;

                    if (!ContactExists(groupMember))
                    {
                        save = this.ProcessContact(groupMember, InternalContact.ContactType.Main, statistics);
                    }
                    else
                    {
                        result.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                        result.Reason = "Contact already exists";
                    }

                    if (save)
                    {
                        result.Save(true);
                        ++statistics.ContactExportSuccess;
                    }
                }
            }
            catch (Exception ex)
            {
                if (groupMember.ObjType == AddressTypeConstants.AddressInternal)
                {
                    ++statistics.ContactExportFailure;
                }

                result.Code = ItemResult.RESULT_FAILURE;
                result.Reason = ex.Message;
                if (!(ex is NullReferenceException))
                {
                    var code = this.GetLastError();
                    if (!String.IsNullOrEmpty(code))
                    {
                        result.Reason += " Code: " + code;
                    }
                }
                result.Save(true);
                _logger.Warn(ex, "Message ID: {Id}. Exception processing GroupMember, will be skipped", id);
            }
        }

        /// <summary>
        /// Returns false when the address matches an excluded frequent-contact entry, and only for
        /// the primary book. Null or empty addresses are always allowed.
        /// </summary>
        private bool CanMigrateFrequentContact(string address)
        {
            if (String.IsNullOrEmpty(address))
            {
                return true;
            }

            if (this._addressBook.Subtype == AddressBookSubtypeConstants.AddressBookSubtypePrimary)
            {
                foreach (var excludedAddress in _configuration.ExcludedFrequentContactAddresses)
                {
                    // check if it is a wildcard
                    if (excludedAddress.StartsWith("*"))
                    {
                        // An entry starting with "*" matches by case-insensitive suffix. Example:
                        // "*@b" excludes "a@B". A bare "*" leaves an empty suffix, which every
                        // address ends with.
                        if (address.EndsWith(excludedAddress.Substring(1), StringComparison.InvariantCultureIgnoreCase))
                        {
                            _logger.Debug("Frequent contact '{Address}' matches wildcard exclusion of '{ExcludedAddress}', skipping", address, excludedAddress);
                            return false;
                        }
                    }
                    else if (excludedAddress.Equals(address, StringComparison.InvariantCultureIgnoreCase))
                    {
                        _logger.Debug("Frequent contact '{Address}' matches excluded address, skipping", address);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only internal entries with an email address can be excluded. The address is lowercased
        /// invariantly before the ExcludedSyncAddresses lookup.
        /// </summary>
        private bool GetExcludeFromSync(AddressBookEntry4 addressBookEntry)
        {
            if (addressBookEntry.ObjType != AddressTypeConstants.AddressInternal)
            {
                return false;
            }

            var emailAddress = addressBookEntry.EmailAddress;
            if (emailAddress == null)
            {
                return false;
            }
            emailAddress = emailAddress.ToLowerInvariant();

            if (_configuration.ExcludedSyncAddresses.Contains(emailAddress)) return true;

            return false;
        }

        private bool GetExcludeFromSync(GroupMember addressBookEntry)
        {
            if (addressBookEntry.ObjType != AddressTypeConstants.AddressInternal)
            {
                return false;
            }
            var emailAddress = addressBookEntry.EmailAddress;
            if (emailAddress == null)
            {
                return false;
            }
            emailAddress = emailAddress.ToLowerInvariant();

            if (_configuration.ExcludedSyncAddresses.Contains(emailAddress)) return true;

            return false;
        }

        /// <summary>
        /// Tries PABGuid, then GUID, then External GUID, and returns the first that can be read. A
        /// missing field or a null value (ToString throws) moves on to the next. Null comes back
        /// only when all three fail.
        /// </summary>
        private string GetContactId(AddressBookEntry4 addressBookEntry)
        {
            Field field = null;
            try
            {
                field = addressBookEntry.Fields.Item("PABGuid", FieldTypeConstants.FieldTypeString);
                // The PABGuid value is Base64-encoded, while GUID and External GUID are used as
                // they are. Outside system mode the user ID is appended. Example: PABGuid "abc"
                // for user "u1" gives "YWJju1".
                return GetAddressBookEntryId(field.Value) + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Debug("Unable to get PABGuid (string) for contact. {ExMessage}", ex.Message);
            }
            finally
            {
                // The finally runs after the return value is built, so the field is released on
                // success as well as on failure.
                ComObjectReleaseUtil.Release(ref field);
            }

            try
            {
                field = addressBookEntry.Fields.Item("GUID", FieldTypeConstants.FieldTypeString);
                return field.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Debug("Unable to get GUID (string) for contact. {ExMessage}", ex.Message);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref field);
            }

            try
            {
                field = addressBookEntry.Fields.Item("External GUID", FieldTypeConstants.FieldTypeString);
                return field.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Debug("Unable to get External GUID (string) for contact. {ExMessage}", ex.Message);
                _logger.Debug("Unable to get ID for contact, PABGuid, GUID or External GUID fields do not exist");
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref field);
            }

            return null;
        }

        /// <summary>
        /// The same three-field lookup as the entry overload, but read from a group member's
        /// fields. Failures of the first two fields are not logged.
        /// </summary>
        private string GetContactId(GroupMember groupMember)
        {
            Field field = null;

            try
            {
                field = groupMember.Fields.Item("PABGuid", FieldTypeConstants.FieldTypeString);
                return GetAddressBookEntryId(field.Value) + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception) { }
            finally
            {
                ComObjectReleaseUtil.Release(ref field);
            }

            try
            {
                field = groupMember.Fields.Item("GUID", FieldTypeConstants.FieldTypeString);
                return field.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception) { }
            finally
            {
                ComObjectReleaseUtil.Release(ref field);
            }

            try
            {
                field = groupMember.Fields.Item("External GUID", FieldTypeConstants.FieldTypeString);
                return field.Value.ToString() + (!_processSystemAddressBook ? _userId : string.Empty);
            }
            catch (Exception)
            {
                _logger.Debug("Unable to get ID for contact, PABGuid, GUID or External GUID fields do not exist");
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref field);
            }

            return null;
        }

        /// <summary>
        /// A member group's ID is its computed contact-style ID. Nothing checks that the group was
        /// exported.
        /// </summary>
        private string GetGroupMemberGroupId(GroupMember groupMember)
        {
            return this.GetContactId(groupMember);
        }

        private string GetGroupMemberContactId(GroupMember groupMember, IUserStatistics statistics)
        {
            return GetGroupMemberContactId(groupMember, statistics, false);
        }

        /// <summary>
        /// Resolution order: the computed ID, if it is in this run's exported set and cached; then
        /// a cached contact with the member's lowercased, trimmed email; then, with
        /// ExportAllGroupMembers, a one-time explicit export followed by a repeat lookup.
        /// </summary>
        private string GetGroupMemberContactId(GroupMember groupMember, IUserStatistics statistics, bool extraExportMade)
        {
            if (extraExportMade)
            {
                _logger.Debug("Calling LocateFromEmailAddress following explicit GroupMember export");
            }
            else
            {
                _logger.Debug("Calling LocateFromEmailAddress");
            }

            // Get ID
            var id = this.GetContactId(groupMember);
            // An ID in the set alone is not enough, since a frequent-contact exclusion removes IDs
            // and ProcessContact may return false. The contact must also exist in the cache.
            if (id != null)
            {
                _logger.Debug("GroupMember contact ID is {GetContactId(groupMember)}", GetContactId(groupMember));
                // If it was processed in this run, it should have been exported
                if (this._exportedContactIds.Contains(id) && ContactExists(groupMember))
                {
                    _logger.Debug("Found GroupMember from exported contacts, with ID: {Id}", id);
                    return id;
                }
            }

            // Not found by id, check email address
            if (groupMember.EmailAddress != null)
            {
                _logger.Debug("GroupMember not found from ID, try email address");
                var contact = new InternalContact(this._configuration, this._userId);
                // The search runs under this user, so contacts exported by other users are not
                // matched.
                var contactId = contact.LocateFromEmailAddress(this._userId, groupMember.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim());
                if (contactId != null)
                {
                    _logger.Debug("GroupMember found by email address: {GroupMemberEmailAddress}", groupMember.EmailAddress);
                    return contactId;
                }
            }

            // Not found, check if should explicitly export (and not recursion loop)
            if (this._configuration.ExportAllGroupMembers && id != null && !extraExportMade)
            {
                _logger.Debug("GroupMember not found from currently exported users, explicitly export this member");
                // The repeat call passes true, so at most one explicit export is attempted per
                // member and the recursion goes only one level deep.
                this.ProcessAddressBookEntry(groupMember, statistics);

                // Now check again, but leave flag set to true to stop recursion
                return GetGroupMemberContactId(groupMember, statistics, true);
            }

            _logger.Debug("GroupMember cannot be found by any means");
            return null;
        }

        /// <summary>
        /// Looks up a cached contact by the ID GetContactId computes. A null ID is passed to Exists
        /// as it is.
        /// </summary>
        private bool ContactExists(AddressBookEntry4 addressBookEntry)
        {
            var contact = new InternalContact(this._configuration, this._userId);

            contact.Id = this.GetContactId(addressBookEntry);

            return contact.Exists();
        }

        private bool ContactExists(GroupMember addressBookEntry)
        {
            var contact = new InternalContact(this._configuration, this._userId);

            contact.Id = this.GetContactId(addressBookEntry);

            return contact.Exists();
        }

        private bool ProcessContact(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, IUserStatistics statistics)
        {
            return ProcessContact(addressBookEntry, contactType, statistics, 0);
        }

        /// <summary>
        /// Builds an InternalContact from the entry and saves it, then adds it to the address-book
        /// group if that is configured. Any exception retries the whole build with retryCount + 1.
        /// Attempts 0 through 5 run, so the sixth failure is rethrown to ProcessAddressBookEntry.
        /// </summary>
        private bool ProcessContact(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, IUserStatistics statistics, int retryCount)
        {
            try
            {
                _logger.Debug("Processing contact: {0}", addressBookEntry.DisplayName == null ? "Unknown" : addressBookEntry.DisplayName);

                var contact = new InternalContact(this._configuration, this._userId);
                contact.UserId = this._userId;

                contact.Id = this.GetContactId(addressBookEntry);
                _logger.Debug("Contact ID is {ContactId}", contact.Id);

                // Lowercased and trimmed before the frequent-contact check. Example: " A@B "
                // becomes "a@b".
                if (!String.IsNullOrEmpty(addressBookEntry.EmailAddress))
                {
                    contact.EmailAddress = addressBookEntry.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim();
                }
                if (!CanMigrateFrequentContact(contact.EmailAddress))
                {
                    // The ID is taken back out of the shared set, so group-member lookup and sync
                    // marking do not treat the excluded contact as exported.
                    this._exportedContactIds.Remove(contact.Id);
                    return false;
                }
                contact.Type = (int)contactType;
                contact.AddressBook = this._addressBookName;
                contact.DisplayName = addressBookEntry.DisplayName;
                // If the display name is empty it falls back to the email address, when there is
                // one.
                if (String.IsNullOrEmpty(contact.DisplayName) && !String.IsNullOrEmpty(contact.EmailAddress))
                {
                    contact.DisplayName = contact.EmailAddress;
                }
                // AddFields releases the Fields object it receives, so it is read once here and
                // not reused afterwards.
                this.AddUserFields(addressBookEntry, contact);
                // Normal books take all IM and email addresses. The guest global book takes one
                // address and rejects the contact if another contact already has that address.
                if (!this._isSystemAddressBook)
                {
                    this.AddIMAddresses(addressBookEntry, contact);
                    if (!this.AddEmailAddresses(addressBookEntry, contact))
                    {
                        _logger.Debug("Contact with email address already exists, skipping");
                        return false;
                    }
                }
                else
                {
                    if (!this.AddSingleAddress(addressBookEntry, contact))
                    {
                        _logger.Debug("Contact with email address already exists, skipping");
                        return false;
                    }
                }

                // Saved before group membership is added, so the contact record exists when
                // AddAddressBookGroupMember refers to its ID.
                contact.Save();
                if (_configuration.CreateAddressBookGroups)
                {
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, this._addressBookGroup, contact.Id, _userId);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    throw;
                }
                _logger.Warn(ex, "Exception processing contact, will retry");
                return ProcessContact(addressBookEntry, contactType, statistics, retryCount + 1);
            }
        }

        /// <summary>
        /// Group-member version of ProcessContact, with the same six-attempt retry. It takes only
        /// the member's single address and never checks frequent-contact exclusions.
        /// </summary>
        private bool ProcessContact(GroupMember groupMember, InternalContact.ContactType contactType, IUserStatistics statistics, int retryCount)
        {
            try
            {
                _logger.Debug("Processing contact: {0}", groupMember.DisplayName == null ? "Unknown" : groupMember.DisplayName);

                var contact = new InternalContact(this._configuration, this._userId);
                contact.UserId = this._userId;

                contact.Id = this.GetContactId(groupMember);
                _logger.Debug("GroupMember contact ID is {ContactId}", contact.Id);

                contact.Type = (int)contactType;
                if (!String.IsNullOrEmpty(groupMember.EmailAddress))
                {
                    contact.EmailAddress = groupMember.EmailAddress.ToLower(CultureInfo.InvariantCulture).Trim();
                }
                contact.DisplayName = groupMember.DisplayName;
                if (String.IsNullOrEmpty(contact.DisplayName) && !String.IsNullOrEmpty(contact.EmailAddress))
                {
                    contact.DisplayName = contact.EmailAddress;
                }
                contact.AddressBook = this._addressBookName;
                this.AddUserFields(groupMember, contact);
                if (!this.AddSingleAddress(groupMember, contact))
                {
                    _logger.Debug("Contact with email address already exists, skipping");
                    return false;
                }

                contact.Save();
                if (_configuration.CreateAddressBookGroups)
                {
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, this._addressBookGroup, contact.Id, _userId);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (retryCount > 4)
                {
                    throw;
                }
                _logger.Warn(ex, "Exception processing contact, will retry");
                return ProcessContact(groupMember, contactType, statistics, retryCount + 1);
            }
        }

        private bool ProcessContact(GroupMember groupMember, InternalContact.ContactType contactType, IUserStatistics statistics)
        {
            return ProcessContact(groupMember, contactType, statistics, 0);
        }

        /// <summary>
        /// Adds one entry per IM address: the address, a colon, and the type name with its first 16
        /// characters removed. The collection and each item are released in finally blocks.
        /// </summary>
        private void AddIMAddresses(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding IM Addresses");

            IMAddresses iMAddresses = null;
            try
            {
                iMAddresses = addressBookEntry.IMAddresses;
                for (var i = 1; i < iMAddresses.Count + 1; i++)
                {
                    IMAddress iMAddress = null;
                    try
                    {
                        iMAddress = iMAddresses.Item(i);
                        var address = iMAddress.InstantMessagingAddress + ":" + iMAddress.InstantMessagingAddressType.ToString().Substring(16);
                        contact.ImAddresses.Add(address);
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref iMAddress);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref iMAddresses);
            }
        }

        private bool AddSingleAddress(GroupMember addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Single Email Address (GroupMember)");
            return AddAddress(addressBookEntry.EmailAddress, contact);
        }

        private bool AddSingleAddress(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Single Email Address (AddressBookEntry)");
            return AddAddress(addressBookEntry.EmailAddress, contact);
        }

        /// <summary>
        /// Returns false for an invalid address as well as for a duplicate in the guest global
        /// book, and callers skip the contact either way. Valid addresses are stored lowercased
        /// with a ":True" suffix and passed with the flag true.
        /// </summary>
        private bool AddAddress(string address, InternalContact contact)
        {
            if (StringUtil.IsValidEmail(address))
            {
                // The duplicate check applies only to the guest global book. CheckContactAdded
                // also records the address, so later contacts with it are rejected.
                if (this._isSystemAddressBook && !this.CheckContactAdded(address))
                {
                    return false;
                }

                contact.AddEmailAddress(address.ToLower(CultureInfo.InvariantCulture) + ":True", true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds every valid address, lowercased, followed by a colon and its DefaultAddress value,
        /// and passes that value as the flag. Invalid addresses are skipped without failing the
        /// contact.
        /// </summary>
        private bool AddEmailAddresses(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            _logger.Debug("Adding Email Addresses");
            var result = true;

            EMailAddresses emailAddresses = null;
            try
            {
                emailAddresses = addressBookEntry.EMailAddresses;
                for (var i = 1; i < emailAddresses.Count + 1; i++)
                {
                    EmailAddress emailAddress = null;
                    try
                    {
                        emailAddress = emailAddresses.Item(i);
                        if (StringUtil.IsValidEmail(emailAddress.MailAddress))
                        {
                            contact.AddEmailAddress(emailAddress.MailAddress.ToLower(CultureInfo.InvariantCulture) + ":" + emailAddress.DefaultAddress, emailAddress.DefaultAddress);
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref emailAddress);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref emailAddresses);
            }

            return result;
        }

        /// <summary>
        /// Compares trimmed, lowercased forms, so " A@B" and "a@b" count as the same. The first
        /// caller wins and later callers get false.
        /// </summary>
        private bool CheckContactAdded(string address)
        {
            if (this._emailAddresses.Contains(address.Trim().ToLower(CultureInfo.InvariantCulture)))
            {
                _logger.Warn("Another contact exists with the email address {Address}, contact will be skipped", address);
                return false;
            }
            this._emailAddresses.Add(address.Trim().ToLower(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Sets the home address parts and returns them joined in street, city, state, ZIP, country
        /// order. Only the Finnish preference uses localized field names; every other language
        /// reads the English ones.
        /// </summary>
        private string GetHomeAddress(Interop.GroupwareTypeLibrary.Fields fields, InternalContact contact)
        {
            _logger.Debug("Adding Home Address");

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
            {
                contact.HomeAddressStreet = GroupWiseItemExporter.GetFieldValue("Osoite (koti)", fields);
                contact.HomeAddressCity = GroupWiseItemExporter.GetFieldValue("Kaupunki (koti)", fields);
                contact.HomeAddressState = GroupWiseItemExporter.GetFieldValue("Osavaltio (koti)", fields);
                contact.HomeAddressCountry = GroupWiseItemExporter.GetFieldValue("Maa (koti)", fields);
                contact.HomeAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postinumero (koti)", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
                {
                    "Osoite (koti)",
                    "Kaupunki (koti)",
                    "Osavaltio (koti)",
                    "Postinumero (koti)",
                    "Maa (koti)"
                }, fields);
            }

            contact.HomeAddressStreet = GroupWiseItemExporter.GetFieldValue("Home Address", fields);
            contact.HomeAddressCity = GroupWiseItemExporter.GetFieldValue("Home City", fields);
            contact.HomeAddressState = GroupWiseItemExporter.GetFieldValue("Home State", fields);
            contact.HomeAddressCountry = GroupWiseItemExporter.GetFieldValue("Home Country", fields);
            contact.HomeAddressPostCode = GroupWiseItemExporter.GetFieldValue("Home ZIP", fields);
            return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
            {
                "Home Address",
                "Home City",
                "Home State",
                "Home ZIP",
                "Home Country"
            }, fields);
        }

        /// <summary>
        /// Chooses field names by language preference, falling back to the English names. For
        /// English_LDAP it only returns the joined value from the listed attributes and leaves the
        /// separate work-address parts unset.
        /// </summary>
        private string GetWorkAddress(Interop.GroupwareTypeLibrary.Fields fields, InternalContact contact)
        {
            _logger.Debug("Adding Work Address");

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Address", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("City", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("State", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Country", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("ZIP Code", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
                {
                    "Address",
                    "City",
                    "State",
                    "ZIP Code",
                    "Country"
                }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.German)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Adresse", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("Ort", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("Bundesland", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Land", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postleitzahl", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
                {
                    "Adresse",
                    "Ort",
                    "Bundesland",
                    "Postleitzahl",
                    "Land"
                }, fields);
            }

            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Swedish)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Adress", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("Stad", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("Poststopp", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Land", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postnummer", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
                {
                    "Adress",
                    "Stad",
                    "Poststopp",
                    "Postnummer",
                    "Land"
                }, fields);
            }
            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
            {
                contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Osoite", fields);
                contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("Postitoimipaikka", fields);
                contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("Osavaltio", fields);
                contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Maa", fields);
                contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("Postinumero", fields);
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
                {
                    "Osoite",
                    "Postitoimipaikka",
                    "Osavaltio",
                    "Postinumero",
                    "Maa"
                }, fields);
            }
            if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English_LDAP)
            {
                return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
                {
                    "siteLocation",
                    "street",
                    "Street",
                    "city",
                    "postalCode",
                    "Postal (Zip) Code",
                    "st",
                    "State or Province",
                    "co"
                }, fields);
            }

            // Reached for preferences without their own branch. It uses the same names as the
            // English branch.
            contact.WorkAddressStreet = GroupWiseItemExporter.GetFieldValue("Address", fields);
            contact.WorkAddressCity = GroupWiseItemExporter.GetFieldValue("City", fields);
            contact.WorkAddressState = GroupWiseItemExporter.GetFieldValue("State", fields);
            contact.WorkAddressCountry = GroupWiseItemExporter.GetFieldValue("Country", fields);
            contact.WorkAddressPostCode = GroupWiseItemExporter.GetFieldValue("ZIP Code", fields);
            return GroupWiseItemExporter.GetConcatenatedFieldValues(new[]
            {
                "Address",
                "City",
                "State",
                "ZIP Code",
                "Country"
            }, fields);
        }

        private void AddUserFields(AddressBookEntry4 addressBookEntry, InternalContact contact)
        {
            AddFields(contact, addressBookEntry.Fields);
        }

        private void AddUserFields(GroupMember groupMember, InternalContact contact)
        {
            AddFields(contact, groupMember.Fields);
        }

        /// <summary>
        /// Maps GroupWise fields onto the contact by language preference, using a second field name
        /// when the first is empty. Preferences with no branch get only the addresses and the
        /// address-book line in Comments. The Fields object is released in the finally, so callers
        /// must not use it after this call.
        /// </summary>
        private void AddFields(InternalContact contact, Interop.GroupwareTypeLibrary.Fields fields)
        {
            _logger.Debug("Adding User Fields");

            try
            {
                if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Office Phone Number", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Phone Number", fields);
                    }
                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Home Phone Number", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organization", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Title", fields);
                    contact.Department = GroupWiseItemExporter.GetFieldValue("Department", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Cellular Phone Number", fields);
                    if (String.IsNullOrEmpty(contact.MobilePhoneNumber))
                    {
                        contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobile Phone", fields);
                    }
                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Pager Number", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Office Fax Number", fields);
                    if (String.IsNullOrEmpty(contact.FaxNumber))
                    {
                        contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Fax Number", fields);
                    }
                    contact.HomeFaxNumber = GroupWiseItemExporter.GetFieldValue("Home Fax Number", fields);
                    contact.OtherPhoneNumber = GroupWiseItemExporter.GetFieldValue("Other Phone Number", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Personal Web Site", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Office Web Site", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");
                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Prefix", fields);
                    contact.Postfix = GroupWiseItemExporter.GetFieldValue("Generation", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Last Name", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("First Name", fields);
                    contact.MiddleName = GroupWiseItemExporter.GetFieldValue("Middle Name", fields);
                    contact.Manager = GroupWiseItemExporter.GetFieldValue("Manager", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Mailstop", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Profession", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Swedish)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer till kontoret", fields);
                    }
                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer hem", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Företag", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Befattning", fields);
                    contact.Department = GroupWiseItemExporter.GetFieldValue("Avdelning", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobiltelefon", fields);
                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer till sökare", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Faxnummer", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Webbplats", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Webbplats (kontor)", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Födelsedag", fields), "sv-SE");
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Födelsedag", fields), "sv-SE");
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Efternamn", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("Förnamn", fields);
                    contact.MiddleName = GroupWiseItemExporter.GetFieldValue("Mellannamn", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Poststopp", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Befattning", fields);
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.German)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer (Büro)", fields);
                    }
                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Telefonnummer (Privat)", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Kommentar", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organisation", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Titel", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobiltelefonnummer", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Faxnummer", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Persönliche Website", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Geschäftliche Website", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Geburtstag", fields), "de-DE");
                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Präfix", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Nachname", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("Vorname", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Geburtstag", fields), "de-DE");
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.Finnish)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Työpuhelin", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Puhelinnumero", fields);
                    }
                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Kotipuhelinnumero", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organisaatio", fields);
                    contact.Title = GroupWiseItemExporter.GetFieldValue("Nimike", fields);
                    contact.Department = GroupWiseItemExporter.GetFieldValue("Osasto", fields);
                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Matkapuhelin", fields);
                    if (String.IsNullOrEmpty(contact.MobilePhoneNumber))
                    {
                        contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobile Phone", fields);
                    }
                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Hakulaitteen numero", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Toimiston faksinumero", fields);
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Oma web-sivusto", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Työpaikan web-sivusto", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Syntymäpäivä", fields), "fi-FI");
                    contact.Anniversary = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Hääpäivä", fields), "fi-FI");
                    contact.Assistant = GroupWiseItemExporter.GetFieldValue("Avustaja", fields);
                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Etuliite", fields);
                    contact.Postfix = GroupWiseItemExporter.GetFieldValue("Sukupolvi", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Sukunimi", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("Etunimi", fields);
                    contact.Manager = GroupWiseItemExporter.GetFieldValue("Hallintaohjelma", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Sijainti", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Ammatti", fields);
                }
                else if (_configuration.GroupWiseFieldsLanguagePreference == LanguagePreference.English_LDAP)
                {
                    contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("telephoneNumber", fields);
                    if (String.IsNullOrEmpty(contact.OfficePhoneNumber))
                    {
                        contact.OfficePhoneNumber = GroupWiseItemExporter.GetFieldValue("Office Phone Number", fields);
                    }

                    contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("mobile", fields);
                    if (String.IsNullOrEmpty(contact.MobilePhoneNumber))
                    {
                        contact.MobilePhoneNumber = GroupWiseItemExporter.GetFieldValue("Mobile Phone", fields);
                    }

                    contact.HomePhoneNumber = GroupWiseItemExporter.GetFieldValue("Home Phone Number", fields);
                    contact.Comments = GroupWiseItemExporter.GetFieldValue("Comments", fields);
                    // In the LDAP mapping, costCenterDescription and costCenter are added to
                    // Comments as labelled lines. Example: Comments "x" and description "H" give
                    // "x", a new line, then "Hotel Name: H".
                    var hotelName = GroupWiseItemExporter.GetFieldValue("costCenterDescription", fields);
                    if (!string.IsNullOrEmpty(hotelName))
                    {
                        if (!string.IsNullOrEmpty(contact.Comments))
                        {
                            contact.Comments += Environment.NewLine;
                        }

                        contact.Comments += "Hotel Name: " + hotelName;
                    }

                    var hotelCode = GroupWiseItemExporter.GetFieldValue("costCenter", fields);
                    if (!string.IsNullOrEmpty(hotelCode))
                    {
                        if (!string.IsNullOrEmpty(contact.Comments))
                        {
                            contact.Comments += Environment.NewLine;
                        }

                        contact.Comments += "Hotel Code: " + hotelCode;
                    }
                    contact.Organisation = GroupWiseItemExporter.GetFieldValue("company", fields);
                    if (String.IsNullOrEmpty(contact.Organisation))
                    {
                        contact.Organisation = GroupWiseItemExporter.GetFieldValue("Organization", fields);
                    }
                    contact.Title = GroupWiseItemExporter.GetFieldValue("title", fields);
                    if (String.IsNullOrEmpty(contact.Title))
                    {
                        contact.Title = GroupWiseItemExporter.GetFieldValue("Title", fields);
                    }
                    contact.Department = GroupWiseItemExporter.GetFieldValue("OU", fields);
                    if (String.IsNullOrEmpty(contact.Department))
                    {
                        contact.Department = GroupWiseItemExporter.GetFieldValue("Department", fields);
                    }
                    contact.PagerNumber = GroupWiseItemExporter.GetFieldValue("Pager Number", fields);
                    contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("facsimileTelephoneNumber", fields);
                    if (String.IsNullOrEmpty(contact.FaxNumber))
                    {
                        contact.FaxNumber = GroupWiseItemExporter.GetFieldValue("Fax Number", fields);
                    }
                    contact.PersonalWebSite = GroupWiseItemExporter.GetFieldValue("Personal Web Site", fields);
                    contact.WorkWebSite = GroupWiseItemExporter.GetFieldValue("Office Web Site", fields);
                    contact.TextBirthDay = GetGoogleBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");
                    contact.VoipNumber = GroupWiseItemExporter.GetFieldValue("weltavikSkypeID", fields);
                    contact.RawBirthday = GetRawBirthday(GroupWiseItemExporter.GetFieldValue("Birthday", fields), "en-US");
                    contact.Prefix = GroupWiseItemExporter.GetFieldValue("Prefix", fields);
                    contact.Postfix = GroupWiseItemExporter.GetFieldValue("Generation", fields);
                    contact.SurName = GroupWiseItemExporter.GetFieldValue("Last Name", fields);
                    contact.ForeName = GroupWiseItemExporter.GetFieldValue("First Name", fields);
                    contact.MiddleName = GroupWiseItemExporter.GetFieldValue("Middle Name", fields);
                    contact.Manager = GroupWiseItemExporter.GetFieldValue("Manager", fields);
                    contact.Location = GroupWiseItemExporter.GetFieldValue("Mailstop", fields);
                    contact.Profession = GroupWiseItemExporter.GetFieldValue("Profession", fields);
                }
                // Both address helpers also set the separate street, city, state, country and
                // postcode properties, except for the English_LDAP work address.
                contact.HomeAddress = this.GetHomeAddress(fields, contact);
                contact.WorkAddress = this.GetWorkAddress(fields, contact);

                // A new line is added only when Comments already has text. The book's own name
                // then follows, even for the primary book, whose AddressBook is the token.
                if (!string.IsNullOrEmpty(contact.Comments))
                {
                    contact.Comments += Environment.NewLine;
                }

                contact.Comments += $"Address Book: {this._addressBook.Name}";
                contact.AddressBook = this._addressBookName;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref fields);
            }
        }

        /// <summary>
        /// Parses the date with the given culture's rules. Empty input or a parse failure returns
        /// DateTimeUtility.EpochTime instead of throwing. Example: "3/4/1990" with en-US gives 4
        /// March 1990.
        /// </summary>
        private DateTime GetRawBirthday(string groupWiseBirthDay, string locale)
        {
            if (String.IsNullOrEmpty(groupWiseBirthDay))
            {
                return DateTimeUtility.EpochTime;
            }

            try
            {
                return DateTime.Parse(groupWiseBirthDay, new CultureInfo(locale));
            }
            catch (Exception)
            {
                return DateTimeUtility.EpochTime;
            }
        }

        /// <summary>
        /// Returns the date as yyyy-MM-dd, or an empty string for empty input, a parse failure or
        /// DateTime.MinValue. Example: "3/4/1990" with en-US gives "1990-03-04".
        /// </summary>
        private string GetGoogleBirthday(string groupWiseBirthDay, string locale)
        {
            _logger.Debug("Adding Birthday");

            if (String.IsNullOrEmpty(groupWiseBirthDay))
            {
                return String.Empty;
            }
            try
            {
                var date = DateTime.Parse(groupWiseBirthDay, new CultureInfo(locale));
                if (date == DateTime.MinValue)
                {
                    return String.Empty;
                }
                return date.ToString("yyyy-MM-dd", new CultureInfo("en-US"));
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Looks up a cached group by the ID GetContactId computes for the entry.
        /// </summary>
        private bool GroupExists(AddressBookEntry4 addressBookEntry)
        {
            var group = new InternalGroup(this._configuration, this._userId);

            group.Id = this.GetContactId(addressBookEntry);

            return group.Exists();
        }

        private bool ProcessContactGroup(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, IUserStatistics statistics)
        {
            return ProcessContactGroup(addressBookEntry, contactType, statistics, 0);
        }

        /// <summary>
        /// Saves the group, outside system mode, then processes each member in order. An exception
        /// from any member makes the whole group, including members already done, retry. Attempts 0
        /// through 5 run, and the sixth failure is rethrown.
        /// </summary>
        private bool ProcessContactGroup(AddressBookEntry4 addressBookEntry, InternalContact.ContactType contactType, IUserStatistics statistics, int retryCount)
        {
            GroupMembers groupMembers = null;

            try
            {
                var group = new InternalGroup(this._configuration, this._userId);
                group.UserId = this._userId;

                group.Id = this.GetContactId(addressBookEntry);

                group.Name = addressBookEntry.DisplayName;
                group.AddressBook = this._addressBookName;

                // In system mode the group is built only so its ID and name can be passed to
                // ProcessGroupMember, which then saves nothing.
                if (!_processSystemAddressBook)
                {
                    group.Save();
                }
                groupMembers = addressBookEntry.Members;

                // Members are visited by index from 1 through Count. Each is released in the inner
                // finally even when processing throws.
                for (var i = 1; i < groupMembers.Count + 1; i++)
                {
                    var groupMember = groupMembers.Item(i);
                    try
                    {
                        try
                        {
                            this.ProcessGroupMember(statistics, group, groupMember);
                        }
                        catch
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref groupMember);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The recursive retry runs inside the catch. The outer finally therefore releases
                // this attempt's members collection only after the later attempts return.
                if (retryCount > 4)
                {
                    throw;
                }
                _logger.Warn(ex, "Exception processing group, will retry");
                return ProcessContactGroup(addressBookEntry, contactType, statistics, retryCount + 1);
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref groupMembers);
            }
        }

        /// <summary>
        /// Records internal and AddressGroupWise members; other types are skipped. Internal members
        /// resolve to a contact ID, which can trigger an explicit export. Nested groups use their
        /// computed ID.
        /// </summary>
        private void ProcessGroupMember(IUserStatistics statistics, InternalGroup group, GroupMember member)
        {
            if (member.ObjType == AddressTypeConstants.AddressInternal ||
                member.ObjType == AddressTypeConstants.AddressGroupWise)
            {
                var groupMember = new InternalGroupMember(this._configuration, this._userId);
                groupMember.UserId = this._userId;
                groupMember.GroupId = group.Id;
                groupMember.GroupName = group.Name;
                if (member.ObjType == AddressTypeConstants.AddressInternal)
                {
                    groupMember.IsGroup = false;
                    groupMember.MemberId = this.GetGroupMemberContactId(member, statistics);
                }
                else
                {
                    groupMember.IsGroup = true;
                    groupMember.MemberId = this.GetGroupMemberGroupId(member);
                }
                
                // If system address book, don't save group contacts
                if (!_processSystemAddressBook && groupMember.MemberId != null)
                {
                    // A member whose contact could not be resolved has a null MemberId and is not
                    // saved, so the group is written without it.
                    groupMember.Save();
                }
            }
        }

        /// <summary>
        /// Converts a PABGuid value into an ID string by Base64-encoding the ASCII bytes of its
        /// text; characters outside ASCII are encoded as '?'. A null value gives "0".
        /// </summary>
        public string GetAddressBookEntryId(object fieldValue)
        {
            if (fieldValue == null)
            {
                return "0";
            }

            return Convert.ToBase64String(Encoding.ASCII.GetBytes(fieldValue.ToString()));
        }

        /// <summary>
        /// Gets last errorCode or returns empty string
        /// </summary>
        /// <returns></returns>
        private string GetLastError()
        {
            // Any exception while reading the account property ends up as an empty string, so the
            // caller adds no code.
            try
            {
                return this._account.get_AccountProperty(AccountPropertiesConstants.AccountPropertyLastError);
            }
            catch { }

            return String.Empty;
        }
    }
}
