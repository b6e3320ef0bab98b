/*
 * Exports one user's Google contacts and contact groups through the injected People service
 * wrapper. Each Person or ContactGroup gets an internal ID, is skipped if migration history
 * already holds it, and otherwise is created and saved unless an internal record with that ID
 * exists; either way a per-item result is written and counters on the user statistics are bumped.
 * Contacts run in parallel, so a lock-guarded set drops duplicate IDs and a second lock serialises
 * counter updates, while groups run sequentially. Contact creation is handed the shared group
 * list, which stays empty until ExportContactGroups fills it. Deprovisioning mode exports only the
 * main contacts.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.PeopleApi;
using Google.Apis.PeopleService.v1.Data;
using Google.GData.Apps;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using User = Google.Apis.Admin.Directory.directory_v1.Data.User;

/// <summary>
/// Processes Google Contacts.
/// </summary>
internal sealed class ContactsExporter
{
    #region Private Fields

    private static readonly Logger logger = LogManager.GetLogger("GoogleContactsExporter");
    /// <summary>
    /// Contact IDs already claimed by a worker in this run; every Add goes through
    /// _processedItemsSyncLock because Parallel.ForEach workers call it concurrently.
    /// </summary>
    private readonly HybridSet<string> _processedItems = new HybridSet<string>(true);
    private readonly object _processedItemsSyncLock = new object();
    /// <summary>
    /// Serialises writes to the shared IUserStatistics counters and already-migrated result saves
    /// made from parallel contact workers.
    /// </summary>
    private readonly object _lastUpdateResultLock = new object();
    /// <summary>
    /// Groups registered by ProcessGroupEntry and handed to GoogleContact.CreateContact; it is
    /// written without a lock, and only the sequential group loop writes it.
    /// </summary>
    private readonly List<GoogleGroupIdentifier> _allContactGroups = new List<GoogleGroupIdentifier>();
    /// <summary>
    /// Incremented atomically by each parallel worker that creates and saves a new contact.
    /// </summary>
    private int _machineResultsIndex = 0;
    private string _userEmail;
    private Configuration _configuration;
    private IGooglePeopleServiceWrapper _peopleService;
    /// <summary>
    /// The source address with its @ encoded, mixed into every internal contact and group ID so
    /// that IDs from different users do not collide.
    /// </summary>
    private readonly string _encodedAtSymbolEmail;

    #endregion Private Fields

    #region Public Constructors

    public ContactsExporter(Configuration configuration, UserConfiguration userConfiguration, IGooglePeopleServiceWrapper peopleService)
    {
        this._configuration = configuration;
        this._userEmail = userConfiguration.ImportName;
        var email = GoogleAddressUtil.GetEmail(userConfiguration, configuration, Direction.Source);
        _encodedAtSymbolEmail = GoogleAddressUtil.EncodeAtSymbol(email);
        this._peopleService = peopleService;
    }

    #endregion Public Constructors

    #region Public Methods

    public void VerifyConnection()
    {
        _peopleService.TestConnection();
    }

    public void ExportContacts(IUserStatistics userResult)
    {
        logger.Debug("Processing contacts");
        // Saves the address book under the main-contacts folder placeholder before any contact is
        // processed.
        ItemExporterBase.SaveAddressBook(_configuration, this._userEmail, "%%MAIN_CONTACTS_FOLDER%%");
        var contacts = _peopleService.GetContacts(true, userResult);
        var options = new ParallelOptions()
        {
            MaxDegreeOfParallelism = _configuration.GoogleExportThreadCount
        };

        // Each contact runs on a pool thread, with at most GoogleExportThreadCount running at
        // once.
        Parallel.ForEach(contacts, options, (person) => ProcessContactEntry(person, userResult));
        // In deprovisioning mode the other contacts are not exported.
        if (_configuration.IsDeprovisioningMode)
        {
            return;
        }
        var otherContacts = _peopleService.GetOtherContacts(true, true);
        Parallel.ForEach(otherContacts, options, person =>
        {
            // Any memberships an other contact had are replaced by one membership in the synthetic
            // MigratedOtherContacts group, which ExportContactGroups registers when UseMyContacts
            // is off.
            person.Memberships = new List<Membership>() {
                new Membership()
                {
                    ContactGroupMembership = new ContactGroupMembership()
                    {
                        ContactGroupResourceName = "contactGroups/MigratedOtherContacts"
                    }
                }
            };
            ProcessContactEntry(person, userResult);
        });
    }

    public void ExportContactGroups(IUserStatistics userResult)
    {
        logger.Debug("Processing groups");
        if (_configuration.IsDeprovisioningMode)
        {
            return;
        }

        // When UseMyContacts is false, the synthetic group is registered before the real ones so
        // that other contacts tagged with its resource name have a target group.
        if (!_configuration.UseMyContacts)
        {
            var tempMigrationGroup = new ContactGroup()
            {
                ResourceName = $"contactGroups/MigratedOtherContacts",
                Name = "Migrated Other Contacts"
            };

            ProcessGroupEntry(tempMigrationGroup, userResult);
        }

        var domainSharedContactGroups = _peopleService.GetContactGroups(true);
        foreach (var contactGroup in domainSharedContactGroups)
        {
            ProcessGroupEntry(contactGroup, userResult);
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Returns null when the entry or its metadata is null; ProcessContactEntry treats null as a
    /// skip.
    /// </summary>
    private string GetInternalContactId(Google.Apis.PeopleService.v1.Data.Person entry)
    {
        if (entry == null)
        {
            logger.Warn($"Unable to obtain unique ID for contact. Entry is null.");
            return null;
        }

        if (entry.Metadata == null)
        {
            logger.Warn($"Unable to obtain unique ID for contact. Entry.Metadata is null");
            return null;
        }

        return GoogleContact.CreateInternalContactId(entry, _encodedAtSymbolEmail);
    }

    private string GetInternalGroupId(ContactGroup entry)
    {
        if (entry == null)
        {
            logger.Warn($"Unable to obtain unique ID for contact group. Entry is null.");
            return null;
        }

        return GoogleContactGroup.CreateInternalGroupId(entry, _encodedAtSymbolEmail);
    }

    /// <summary>
    /// Takes a contact through ID, history check, duplicate check, existence check, then create and
    /// save, and records the result; runs concurrently, so shared state is touched only under locks
    /// or Interlocked.
    /// </summary>
    private void ProcessContactEntry(Google.Apis.PeopleService.v1.Data.Person entry, IUserStatistics userResult)
    {
        var entryId = GetInternalContactId(entry);
        // Email addresses are joined only when trace logging is on, to avoid that cost at debug
        // level.
        if (logger.IsTraceEnabled)
        {
            var emails = string.Empty;
            if (entry.EmailAddresses != null && entry.EmailAddresses.Any())
            {
                emails = string.Join(", ", entry.EmailAddresses.Select(e => e.Value));
            }
            logger.Trace(@"Processing Contact Entry : {Id} ({Emails})", entryId, emails);
        }
        else
        {
            logger.Debug(@"Processing Contact Entry : {Id}", entryId);
        }

        if (entryId == null)
        {
            logger.Warn($"Unable to get contact id");
            return;
        }

        // History is checked before the duplicate set, so a contact delivered twice that is
        // already in history gets an already-migrated result each time.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this._configuration, this._userEmail, entryId))
        {
            logger.Debug(@"Item with id '{Id}' has already been migrated, skipping", entryId);
            lock (this._lastUpdateResultLock)
            {
                ItemResult.SaveAlreadyMigratedResult(this._configuration, userResult, entryId, this._userEmail, MessageType.Contact, true, true, "Already Migrated");
            }
            return;
        }

        var result = new ItemResultExport(this._configuration, this._userEmail);
        result.Id = entryId;
        result.UserId = this._userEmail;
        result.DetailedType = MessageType.Contact.ToString();
        // Check if contact has been processed already
        lock (this._processedItemsSyncLock)
        {
            // Add returns false when another worker already claimed this ID; that duplicate leaves
            // with no result and no counter change.
            if (!this._processedItems.Add(entryId))
            {
                return;
            }
        }

        var success = true;
        try
        {
            // An existing internal record is counted as a success and tagged RESULT_SUCCESS_EXISTS
            // instead of being saved again.
            if (!ContactExists(entry, this._userEmail))
            {
                var contact = GoogleContact.CreateContact(this._configuration, entry, this._userEmail, _allContactGroups, _encodedAtSymbolEmail);

                result.Details = $"Title: {contact.DisplayName}";
                success = contact.Save();
                Interlocked.Increment(ref _machineResultsIndex);
            }
            else
            {
                result.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                result.Reason = "Contact already exists";
            }

            // A false return from contact.Save() becomes a failure result, so a failed save is
            // still recorded and counted.
            if (success)
            {
                result.Save(true);
                lock (this._lastUpdateResultLock)
                {
                    userResult.ContactExportSuccess++;
                }
            }
            else
            {
                lock (this._lastUpdateResultLock)
                {
                    userResult.ContactExportFailure++;
                }

                result.Code = ItemResult.RESULT_FAILURE;
                result.Reason = "Unable to save contact";
                result.Save(true);
                logger.Warn("Message ID: {id}. Unable to save contact, will be skipped", entryId);
            }
        }
        catch (Exception ex)
        {
            lock (this._lastUpdateResultLock)
            {
                userResult.ContactExportFailure++;
            }

            result.Code = ItemResult.RESULT_FAILURE;
            result.Reason = ex.Message;
            result.Save(true);
            logger.Warn(ex, "Message ID: {id}. Exception processing contact, will be skipped", entryId);
        }
    }

    /// <summary>
    /// Runs sequentially from ExportContactGroups, so the counters and _allContactGroups are
    /// updated without locks.
    /// </summary>
    private void ProcessGroupEntry(ContactGroup entry, IUserStatistics userResult)
    {
        var groupId = GetInternalGroupId(entry);
        logger.Debug(@"Processing GroupEntry : {Id} ({EntryName})", groupId, entry.Name);

        if (groupId == null)
        {
            logger.Warn($"Unable to obtain unique ID for group, cannot process entry");
            return;
        }

        // A group whose internal ID is already registered is ignored, which keeps
        // _allContactGroups free of duplicate IDs.
        if (this._allContactGroups.Any(id => id.Id == groupId))
        {
            return;
        }

        // The group is registered before the history check, so contacts can still be linked to
        // groups already migrated earlier.
        this._allContactGroups.Add(new GoogleGroupIdentifier()
        {
            Id = groupId,
            Name = entry.Name,
            ResourceName = entry.ResourceName,
            IsSystemGroup = entry.GroupType == PersonContactGroupTypes.SYSTEM_CONTACT_GROUP.ToString()
        });

        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(this._configuration, this._userEmail, groupId))
        {
            logger.Debug(@"Item with id '{Id}' has already been migrated, skipping", groupId);
            ItemResult.SaveAlreadyMigratedResult(this._configuration, userResult, groupId, this._userEmail, MessageType.Group, true, true, "Already Migrated");
            return;
        }

        var result = new ItemResultExport(_configuration, _userEmail);
        result.Id = groupId;

        if (entry.Name != null)
        {
            result.Details = $"Title: {entry.Name}";
        }

        result.DetailedType = MessageType.Group.ToString();
        var success = true;
        try
        {
            // As with contacts, an existing internal group is counted as a success rather than
            // being saved again.
            if (!GroupExists(entry, this._userEmail))
            {
                InternalGroup group = GoogleContactGroup.CreateGroup(_configuration, entry, _userEmail, _encodedAtSymbolEmail);
                success = group.Save();
            }
            else
            {
                result.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                result.Reason = "Group already exists";
            }

            if (success)
            {
                result.Save(true);
                userResult.GroupExportSuccess++;
            }
            else
            {
                userResult.GroupExportFailure++;
                result.Code = ItemResult.RESULT_FAILURE;
                result.Reason = "Unable to save group";
                result.Save(true);
                logger.Warn("Message ID: {Id}. Unable to save group, will be skipped", groupId);
            }
        }
        catch (Exception ex)
        {
            // An exception affects only this group; the caller's loop moves on to the next one.
            userResult.GroupExportFailure++;
            result.Code = ItemResult.RESULT_FAILURE;
            result.Reason = ex.Message;
            result.Save(true);
            logger.Warn(ex, "Message ID: {Id}. Exception processing group, will be skipped", groupId);
        }
    }

    /// <summary>
    /// Rebuilds the same internal ID that ProcessContactEntry uses and asks the internal store
    /// whether a contact with that ID exists for the user.
    /// </summary>
    private bool ContactExists(Google.Apis.PeopleService.v1.Data.Person entry, string user)
    {
        var googleId = new InternalContact(_configuration, user)
        {
            Id = GetInternalContactId(entry)
        };

        return googleId.Exists();
    }

    /// <summary>
    /// Same lookup as ContactExists, but for groups.
    /// </summary>
    private bool GroupExists(ContactGroup entry, string user)
    {
        var googleId = new InternalGroup(_configuration, user)
        {
            Id = GetInternalGroupId(entry)
        };

        return googleId.Exists();
    }

    #endregion Private Methods
}
