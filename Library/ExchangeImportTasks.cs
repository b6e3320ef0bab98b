/*
 * Exports one user's Exchange calendar and contact data into internal calendar, appointment,
 * address book, contact and group records. Each exporter first creates an internal container for
 * every Exchange folder it gets from ItemFolder, then passes the folders, a restriction and a
 * per-item save method to the inherited ProcessFolderItems. The save methods share one sequence:
 * build an item key, skip keys found in migration history or already handled in this run, convert
 * and save the item unless it already exists, then record an ItemResultExport and update the
 * success or failure counter on the statistics object. State shared between these steps lives on
 * the exporter instance: the sets of handled ids and, for contacts, the per-folder groups built
 * before the item passes start.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using NLog;
using System;
using System.Collections.Generic;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

/// <summary>
/// Exports calendar folders and their appointments. ExportCalendar must be the entry point, because
/// it creates the internal calendars before any appointment is saved into them by name.
/// </summary>
internal sealed class CalendarExporter : ExchangeItemExporter
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    private readonly ExchangeCategoryManager _categoryManager;
    /// <summary>
    /// Keys of appointments already handled by this instance. SaveAppointment uses it so an item
    /// reached twice in one run is handled once.
    /// </summary>
    private readonly HybridSet<string> _savedExportIds = new(false);

    /// <summary>
    /// Fills the inherited exchangeService, _user, _userId and ItemFolder members. _userId is the
    /// user's import name, the same value passed to the base constructor.
    /// </summary>
    public CalendarExporter(Configuration configuration, ExchangeService exchangeService, UserConfiguration user, ExchangeFolderMigrator folderManager, ExchangeCategoryManager categoryManager)
        : base(configuration, user.ImportName)
    {
        this.exchangeService = exchangeService;
        _user = user;
        _userId = user.ImportName;
        ItemFolder = folderManager;
        _categoryManager = categoryManager;
    }

    /// <summary>
    /// Creates one internal calendar per Exchange calendar folder, then loads the items in those
    /// folders through ProcessFolderItems with SaveAppointment as the per-item handler. Any
    /// exception is logged and rethrown, so a failure here stops the user's calendar export.
    /// </summary>
    public void ExportCalendar(IUserStatistics userStatistics)
    {
        try
        {
            logger.Debug("Import calendars step 1");

            // Get calendar folders
            var exchangeFolders = ItemFolder.GetCalendarFolders();
            logger.Debug("Exchange calendar folders: {ExchangeFoldersCount}", exchangeFolders.Count);

            // Create calendars folders
            foreach (var folder in exchangeFolders)
            {
                CreateExchangeCalendar(folder);
            }

            // Load and save all items
            var fromDateFilter = new IsGreaterThanOrEqualTo(AppointmentPropertyPath.StartTime, _configuration.AppointmentsFromDate);
            var toDateFilter = new IsLessThanOrEqualTo(AppointmentPropertyPath.EndTime, _configuration.AppointmentsToDate);
            var fromDateToDateFilter = new And(fromDateFilter, toDateFilter);

            // The larger MessageSyncPaths property set is requested only with admin export
            // credentials and when either attendee-status migration is on or the user is a room.
            // SaveAppointment reads extended properties under exactly this condition, so the two
            // conditions must stay the same.
            var itemsIds = (_configuration.ExchangeWsMigrateNonOrganizerAttendeeStatus || _user.ExportObjectType == UserType.Room) && _configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.Admin
                ? ItemPropertyPathCatalog.GetMessageSyncPaths()
                : ItemPropertyPathCatalog.GetItemBasicPaths();

            // Load and save all items
            ProcessFolderItems(userStatistics, exchangeFolders, itemsIds, fromDateToDateFilter, SaveAppointment);
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Import calendars error: {Message}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// The folder of type Calendar becomes the main calendar, with an id built from the import name
    /// and import domain. Every other folder uses its display name as both id and name, so two
    /// secondary folders with the same name get the same id. The calendar is saved even if it
    /// already exists, unlike address books.
    /// </summary>
    private void CreateExchangeCalendar(ExchangeFolder exchangeFolder)
    {
        var internalCalendar = new InternalCalendar(_configuration, _userId) { UserId = _userId };
        if (exchangeFolder.FolderType == BasicFolderType.Calendar)
        {
            internalCalendar.Id = $"{_user.ImportName}_1108688719@{_configuration.ImportDomain}";
            // In deprovisioning mode a non-empty OfficeCalendarFolderName replaces MAIN_CALENDAR
            // as the name. SaveAppointment applies the same rule to CalendarName, which keeps
            // items and their calendar matched.
            if (_configuration.IsDeprovisioningMode && !string.IsNullOrEmpty(_configuration.Deprovisioning.OfficeCalendarFolderName))
            {
                internalCalendar.Name = _configuration.Deprovisioning.OfficeCalendarFolderName;
                logger.Debug("Import calendars step 2: using Deprovisioning.OfficeCalendarFolderName = {Value}", _configuration.Deprovisioning.OfficeCalendarFolderName);
            }
            else
            {
                internalCalendar.Name = InternalCalendar.MAIN_CALENDAR;
            }
        }
        else
        {
            internalCalendar.Id = exchangeFolder.Name;
            internalCalendar.Name = exchangeFolder.Name;
        }

        // Folder permissions are read only when calendar ACL migration is on. Each entry added is
        // the string form of a SharedUser.
        if(_configuration.MigrateCalendarACLs)
        {
            foreach (var sharedUser in GetExchangeCalendarFolderPermissions(exchangeFolder))
                internalCalendar.SharedUsers.Add(sharedUser);
        }

        internalCalendar.Save();
    }

    /// <summary>
    /// Returns the folder's permissions as SharedUser strings. Any exception is logged and
    /// swallowed, so the caller gets the users collected up to the failure, which can be an empty
    /// list, and calendar creation continues.
    /// </summary>
    private List<string> GetExchangeCalendarFolderPermissions(ExchangeFolder exchangeFolder)
    {
        var sharedUsers = new List<string>();
        try
        {
            var folderResult = exchangeService.GetFolder<CalendarFolder>(exchangeFolder.FolderId, default);
            if (folderResult != null && folderResult.PermissionSet != null && folderResult.PermissionSet.Permissions != null)
            {
                // Add shared users
                foreach (var p in folderResult.PermissionSet.Permissions)
                {
                    // An entry is used only if it has a user id with a primary SMTP address that
                    // passes the email check. Entries without one, such as ones with a null
                    // UserId, are skipped.
                    if (p.UserId != null && !string.IsNullOrEmpty(p.UserId.PrimarySmtpAddress) && StringUtil.IsValidEmail(p.UserId.PrimarySmtpAddress))
                    {
                        // The mask starts at RIGHTS_NONE. When ReadItems is None the create,
                        // delete and edit flags are never looked at, so the mask stays
                        // RIGHTS_NONE.
                        var securityMask = InternalCalendar.RIGHTS_NONE;
                        if (p.ReadItems == CalendarPermissionReadAccess.None)
                            securityMask = InternalCalendar.RIGHTS_NONE;
                        else
                        {
                            // The read level sets the base value. A ReadItems value other than the
                            // three listed leaves it at RIGHTS_NONE, but the flags below are still
                            // ORed in.
                            if(p.ReadItems == CalendarPermissionReadAccess.FullDetails)
                                securityMask = InternalCalendar.RIGHTS_READ;
                            else if(p.ReadItems == CalendarPermissionReadAccess.FreeBusyTimeOnly)
                                securityMask = InternalCalendar.RIGHTS_FREE_BUSY;
                            else if(p.ReadItems == CalendarPermissionReadAccess.FreeBusyTimeAndSubjectAndLocation)
                                securityMask = InternalCalendar.RIGHTS_FREE_BUSY_DETAIL;

                            if (p.CanCreateItems)
                                securityMask |= InternalCalendar.RIGHTS_ADD;

                            if (p.CanCreateSubFolders)
                                securityMask |= InternalCalendar.RIGHTS_ADD_FOLDER;

                            // DeleteItems and EditItems are each compared with All and with Owned,
                            // so each adds at most one of its two rights. For example, DeleteItems
                            // Owned with EditItems All adds RIGHTS_DELETE_OWN and RIGHTS_EDIT.
                            if (p.DeleteItems == PermissionAction.All)
                                securityMask |= InternalCalendar.RIGHTS_DELETE;

                            if (p.DeleteItems == PermissionAction.Owned)
                                securityMask |= InternalCalendar.RIGHTS_DELETE_OWN;

                            if (p.EditItems == PermissionAction.All)
                                securityMask |= InternalCalendar.RIGHTS_EDIT;

                            if (p.EditItems == PermissionAction.Owned)
                                securityMask |= InternalCalendar.RIGHTS_EDIT_OWN;
                        }


                        // The comparison is numeric on the combined mask, so whether an entry is
                        // kept depends on the values of the RIGHTS_ constants and on the flags
                        // ORed in.
                        if (securityMask >= InternalCalendar.RIGHTS_READ)
                        {
                            var sharedUser = new SharedUser { EmailAddress = p.UserId.PrimarySmtpAddress, SecurityMask = securityMask };
                            // The Exchange permission level name is passed as text. The result of
                            // TrySetPermissionLevel is ignored, so a level it does not take still
                            // leaves the user in the list.
                            sharedUser.TrySetPermissionLevel(p.Level.ToString());
                            logger.Debug("Import calendars step 4: {SharedUser}", sharedUser);
                            sharedUsers.Add(sharedUser.ToString());
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Get calendar permissions has failed: {Message}", ex.Message);
        }

        return sharedUsers;
    }

    /// <summary>
    /// Per-item handler for calendar folders. The order of checks matters: null key, migration
    /// history, item class, then the in-run set. Only after these does the item reach the Exchange
    /// fetch and the save.
    /// </summary>
    private void SaveAppointment(Item item, IUserStatistics statistics, ExchangeFolder exchangeFolder)
    {
        var itemId = ExchangeAppointmentConverter.FormatItemKey(item.ItemId, _userId);
        logger.Debug("Import calendars step 5: item.Id = {ExportId}", itemId);
        if (itemId == null)
        {
            logger.Warn("Import calendars step 6: itemId is NULL");
            return;
        }

        // Items already in migration history still get an already-migrated result through
        // SaveAlreadyMigratedResult, then they are skipped before any fetch.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemId))
        {
            logger.Debug("ItemId already found in migration history : {Value}", itemId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId, MessageType.Appointment);
            return; // skip already migrated item
        }

        // A null class becomes empty and is skipped. The exact match "IPM.Appointment" is
        // case-sensitive, but the dotted prefix is not: "ipm.appointment.x" passes while
        // "ipm.appointment" does not.
        var itemClass = item.ItemClass ?? string.Empty;
        if (!itemClass.Equals("IPM.Appointment") && !itemClass.StartsWith("IPM.Appointment.", StringComparison.InvariantCultureIgnoreCase))
        {
            logger.Debug("Import calendars: item {ItemId} skipped, item class = {ItemClass}", item.ItemId, item.ItemClass);
            return;
        }

        var itemResult = new ItemResultExport(_configuration, _userId) { Id = itemId, UserId = _userId, DetailedType = MessageType.Appointment.ToString() };
        // Add returns false for a key already in the set, so a repeat in this run returns without
        // writing any result. The key is added before the save, so an item that later fails or
        // falls out of range is not retried by this instance.
        if (!_savedExportIds.Add(itemId))
            return;

        var saveResult = true;
        try
        {
            // Appointments already stored internally are not fetched again. The else branch
            // records them as RESULT_SUCCESS_EXISTS, which still counts as a success below.
            if (!Exists(itemId, _userId))
            {
                Appointment attenedeeCalendarItem = null;
                Appointment appointment;

                // Need to copy full required and optional attendee list from attendee calendar if owner has declined the meeting.
                if((_configuration.ExchangeWsMigrateNonOrganizerAttendeeStatus || _user.ExportObjectType == UserType.Room) && _configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.Admin && exchangeFolder.FolderType == BasicFolderType.Calendar)
                {
                    // Reads the extended property at PropertyDefinitions.ReminderTimeId as an
                    // integer and tests bit 2. For example, 3 & 2 = 2 keeps isNonOrganizerCalendar
                    // false, while 1 & 2 = 0 sets it true. A missing or non-numeric value also
                    // leaves it false.
                    var calendarFolderTraceFlags = item.ExtendedProperties[PropertyDefinitions.ReminderTimeId];
                    var isNonOrganizerCalendar = false;
                    if (calendarFolderTraceFlags != null && int.TryParse(calendarFolderTraceFlags.Value, out int calendarFolderTraceFlagsInt))
                        isNonOrganizerCalendar = (calendarFolderTraceFlagsInt & 2) != 2;

                    if (!isNonOrganizerCalendar)
                    {
                        var appointmentType = item.ExtendedProperties[PropertyDefinitions.SubjectPrefixTag];
                        bool isAttendeeCopy = false;
                        string organizerEmailAddressOrId = null;
                        string globalObjectIdValue = null;

                        // The item counts as an attendee copy when the SubjectPrefixTag property
                        // equals "Delegate" exactly, case-sensitive.
                        if (appointmentType != null && "Delegate".Equals(appointmentType.Value))
                        {
                            isAttendeeCopy = true;
                            logger.Debug("Appointment has attendee copy flag set true: {Value}", item.ItemId);
                        }

                        // The AttachmentFlagTag property is taken as the organizer address only if
                        // it is a valid email. When "Delegate" did not already set the flag, the
                        // item is also an attendee copy if that address is in the export domain
                        // (case-insensitive) or the configuration can locate a user for it.
                        var creatorEmailAddress = item.ExtendedProperties[PropertyDefinitions.AttachmentFlagTag];
                        if (creatorEmailAddress != null && !string.IsNullOrEmpty(creatorEmailAddress.Value) && StringUtil.IsValidEmail(creatorEmailAddress.Value))
                        {
                            organizerEmailAddressOrId = creatorEmailAddress.Value;

                            if (!isAttendeeCopy)
                            {
                                var domain = StringUtil.GetEmailDomainPart(organizerEmailAddressOrId, out bool isValidEmail);
                                if (isValidEmail && !string.IsNullOrEmpty(domain))
                                {
                                    if (domain.Equals(_configuration.ExchangeWsDomainNameExport, StringComparison.OrdinalIgnoreCase) 
                                        || _configuration.LocateUserFromExportName(organizerEmailAddressOrId) != null)
                                    {
                                        isAttendeeCopy = true;
                                    }
                                }
                            }
                        }

                        // The SensitivityIdA property value is the key used below to find the
                        // matching appointment in the organizer's mailbox.
                        var globalObjectId = item.ExtendedProperties[PropertyDefinitions.SensitivityIdA];
                        if (globalObjectId != null && !string.IsNullOrEmpty(globalObjectId.Value))
                        {
                            globalObjectIdValue = globalObjectId.Value;
                        }

                        // Need to open the attendee appointment item and copy full required and optional attendee list into the organizer calendar item
                        if (!isNonOrganizerCalendar && isAttendeeCopy && organizerEmailAddressOrId != null && globalObjectIdValue != null)
                        {
                            // The current impersonation address is saved first, so the finally
                            // block can switch back to it. Without the restore, every later
                            // request for this user would run as the organizer.
                            var computerProxyImpersonationEmail = exchangeService.Service.ImpersonationEmail;
                            try
                            {
                                // While impersonating the organizer, the appointment is looked up
                                // by the global object id. A failure is logged and leaves
                                // attenedeeCalendarItem null, so the user's own item is used as it
                                // is.
                                exchangeService.Service.ApplyImpersonation(_userId, organizerEmailAddressOrId, _user.ObjectType);
                                var appointmentIdResult = exchangeService.GetAppointmentByCleanGlobalObjectId(globalObjectIdValue, default);
                                if (appointmentIdResult != null)
                                {
                                    logger.Debug("Need to fix some attendee data into organizer calendar item: {ItemId}", item.ItemId);
                                    attenedeeCalendarItem = exchangeService.GetAppointment(appointmentIdResult, default);
                                }
                            }
                            catch (Exception)
                            {
                                logger.Warn("Unable to impersonate organizer's user account {ItemId} using {Name}.", item.ItemId, computerProxyImpersonationEmail);
                                attenedeeCalendarItem = null;
                            }
                            finally
                            {
                                exchangeService.Service.ApplyImpersonation(_userId, computerProxyImpersonationEmail, _user.ObjectType);
                            }
                        }
                    }
                }
                
                // For a room the appointment found in the organizer's mailbox replaces the room's
                // item entirely. Setting attenedeeCalendarItem to null then skips the attendee
                // merge below, because the lists are already the organizer's.
                if (_user.ExportObjectType == UserType.Room && attenedeeCalendarItem != null)
                {
                    appointment = attenedeeCalendarItem;
                    attenedeeCalendarItem = null;
                }
                else
                {
                    logger.Debug("Import calendars step 7: item = {ItemId}", item.ItemId);
                    appointment = exchangeService.GetAppointment(item.ItemId, default);
                }

                // Otherwise the user's own item is fetched, and each attendee list is replaced by
                // the organizer's copy. This happens only when both lists are non-empty, so an
                // empty list on either side leaves the original list untouched.
                if(attenedeeCalendarItem != null)
                {
                    if(appointment.RequiredAttendees != null && appointment.RequiredAttendees.Count > 0 && attenedeeCalendarItem.RequiredAttendees != null && attenedeeCalendarItem.RequiredAttendees.Count > 0)
                    {
                        appointment.RequiredAttendees.Clear();
                        appointment.RequiredAttendees.AddAll(attenedeeCalendarItem.RequiredAttendees);
                    }

                    if(appointment.OptionalAttendees != null && appointment.OptionalAttendees.Count > 0 && attenedeeCalendarItem.OptionalAttendees != null && attenedeeCalendarItem.OptionalAttendees.Count > 0)
                    {
                        appointment.OptionalAttendees.Clear();
                        appointment.OptionalAttendees.AddAll(attenedeeCalendarItem.OptionalAttendees);
                    }
                }

                _appointmentMessage = ExchangeAppointmentConverter.ToInternalAppointment(_configuration, appointment, exchangeService, _categoryManager, _userId);
                // A converted appointment outside the configured range returns without writing any
                // ItemResultExport or counting it, although its key stays in _savedExportIds.
                if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _appointmentMessage))
                    return;

                var calendarFolder = string.Empty;
                if (_configuration.IsDeprovisioningMode && (exchangeFolder.FolderType == BasicFolderType.Calendar) && (!string.IsNullOrEmpty(_configuration.Deprovisioning.OfficeCalendarFolderName)))
                {
                    calendarFolder = _configuration.Deprovisioning.OfficeCalendarFolderName;
                    logger.Debug("Import calendars step 5: using Deprovisioning.OfficeCalendarFolderName = {Value}", _configuration.Deprovisioning.OfficeCalendarFolderName);
                }
                else
                {
                    // Same naming rule as CreateExchangeCalendar, so the appointment's
                    // CalendarName matches the name the folder's calendar was saved under.
                    calendarFolder = exchangeFolder.FolderType == BasicFolderType.Calendar ? InternalCalendar.MAIN_CALENDAR : exchangeFolder.Name;
                }

                _appointmentMessage.CalendarName = calendarFolder;
                itemResult.Details = Resources.MAPI_MESSAGE_SUBJECT + _appointmentMessage.Title;
                // If Save returns false, no result is written and no counter changes, but
                // BatchSize is still incremented.
                saveResult = _appointmentMessage.Save(); // Save appointment
                BatchSize++;
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = Resources.MAPI_MESSAGE_SKIPPED;
            }

            if (saveResult)
            {
                itemResult.Save(true);
                statistics.AppointmentExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            statistics.AppointmentExportFailure++;
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = ex.Message;
            itemResult.Save(true);
            logger.Warn("Import calendars step 9: item.Id = {ItemId} - {Message}", itemId, ex.Message);
        }
    }

    /// <summary>
    /// Builds an InternalAppointment holding only the id and the user, and asks it whether a stored
    /// record exists.
    /// </summary>
    private bool Exists(string objectId, string userId)
    {
        var appointment = new InternalAppointment(_configuration, userId) { Id = objectId };
        return appointment.Exists();
    }
}

internal sealed partial class AddressBookExporter : ExchangeItemExporter
{
    /// <summary>
    /// Exports contact folders, their contacts and their distribution lists. ExportAddressBooks
    /// runs the passes in order: folders and per-folder groups first, then contacts, then two
    /// passes over distribution lists.
    /// </summary>
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Separate in-run sets for contact ids and group ids, so a contact key and a group key never
    /// block each other.
    /// </summary>
    private readonly HybridSet<string> _savedContactIds = new(false);
    private readonly HybridSet<string> _savedGroupIds = new(false);
    /// <summary>
    /// Ids of distribution groups created by SaveDistributionGroup. It is filled in the first
    /// distribution-list pass, before the SaveWannabeDistributionGroup pass runs.
    /// </summary>
    private readonly HashSet<string> _wannabeGroups= [];
    /// <summary>
    /// Groups created for secondary contact folders, keyed by Exchange folder id. SaveContact looks
    /// up entries by index, so each key must be added here before the contact pass.
    /// </summary>
    private readonly Dictionary<string, InternalGroup> _addressBookGroups = [];

    public AddressBookExporter(Configuration configuration, ExchangeService exchangeService, UserConfiguration user, ExchangeFolderMigrator folderManager)
        : base(configuration, user.ImportName)
    {
        this.exchangeService = exchangeService;
        _user = user;
        _userId = user.ImportName;
        ItemFolder = folderManager;
    }

    /// <summary>
    /// Folder setup must finish before the first ProcessFolderItems call, because SaveContact reads
    /// _addressBookGroups. Errors are logged and rethrown, so a failed pass ends the export.
    /// </summary>
    public void ExportAddressBooks(IUserStatistics userStatistics)
    {
        try
        {
            logger.Debug("Import contacts step 1");

            // Get contact folders
            var exchangeFolders = ItemFolder.GetContactFolders();
            logger.Debug("Exchange calendar folders: {ExchangeFoldersCount}", exchangeFolders.Count);

            // Create folders
            foreach (var exchangeFolder in exchangeFolders)
            {
                CreateExchangeAddressBook(exchangeFolder);
                // A group is made only for folders other than the default Contacts folder that
                // have a folder id. SaveContact checks the same four conditions before its
                // dictionary lookup, which keeps that lookup from missing.
                if(_configuration.CreateAddressBookGroups && exchangeFolder.FolderType != BasicFolderType.Contacts && exchangeFolder.FolderId != null && exchangeFolder.FolderId.Id != null)
                    _addressBookGroups[exchangeFolder.FolderId.Id] = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, userStatistics, exchangeFolder.Name, _userId);
            }

            logger.Debug("Import contacts step 2");

            // Load all contacts
            ProcessFolderItems(userStatistics, exchangeFolders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.Contact"), SaveContact);

            // Deprovisioning mode stops after contacts: neither distribution-list pass runs.
            if(!_configuration.IsDeprovisioningMode)
            {
                logger.Debug("Import contacts step 4");

                // Load all distribution groups
                ProcessFolderItems(userStatistics, exchangeFolders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.DistList"), SaveDistributionGroup);

                // The second pass goes over the same IPM.DistList items again with
                // SaveWannabeDistributionGroup, after SaveDistributionGroup has filled
                // _wannabeGroups.
                logger.Debug("Import contacts step 5");

                // Load all wannabe distribution groups (ignored on Deprovision mode)
                ProcessFolderItems(userStatistics, exchangeFolders, null, new IsEqualTo(MapiPropertyTag.PR_MESSAGE_CLASS, "IPM.DistList"), SaveWannabeDistributionGroup);
            }
        }
        catch (Exception ex)
        {
            logger.Warn(ex, "Import contacts error: {Message}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// The default Contacts folder maps to MAIN_CONTACTS_FOLDER and every other folder uses its own
    /// name. An address book is saved only if none exists under that name, so a rerun leaves
    /// existing ones alone.
    /// </summary>
    private void CreateExchangeAddressBook(ExchangeFolder exchangeFolder)
    {
        var internalAddressBook = new InternalAddressBook(_configuration, _userId) { Name = exchangeFolder.FolderType == BasicFolderType.Contacts ? InternalAddressBook.MAIN_CONTACTS_FOLDER : exchangeFolder.Name };
        if (!internalAddressBook.Exists())
        {
            // Save address book
            internalAddressBook.Save();
        }
    }

    /// <summary>
    /// Per-item handler for the contact pass. It builds the key from the Exchange item id and calls
    /// the general overload without a Contact or Mailbox and with skipItem false.
    /// </summary>
    private void SaveContact(Item item, IUserStatistics statistics, ExchangeFolder exchangeFolder)
    {
        logger.Debug("Import contacts step 6");
        var itemId = ContactImportMessage.FormatItemId(item.ItemId.Id, _userId);
        SaveContact(item, null, null, statistics, exchangeFolder, itemId, false);
    }

    /// <summary>
    /// Handles three sources. With no item and no contact it builds the contact from mailbox data.
    /// With an item but no contact it fetches the contact from Exchange. With a contact it builds
    /// from that contact and the mailbox. The key checks and result handling are the same as for
    /// appointments.
    /// </summary>
    private void SaveContact(Item item, Contact contact, Mailbox mailbox, IUserStatistics statistics, ExchangeFolder exchangeFolder, string id, bool skipItem)
    {
        if(mailbox != null)
            logger.Debug("Import mailbox contacts step 1: item.Id = {ExchangeId}, item.Name = {Name}", id, mailbox.Name);
        else
            logger.Debug("Import contacts step 7: item.Id = {ItemId}", id);

        if (id == null)
        {
            logger.Warn("Import contacts step 8: AddressBook itemId is NULL");
            return;
        }

        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, id))
        {
            logger.Debug("ItemId already found in migration history : {Value}", id);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, id, _userId, MessageType.Contact);
            return; // skip already migrated item
        }

        var itemResult = new ItemResultExport(_configuration, _userId) { Id = id, UserId = _userId, DetailedType = MessageType.Contact.ToString() };
        // A repeat key within this run is logged and skipped without writing a result. The key
        // stays in the set even if the save below fails.
        if (!_savedContactIds.Add(id))
        {
            logger.Debug("Import contacts step 9: AddressBook itemId already exist. item.Id = {ItemId}", id);
            return;
        }

        var saveResult = true;
        try
        {
            if (!Exists(id, _userId))
            {
                InternalContact internalContact = null;
                if (contact == null && item == null)
                {
                    logger.Debug("Import contacts step 10: GAL contact only. item.Id = {ItemId}", id);
                    internalContact = ContactImportMessage.CreateContactFromMailbox(_configuration, exchangeService, mailbox, _userId, id);
                }
                else if(contact == null)
                {
                    logger.Debug("Import contacts step 11: GetContact contact. item.Id = {ItemId}", id);
                    contact = exchangeService.GetContact(item.ItemId, default);

                    logger.Debug("Import contacts step 12: CreateInternalContact. item.Id = {ItemId}", id);
                    internalContact = ContactImportMessage.ConvertToInternalContact(_configuration, exchangeService, contact, _userId, skipItem);
                }
                else
                {
                    internalContact = ContactImportMessage.CreateContactFromContact(_configuration, exchangeService, contact, mailbox, _userId, id, skipItem);
                }

                // The address book name follows the same rule as CreateExchangeAddressBook, so the
                // contact lands in the address book made for its folder.
                internalContact.AddressBook = exchangeFolder.FolderType == BasicFolderType.Contacts ? InternalAddressBook.MAIN_CONTACTS_FOLDER : exchangeFolder.Name;
                itemResult.Details = Resources.MAPI_MESSAGE_SUBJECT + internalContact.DisplayName;
                saveResult = internalContact.Save(); // Save contact

                // The contact is added to its folder's group even when Save returned false. A key
                // missing from _addressBookGroups throws, and the catch below then counts it as a
                // failure.
                if(_configuration.CreateAddressBookGroups && exchangeFolder.FolderType != BasicFolderType.Contacts && exchangeFolder.FolderId != null && exchangeFolder.FolderId.Id != null)
                {
                    AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, _addressBookGroups[exchangeFolder.FolderId.Id], internalContact.Id, _userId);
                }

                logger.Debug("Import contacts step 13: {EmailAddress} item.Id = {ItemId}", internalContact.EmailAddress, id);
                // If Save returns false, no result is written and no counter changes, but
                // BatchSize is still incremented.
                BatchSize++;
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = Resources.MAPI_MESSAGE_SKIPPED;
            }

            if (saveResult)
            {
                itemResult.Save(true);
                statistics.ContactExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            statistics.ContactExportFailure++;
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = ex.Message;
            itemResult.Save(true);
            logger.Warn(ex, "Import contacts step 10: item.Id = {ItemId}", id);
        }
    }

    /// <summary>
    /// Per-item handler for the first distribution-list pass. The key comes from
    /// GroupMessage.BuildGroupId, and the item's DisplayName goes into the result details.
    /// </summary>
    private void SaveDistributionGroup(Item item, IUserStatistics statistics, ExchangeFolder exchangeFolder)
    {
        logger.Debug("Import contacts step 14");
        var groupId = GroupMessage.BuildGroupId(item.ItemId, _userId);
        logger.Debug("Import contacts step 15: item.Id = {ItemId}, item.DisplayName = {DisplayName}", groupId, item.DisplayName);
        if (groupId == null)
        {
            logger.Warn("Import contacts step 16: AddressBook groupId is NULL");
            return;
        }

        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, groupId))
        {
            logger.Debug("ItemId already found in migration history : {Value}", groupId);
            ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, groupId, _userId, MessageType.ContactGroup);
            return; // skip already migrated item
        }

        var itemResult = new ItemResultExport(_configuration, _userId) { Id = groupId, Details = Resources.MAPI_MESSAGE_SUBJECT + item.DisplayName, UserId = _userId, DetailedType = MessageType.ContactGroup.ToString() };
        if (!_savedGroupIds.Add(groupId))
            return;

        var saveResult = true;
        try
        {
            // The distribution list is fetched before the existence check, so a failed fetch
            // counts as a failure even for a group that is already stored.
            var distributionGroupItem = exchangeService.GetDistributionList(item.ItemId, default);
            if (!GroupExists(groupId, _user.ImportName))
            {
                var internalGroup = GroupMessage.CreateGroup(_configuration, distributionGroupItem, _userId, exchangeFolder.Name);
                internalGroup.AddressBook = exchangeFolder.FolderType == BasicFolderType.Contacts ? InternalAddressBook.MAIN_CONTACTS_FOLDER : exchangeFolder.Name;
                saveResult = internalGroup.Save(); // Save contact group
                // Only groups created in this call are added, and they are added even if Save
                // returned false. Groups that already existed are not added to _wannabeGroups.
                _wannabeGroups.Add(groupId);
            }
            else
            {
                itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                itemResult.Reason = Resources.MAPI_MESSAGE_SKIPPED;
            }

            if ( saveResult )
            {
                itemResult.Save(true);
                statistics.GroupExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            statistics.GroupExportFailure++;
            itemResult.Code = ItemResult.RESULT_FAILURE;
            itemResult.Reason = ex.Message;
            itemResult.Save(true);
            logger.Warn(ex, "Import contacts step 18: item.Id = {Value}", groupId);
        }
    }

    /// <summary>
    /// Each check builds an internal object holding only the id and user and asks it whether a
    /// stored record exists. Contacts and groups are checked as separate kinds of record.
    /// </summary>
    private bool Exists(string objectId, string userId)
    {
        var contact = new InternalContact(_configuration, userId) { Id = objectId };
        return contact.Exists();
    }

    private bool GroupExists(string objectId, string userId)
    {
        var group = new InternalGroup(_configuration, userId) { Id = objectId };
        return group.Exists();
    }
}
