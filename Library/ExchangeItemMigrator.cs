/*
 * Writes the address book data staged in the job database (contacts, groups and group memberships)
 * into a user's Exchange mailbox. MigrateAll loads each address book for the job and creates its
 * contacts. Outside deprovisioning mode it then creates the groups and assigns members. The shared
 * Resolver holds the mailbox's contact and distribution list items keyed by id. Newly created
 * items are added to it, so later lookups skip duplicates and membership can resolve members. Each
 * item's outcome is recorded through ItemResultsHelper: a per-item failure is recorded and the
 * loop continues, while a record that cannot be loaded aborts the step with
 * ExchangeWSImporterException.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed partial class ExchangeItemMigrator
{
    #region Variables

    /// <summary>
    /// Target mailbox service, used to create items and then read them back.
    /// </summary>
    protected ExchangeService Service;
    /// <summary>
    /// Supplies contacts folders and the contact and distribution list caches; the dictionaries it
    /// returns are written to directly by this class.
    /// </summary>
    protected ExchangeFolderMigrator Resolver;

    #endregion

    #region Constructor

    /// <summary>
    /// Only stores its arguments; nothing is fetched until MigrateAll runs.
    /// </summary>
    public ExchangeItemMigrator(Configuration configuration, ExchangeService service, string jobGuid, ExchangeFolderMigrator resolver)
    {
        this._configuration = configuration;
        Service = service;
        _jobGuid = jobGuid;
        Resolver = resolver;
    }

    #endregion

    #region Private Variables

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly string _jobGuid;
    private readonly Configuration _configuration;
    /// <summary>
    /// Filled by ProcessGroup and read by FilterDistributionListMembership, so groups must be
    /// processed before memberships are filtered.
    /// </summary>
    private readonly List<InternalGroup> _systemGroups = [];
    /// <summary>
    /// Looked up by group name in FilterDistributionListMembership; the value is compared with a
    /// member's GroupId when no created system group matches.
    /// </summary>
    private readonly Dictionary<string, string> _systemGroupDefaults = new()
    {
        { SystemGroups.EveryoneMailUserEmail, SystemGroups.EveryoneMailUser },
        { SystemGroups.TenantAdminsEmail, SystemGroups.TenantAdmins },
        { SystemGroups.ExchangeAdministratorEmail, SystemGroups.ExchangeAdministrator },
        { SystemGroups.ExchangeAdministrativeGroup, SystemGroups.ExchangeAdministrative },
    };

    #endregion

    #region Public Functions

    #region Address Book

    /// <summary>
    /// Runs contacts for every address book first, then groups, then memberships. Members can only
    /// resolve against contacts and lists that are already in the Resolver caches, so this order
    /// matters.
    /// </summary>
    public void MigrateAll(IUserStatistics userStatistics)
    {
        Logger.Debug("CalendarFinalizer:ProcessAddressbook - Starting");

        var addressBookDatabase = DbAccessFactory.Create(
            _configuration, typeof(InternalAddressBook), _jobGuid,
            true);

        // Only address book records whose user mapping column equals this job's guid are selected.
        var addressBookEntries = addressBookDatabase.GetEntries(ColumnNames.UserMapping, _jobGuid);

        userStatistics.UpdateStatus(StatusMessages.PreProcess, MigrationState.Processing);
        var addressBooks = new List<InternalAddressBook>();
        foreach (var addressBookEntry in addressBookEntries)
        {
            var addressBook = new InternalAddressBook(_configuration, _jobGuid);
            addressBook.Load(addressBookEntry.Id);
            addressBooks.Add(addressBook);

            // In deprovisioning mode with a configured folder name, every address book's contacts
            // go into that single folder; otherwise each book uses a contacts folder looked up by
            // its own name.
            var folderId =
                _configuration.IsDeprovisioningMode
                && !string.IsNullOrEmpty(_configuration.Deprovisioning.OfficeContactsFolderName) ?
                    this.Resolver.GetContactsFolder(_configuration.Deprovisioning.OfficeContactsFolderName)
                    : this.Resolver.GetContactsFolder(addressBook.Name);

            this.ProcessContacts(userStatistics, addressBook.Name, folderId);
        }

        // Deprovisioning skips group creation and membership entirely; only contacts are written.
        if (!_configuration.IsDeprovisioningMode)
        {
            userStatistics.UpdateStatus(StatusMessages.MigrateUserGroups, MigrationState.Processing);

            Logger.Debug("CalendarFinalizer:ProcessAddressbook - Starting Group storage");
            // Reuses the books loaded above; groups always go to the folder named after the book.
            foreach (var addressBook in addressBooks)
            {
                var folderId = this.Resolver.GetContactsFolder(addressBook.Name);
                this.ProcessGroups(userStatistics, addressBook.Name, folderId);
            }

            userStatistics.UpdateStatus(StatusMessages.ProcessGroupContacts, MigrationState.Processing);

            Logger.Debug("CalendarFinalizer:ProcessAddressbook - Starting GroupContact assignment");
            // Members for the whole job are loaded only after every group exists, so lists created
            // in this run are in the Resolver.
            var membersToProcess = this.GetGroupMembers();
            this.AssignGroupMembers(userStatistics, membersToProcess);
        }

        return;
    }

    private void ProcessContacts(IUserStatistics userStatistics, string folderName, FolderId folderId)
    {
        try
        {
            var databaseContact = DbAccessFactory.Create(_configuration, typeof(InternalContact), _jobGuid, true);
            // Contacts are selected by job guid and the address book's name, regardless of which
            // target folder was chosen.
            var filterContact = CreateGroupFilter(folderName);
            var entriesContact = databaseContact.GetEntries(filterContact, false);
            foreach (var entryContact in entriesContact)
            {
                var contact = new InternalContact(_configuration, _jobGuid);
                if (contact.Load(entryContact.Id))
                {
                    this.ProcessContact(contact, userStatistics, databaseContact, folderId);
                }
                else
                {
                    // Thrown inside the try, so it is logged and wrapped again below with the
                    // method prefix; the rest of this book's contacts are skipped and MigrateAll
                    // stops.
                    throw new ExchangeWSImporterException($"Contact [{entryContact.Id}] could not be loaded");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "ExchangeWSImporter.ProcessContacts - {0}", ex.Message);
            throw new ExchangeWSImporterException("ExchangeWSImporter.ProcessContacts - " + ex.Message, ex);
        }
    }

    private void ProcessContact(InternalContact contact, IUserStatistics userStatistics, IDbAccess database, FolderId folderId)
    {
        try
        {
            // A hit on either the contact id or its metadata id counts as existing: success-exists
            // is recorded with a placeholder ImportMessageBase(id, 0) and nothing is created.
            if (this.Resolver.ContainsContactItem(contact.Id) || this.Resolver.ContainsContactItem(contact.GetMetadataId()))
            {
                ItemResultsHelper.ProcessResults(
                    this._configuration,
                    database,
                    userStatistics,
                    new[]
                    {
                        new BatchResult(
                            contact.Id,
                            ItemResult.RESULT_SUCCESS_EXISTS,
                            StatusMessages.ItemCompletePost)
                    },
                    MessageType.Address,
                    new[]
                    {
                        new ImportMessageBase(contact.Id, 0)
                    },
                    _jobGuid);
            }
            else
            {
                var exchangeItem = ContactImportMessage.ConvertToExchangeContact(_configuration, contact);
                // The created item is read back and cached under contact.Id, not the metadata id,
                // so that FilterGroupMembersForSettingMembership can find it by member id.
                var itemId = this.Service.CreateItem(exchangeItem.GetContact(), folderId);
                this.Resolver.GetContactItems()[contact.Id] = this.Service.GetContact(itemId);

                ItemResultsHelper.ProcessResults(
                    this._configuration,
                    database,
                    userStatistics,
                    new[]
                    {
                        new BatchResult(
                            contact.Id,
                            ItemResult.RESULT_SUCCESS,
                            StatusMessages.ItemCompletePost)
                    },
                    MessageType.Address,
                    new[]
                    {
                        exchangeItem
                    },
                    _jobGuid);
            }
        }
        catch (Exception ex)
        {
            // The failure is recorded without message objects and not rethrown, so the next
            // contact still runs.
            ItemResultsHelper.ProcessResults(
                this._configuration,
                database,
                userStatistics,
                new[]
                {
                    new BatchResult(
                        contact.Id,
                        ItemResult.RESULT_FAILURE,
                        ex.Message)
                },
                MessageType.Address,
                _jobGuid);
        }
    }

    /// <summary>
    /// Builds the job guid plus folder name filter used for both contacts and groups.
    /// </summary>
    private Dictionary<string, object> CreateGroupFilter(string groupName)
    {
        return new Dictionary<string, object>
               {
                   {
                       ColumnNames.UserMapping, _jobGuid
                   },
                   {
                       ColumnNames.FolderName, groupName
                   },
               };
    }

    #endregion

    #region Groups

    /// <summary>
    /// Mirrors ProcessContacts for groups; the DatabaseException for an unloadable group is caught
    /// and wrapped like any other error.
    /// </summary>
    private void ProcessGroups(IUserStatistics userStatistics, string folderName, FolderId folderId)
    {
        try
        {
            var databaseGroup = DbAccessFactory.Create(_configuration, typeof(InternalGroup), _jobGuid, true);
            var filterGroup   = CreateGroupFilter(folderName);

            var entriesGroup = databaseGroup.GetEntries(filterGroup, false);
            foreach (var entryGroup in entriesGroup)
            {
                var group = new InternalGroup(_configuration, _jobGuid);
                if (group.Load(entryGroup.Id))
                {
                    this.ProcessGroup(group, userStatistics, databaseGroup, folderId);
                }
                else
                {
                    throw new DatabaseException($"Group [{entryGroup.Id}] could not be loaded");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "ExchangeWSImporter.ProcessGroups - {0}", ex.Message);
            throw new ExchangeWSImporterException("ExchangeWSImporter.ProcessGroups - " + ex.Message, ex);
        }
    }

    private void ProcessGroup(InternalGroup group, IUserStatistics userStatistics, IDbAccess database, FolderId folderId)
    {
        try
        {
            // Same duplicate check as contacts: the group id or metadata id already cached means
            // success-exists with nothing created.
            if (this.Resolver.ContainsDistributionListItem(group.Id) || this.Resolver.ContainsDistributionListItem(group.GetMetadataId()))
            {
                ItemResultsHelper.ProcessResults(
                    this._configuration,
                    database,
                    userStatistics,
                    new[]
                    {
                        new BatchResult(
                            group.Id,
                            ItemResult.RESULT_SUCCESS_EXISTS,
                            StatusMessages.ItemCompletePost)
                    },
                    MessageType.Group,
                    new[]
                    {
                        new ImportMessageBase(group.Id, 0)
                    },
                    _jobGuid);
            }
            else
            {
                var exchangeItem = GroupMessage.CreateGroupMessage(_configuration, group);
                var itemId = this.Service.CreateItem(exchangeItem.GetItem(), folderId);
                this.Resolver.GetDistributionListItems()[group.Id] = this.Service.GetDistributionList(itemId);

                // Only groups created in this run on Office365 with a non-empty SystemGroup are
                // tracked; groups found as existing are not added.
                if (this._configuration.MigrationPlatform == MigrationPlatformExport.Office365
                    && !string.IsNullOrEmpty(group.SystemGroup))
                {
                    this._systemGroups.Add(group);
                }

                ItemResultsHelper.ProcessResults(
                    this._configuration,
                    database,
                    userStatistics,
                    new[]
                    {
                        new BatchResult(
                            group.Id,
                            ItemResult.RESULT_SUCCESS,
                            StatusMessages.ItemCompletePost)
                    },
                    MessageType.Group,
                    new[]
                    {
                        exchangeItem
                    },
                    _jobGuid);
            }
        }
        catch (Exception ex)
        {
            ItemResultsHelper.ProcessResults(
                this._configuration,
                database,
                userStatistics,
                new[]
                {
                    new BatchResult(
                        group.Id,
                        ItemResult.RESULT_FAILURE,
                        ex.Message)
                },
                MessageType.Group,
                _jobGuid);
        }
    }

    #endregion

    #region Group Members

    /// <summary>
    /// Loads every group member record for the job across all address books, in database order.
    /// </summary>
    private List<InternalGroupMember> GetGroupMembers()
    {
        var databaseGroupMember = DbAccessFactory.Create(_configuration, typeof(InternalGroupMember), _jobGuid, true);
        var filterGroupMember = new Dictionary<string, object>
                                 {
                                     { ColumnNames.UserMapping, _jobGuid },
                                 };
        var entriesGroupMember = databaseGroupMember.GetEntries(filterGroupMember, false);
        var result = new List<InternalGroupMember>();
        foreach (var entryGroupMember in entriesGroupMember)
        {
            var grpmem = new InternalGroupMember(_configuration, _jobGuid);
            grpmem.Load(entryGroupMember.Id);
            result.Add(grpmem);
        }
        return result;
    }

    /// <summary>
    /// Maps each member to its cached mailbox item: IsGroup picks the distribution list cache,
    /// otherwise the contact cache. Members missing from the cache are dropped.
    /// </summary>
    private List<Item> FilterGroupMembersForSettingMembership(List<InternalGroupMember> list)
    {
        var members = new List<Item>();
        foreach (var grpmember in list)
        {
            if (grpmember.IsGroup)
            {
                if (this.Resolver.ContainsDistributionListItem(grpmember.MemberId))
                {
                    members.Add((Item)this.Resolver.GetDistributionListItems()[grpmember.MemberId]);
                }
            }
            else if (this.Resolver.ContainsContactItem(grpmember.MemberId))
            {
                members.Add((Item)this.Resolver.GetContactItems()[grpmember.MemberId]);
            }
        }
        return members;
    }

    /// <summary>
    /// Returns members whose GroupId equals the group id. On Office365 it also adds members keyed
    /// by the system group value, or by the default id mapped from the group name. A member matching
    /// both ways is added twice.
    /// </summary>
    private List<InternalGroupMember> FilterDistributionListMembership(List<InternalGroupMember> groupMembers, string groupId, string groupName)
    {
        var result = new List<InternalGroupMember>();

        foreach (var groupMember in groupMembers)
        {
            if (groupMember.GroupId.Equals(groupId))
            {
                result.Add(groupMember);
            }

            if (this._configuration.MigrationPlatform == MigrationPlatformExport.Office365)
            {
                // Searched again for each member; a tracked group must match on both name and id.
                var matchingSystemGroup = this._systemGroups.FirstOrDefault(x => x.Name == groupName && x.Id == groupId);
                if (matchingSystemGroup != null)
                {
                    // For example, if the tracked group's SystemGroup is "X", members whose
                    // GroupId is "X" are added as well.
                    if (groupMember.GroupId.Equals(matchingSystemGroup.SystemGroup))
                    {
                        Logger.Trace("CalendarFinalizer:FilterDistributionListMembership - Add group member [{0}] to SystemGroup", groupMember.MemberId, groupMember.GroupId);
                        result.Add(groupMember);
                    }
                }
                else
                {
                    // Used only when no created system group matches: the group name selects a
                    // default value, and members whose GroupId equals it are added.
                    if (this._systemGroupDefaults.ContainsKey(groupName) && groupMember.GroupId.Equals(this._systemGroupDefaults[groupName]))
                    {
                        Logger.Trace("CalendarFinalizer:FilterDistributionListMembership - Add group member [{0}] to DefaultSystemGroup", groupMember.MemberId, groupMember.GroupId);
                        result.Add(groupMember);
                    }
                }
            }
        }

        return result;
    }

    #endregion

    #endregion
}
