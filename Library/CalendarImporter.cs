/*
 * Imports calendars and their appointments from a local store into an Exchange mailbox through an
 * Exchange Web Services client, and writes sharing permissions onto calendar folders.
 * ImportCalendar reads a calendar's appointment entries from the database, loads each one, filters
 * it by date range and hands it to ImportAppointment. ImportAppointment skips items the mapping
 * service already knows, expands the rest into one or more Exchange appointments, sets their time
 * zones, creates them with their attachments and records the results. The timeZoneId field is
 * filled by LoadUserTimeZone and read by GetDefaultTimeZone, so the default time zone depends on
 * whether LoadUserTimeZone ran first. Recurrence code walks a series' occurrences by index through
 * OccurrenceItemId until the server answers ErrorItemNotFound, deleting or moving occurrences to
 * match the exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using NLog;
using CalendarPermissionLevel = Independentsoft.Exchange.CalendarPermissionLevel;
using ExchangeItemAttachment = Independentsoft.Exchange.ItemAttachment;
using ItemAttachment = MelveVia.Migrate.Migration.Core.ItemAttachment;
using SharedUserPermissionLevel = MelveVia.Migrate.Migration.Core.CalendarPermissionLevel;
using TimeZone = Independentsoft.Exchange.TimeZone;
using UserConfiguration = MelveVia.Migrate.Migration.Core.UserConfiguration;

internal sealed partial class CalendarImporter : ImportJobBase
{
    /// <summary>
    /// Client for every folder, item, attachment and time zone request this class makes against the
    /// target mailbox.
    /// </summary>
    private readonly ExchangeService service;
    /// <summary>
    /// Consulted through ContainsCalendarItem to tell whether an appointment, its metadata id or
    /// its legacy id is already mapped to an imported item.
    /// </summary>
    private readonly ExchangeFolderMigrator mappingService;
    private readonly UserConfiguration importUser;
    /// <summary>
    /// Cached ImportName of the user; passed as the user key to database access, result saving and
    /// every internal item constructor below.
    /// </summary>
    private readonly string userImportName;
    /// <summary>
    /// Not readonly because LoadUserTimeZone sets it after construction; it stays null until then,
    /// and GetDefaultTimeZone treats null or empty as absent.
    /// </summary>
    private string timeZoneId;
    /// <summary>
    /// Hex-encoded by GenerateSidNeWeb and GenerateSidExch.
    /// </summary>
    private readonly string userLegacyDn;
    private readonly string organizationName;
    private readonly string domainName;

    private static readonly Logger Log = LogManager.GetLogger(nameof(CalendarImporter));

    public CalendarImporter(
        Configuration configuration,
        ExchangeService service,
        UserConfiguration user,
        ExchangeFolderMigrator mappingService,
        ExchangeCategoryManager categoryManager,
        string userLegacyDn,
        string organizationName,
        string domainName)
        : base(configuration)
    {
        this.service = service;
        this.importUser = user;
        this.userImportName = user.ImportName;
        this.mappingService = mappingService;
        // The category manager is kept in the base class's ExportSink property rather than in a
        // field of this class.
        this.ExportSink = categoryManager;
        this.userLegacyDn = userLegacyDn;
        this.organizationName = organizationName;
        this.domainName = domainName;
    }

    /// <summary>
    /// Reads the mailbox user configuration dictionary and stores the value of the first entry
    /// whose first key equals FolderRoamingDictionaryElementName.TimeZoneId, compared ignoring
    /// case, into timeZoneId.
    /// </summary>
    private void LoadUserTimeZone()
    {
        // With the option off, timeZoneId stays null and GetDefaultTimeZone falls back to the
        // configured Exchange2010WsTimeZone.
        if (!this.Configuration.ExchangeWsUseCalendarTimezone)
        {
            return;
        }
        // Any failure is logged as a warning and swallowed, so a missing or unreadable
        // configuration leaves timeZoneId unset instead of stopping the import.
        try
        {
            Log.Debug("LoadUserTimeZone - loading user configuration from server");
            var userConfig = this.service.GetUserConfiguration(0);
            if (userConfig is not null && userConfig.Entries is not null)
            {
                foreach (UserConfigurationDictionaryEntry entry in userConfig.Entries)
                {
                    // Entries with a null or empty key or value list are skipped, so the Values[0]
                    // reads below cannot go out of range.
                    if (entry.Key is not null && entry.Value is not null && entry.Key.Values is not null
                        && entry.Value.Values is not null && entry.Key.Values.Count > 0 && entry.Value.Values.Count > 0)
                    {
                        if (FolderRoamingDictionaryElementName.TimeZoneId.Equals(entry.Key.Values[0], StringComparison.OrdinalIgnoreCase))
                        {
                            this.timeZoneId = entry.Value.Values[0];
                            Log.Debug("LoadUserTimeZone - Calendar Folder WindowsTimeZoneId = {0}", this.timeZoneId);
                            // The first matching entry wins; later entries with the same key are
                            // not read.
                            break;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Log.Warn("LoadUserTimeZone - failed to load Calendar Folder timezone: {0}", e.Message);
        }
    }

    /// <summary>
    /// Asks for all standard folder properties plus the SyncTagA extended property; the collection
    /// initializer appends to a new list built from AllPropertyPaths, so the shared list is left
    /// unchanged.
    /// </summary>
    private CalendarFolder LoadUserCalendarFolder(FolderId folderId)
    {
        return this.service.GetFolder<CalendarFolder>(folderId, new List<PropertyPath>(FolderPropertyPath.AllPropertyPaths) { PropertyDefinitions.SyncTagA }, 0);
    }

    /// <summary>
    /// Builds one CalendarPermission for a shared user, adds it to a permission set and writes that
    /// whole set onto the folder with UpdateFolder. Failures are recorded as a failed calendar
    /// import result with the folder name and are not rethrown.
    /// </summary>
    private void ImportCalendarSharingPermission(
        IUserStatistics userStats,
        SharedUser sharedUser,
        CalendarFolder calendarFolder,
        bool hasDefaultPermissions,
        bool emptyPermissionSet)
    {
        string userId = sharedUser.EmailAddress;
        try
        {
            Log.Debug("Adding shared user: {0}", sharedUser);
            CalendarPermission permission = new CalendarPermission();

            // The address is rewritten before it is used both as the permission's UserId and in
            // the duplicate check below, so both see the replaced address.
            DomainReplacer.ReplaceDomainAddreses(ref userId, DomainReplacementType.MailTestUsersWithDomain, this.Configuration);
            permission.UserId = new UserId(userId);
            if (sharedUser.PermissionLevel != SharedUserPermissionLevel.None)
            {
                try
                {
                    // The level is mapped by enum member name; a name that has no member in the
                    // Exchange enum throws and is caught, which falls back to Custom.
                    permission.Level = Enum<CalendarPermissionLevel>.Parse(sharedUser.PermissionLevel.ToString());
                }
                catch
                {
                    permission.Level = CalendarPermissionLevel.Custom;
                }
            }
            else
            {
                permission.Level = CalendarPermissionLevel.Custom;
            }

            // These detail flags come from the SecurityMask bits and are set whatever Level was
            // chosen above.
            permission.ReadItems = CalendarImporter.MapReadAccessFromRights(sharedUser);
            permission.EditItems = CalendarImporter.MapEditFromRights(sharedUser);
            permission.DeleteItems = CalendarImporter.MapDeleteFromRights(sharedUser);

            // A flag is true only when every bit of the rights constant is present in the mask,
            // not just some of them.
            permission.CanCreateItems = (sharedUser.SecurityMask & InternalCalendar.RIGHTS_ADD) == InternalCalendar.RIGHTS_ADD;
            permission.CanCreateSubFolders = (sharedUser.SecurityMask & InternalCalendar.RIGHTS_ADD_FOLDER) == InternalCalendar.RIGHTS_ADD_FOLDER;

            // When the folder has default permissions and the set is not empty, a fresh set is
            // used, so the written set holds only this user's entry; otherwise the folder's
            // existing set is extended.
            CalendarPermissionSet permissionSet =
                hasDefaultPermissions && !emptyPermissionSet ? new CalendarPermissionSet() : calendarFolder.PermissionSet; // reset default permissions

            // If an entry with the same primary SMTP address already exists, the new permission is
            // dropped and the existing entry is written back unchanged.
            if (!permissionSet.Permissions.Any(x => x.UserId.PrimarySmtpAddress == userId))
            {
                permissionSet.Permissions.Add(permission);
            }
            Property propertyPermissions = new Property(FolderPropertyPath.PermissionSet, permissionSet);

            FolderChange folderChange = new FolderChange(calendarFolder.FolderId, propertyPermissions);

            Log.Debug("Adding Folder Permissions: User {0}, Permission Level {1}", userId, permission.Level);
            this.service.UpdateFolder(folderChange, 0);

            this.LogCalendarFolderPermissions(calendarFolder, userId, emptyPermissionSet);
        }
        catch (ServiceRequestException eSvc)
        {
            // A service error gets its own message that includes the server response code; any
            // other exception is caught below with a generic sharing failure message.
            string message = string.Format(
                Resources.MessageTeamSiteCalendarSharingDefaultPermissionsCalendarNotExist,
                userId,
                calendarFolder.DisplayName,
                eSvc.ResponseCode);
            ItemResult.SaveCalendarImportResult(this.Configuration, userStats, null, this.userImportName, message, eSvc, ItemResult.RESULT_FAILURE);
        }
        catch (Exception e)
        {
            ItemResult.SaveCalendarImportResult(
                this.Configuration,
                userStats,
                null,
                this.userImportName,
                string.Format(Resources.MessageTeamSiteCalendarSharingPermissionFailure, userId, calendarFolder.DisplayName),
                e,
                ItemResult.RESULT_FAILURE);
        }
    }

    /// <summary>
    /// Concatenates a fixed hex prefix, the hex form of the first dot-separated label of
    /// domainName, the literal 0009, the hex form of userLegacyDn, and 0009 again. For a domain of
    /// corp.example.com only corp is encoded; a domain with no dot is encoded whole.
    /// </summary>
    private string GenerateSidNeWeb()
    {
        var extraData = new StringBuilder("0x02100004500101");
        extraData.Append(StringUtil.ConvertToHex(this.domainName.Split('.').First(), 2));
        extraData.Append("0009");
        extraData.Append(StringUtil.ConvertToHex(this.userLegacyDn, 2));
        extraData.Append("0009");
        return extraData.ToString();
    }

    /// <summary>
    /// Same layout as GenerateSidNeWeb with a different fixed prefix and no domain part: prefix,
    /// hex of userLegacyDn, then 0009.
    /// </summary>
    private string GenerateSidExch()
    {
        var extraData = new StringBuilder("0x0210040045584348");
        extraData.Append(StringUtil.ConvertToHex(this.userLegacyDn, 2));
        extraData.Append("0009");
        return extraData.ToString();
    }

    /// <summary>
    /// Checks the strongest right first and returns on the first match, so a mask holding both the
    /// read and free/busy bits yields FullDetails.
    /// </summary>
    private static CalendarPermissionReadAccess MapReadAccessFromRights(SharedUser user)
    {
        if ((user.SecurityMask & InternalCalendar.RIGHTS_READ) == InternalCalendar.RIGHTS_READ)
        {
            return CalendarPermissionReadAccess.FullDetails;
        }
        else if ((user.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY_DETAIL) == InternalCalendar.RIGHTS_FREE_BUSY_DETAIL)
        {
            return CalendarPermissionReadAccess.TimeAndSubjectAndLocation;
        }
        else if ((user.SecurityMask & InternalCalendar.RIGHTS_FREE_BUSY) == InternalCalendar.RIGHTS_FREE_BUSY)
        {
            return CalendarPermissionReadAccess.TimeOnly;
        }
        else
        {
            return CalendarPermissionReadAccess.None;
        }
    }

    /// <summary>
    /// The full edit right takes precedence over edit-own; a mask with neither maps to None.
    /// </summary>
    private static PermissionAction MapEditFromRights(SharedUser user)
    {
        if ((user.SecurityMask & InternalCalendar.RIGHTS_EDIT) == InternalCalendar.RIGHTS_EDIT)
        {
            return PermissionAction.All;
        }
        else if ((user.SecurityMask & InternalCalendar.RIGHTS_EDIT_OWN) == InternalCalendar.RIGHTS_EDIT_OWN)
        {
            return PermissionAction.Owned;
        }
        else
        {
            return PermissionAction.None;
        }
    }

    /// <summary>
    /// Same precedence as MapEditFromRights: full delete beats delete-own, and neither maps to
    /// None.
    /// </summary>
    private static PermissionAction MapDeleteFromRights(SharedUser user)
    {
        if ((user.SecurityMask & InternalCalendar.RIGHTS_DELETE) == InternalCalendar.RIGHTS_DELETE)
        {
            return PermissionAction.All;
        }
        else if ((user.SecurityMask & InternalCalendar.RIGHTS_DELETE_OWN) == InternalCalendar.RIGHTS_DELETE_OWN)
        {
            return PermissionAction.Owned;
        }
        else
        {
            return PermissionAction.None;
        }
    }

    /// <summary>
    /// Per-appointment failures are recorded and the loop continues with the next entry; a failure
    /// outside the loop, such as creating the database access or querying entries, is logged and
    /// rethrown wrapped in ExchangeWSImporterException.
    /// </summary>
    public void ImportCalendar(IUserStatistics userStats, InternalCalendar calendar, FolderId folderId)
    {
        try
        {
            Log.Debug("Starting calendar import for {0} {1}", calendar.Name, calendar.CalendarSourceId);

            IDbAccess dbAccessInput = DbAccessFactory.Create(this.Configuration, typeof(InternalAppointment), this.userImportName, true, false, false);

            // Entries are selected by the calendar's source id when it has one, else by calendar
            // name.
            TableEntry[] entries = this.GetAppointmentEntries(calendar, dbAccessInput);

            Log.Debug("Found {0} appointments", entries.Length);

            foreach (TableEntry entry in entries)
            {
                InternalAppointment appointment = new InternalAppointment(this.Configuration, this.userImportName);
                try
                {
                    // A false return from Load is turned into a DatabaseException, which the catch
                    // below records as a failure for this entry id.
                    if (appointment.Load(entry.Id))
                    {
                        // Appointments whose start date falls outside the configured range are
                        // skipped without saving any result.
                        if (AppointmentFilter.CheckAppointmentDateIsInRange(this.Configuration, appointment.Id, appointment.Title, string.Empty, appointment.StartDate))
                        {
                            Log.Debug("Importing appointment {0}", entry.Id);
                            this.ImportAppointment(appointment, calendar, userStats, dbAccessInput, folderId);
                        }
                    }
                    else
                    {
                        throw new DatabaseException(string.Format(Resources.ErrorImportLoadAppointment, entry.Id));
                    }
                }
                catch (Exception eLoopGlobal)
                {
                    // After an out-of-memory error memory is flushed and the loop goes on with the
                    // next entry instead of aborting the calendar.
                    if (eLoopGlobal is OutOfMemoryException)
                    {
                        MemoryUtils.FlushMemory(true);
                    }

                    Log.Warn("ImportCalendar - Unable to import appointment {0}: {1}", entry.Id, eLoopGlobal.Message);
                    ItemResult.SaveCalendarImportResult(this.Configuration, userStats, entry.Id, this.userImportName, entry.Id, eLoopGlobal, ItemResult.RESULT_FAILURE);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "ImportCalendar - Failed {0}", e.Message);
            throw new ExchangeWSImporterException(string.Format(Resources.ErrorExchangeWSImporterCalendarImport, e.Message), e);
        }
    }

    /// <summary>
    /// True only when the appointment has a non-empty LegacyId that the mapping service already
    /// holds as a calendar item.
    /// </summary>
    private bool IsRecentlyExported(InternalAppointment appointment)
    {
        return !string.IsNullOrEmpty(appointment.LegacyId) && this.mappingService.ContainsCalendarItem(appointment.LegacyId);
    }

    /// <summary>
    /// Imports one stored appointment: collects temporary attachment dependencies, skips it if
    /// already mapped, expands it into converter elements, creates each on the server with time
    /// zone, categories, attachments and sharing data, then records one result for the appointment
    /// id.
    /// </summary>
    private void ImportAppointment(
        InternalAppointment appointment,
        InternalCalendar calendar,
        IUserStatistics userStats,
        IDbAccess dbAccess,
        FolderId folderId)
    {
        // Temporary objects for attachment items; the finally block deletes every one of them,
        // also when the method returns early or fails.
        var newDependencies = new List<IPersistable>();

        try
        {
            // Runs before the duplicate check, so even a skipped appointment's dependencies are
            // created and then cleaned up by the finally block.
            GetAppointmentAttachments(appointment, newDependencies);

            // Detect if this appointment has already been imported due to multi string recurrence rules
            if (this.mappingService.ContainsCalendarItem(appointment.Id) || this.mappingService.ContainsCalendarItem(appointment.GetMetadataId()) || this.IsRecentlyExported(appointment))
            {
                // An already-mapped appointment is recorded as RESULT_SUCCESS_EXISTS with a
                // zero-size message and nothing is created on the server.
                ItemResultsHelper.ProcessResults(
                    this.Configuration,
                    dbAccess,
                    userStats,
                    new[] { new BatchResult(appointment.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Appointment already imported (multiple recurrence rules)") },
                    MessageType.Appointment,
                    new IImportMessage[] { new ImportMessageBase(appointment.Id, 0) },
                    this.userImportName,
                    false,
                    false,
                    true);
                return;
            }

            // Passes, in this order, the appointment's Windows zone id, its iCal zone id, the
            // calendar's zone id and the default zone to the resolver; the result is used for
            // every element of the batch.
            string itemTimeZone = this.ResolveSeriesTimeZone(calendar, appointment);
            // One stored appointment can expand into several Exchange appointments; an empty list
            // makes batch[0] below throw, which the catch records as a failure.
            List<ExchangeAppointmentConverter> batch = ExchangeAppointmentConverter.ExpandToAppointments(this.Configuration, appointment, itemTimeZone);

            foreach (ExchangeAppointmentConverter element in batch)
            {
                if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(this.Configuration.MigrationPlatformImport))
                {
                    // Exchange 2010 (or better!) supports categories as strings, e.g. "Birthday,Business"
                    this.AddCategories(appointment.Categories, null);
                }

                // Applied to each element before CreateItem so the zone is part of the created
                // item.
                this.SetTimeZone(itemTimeZone, element);

                Log.Debug("Creating appointment {0}", appointment.Id);
                ItemId item = this.service.CreateItem(element.GetAppointment(), folderId, 0);

                // Attachments are uploaded onto each created item, so every element of the batch
                // carries its own copies.
                this.ImportAttachmentsToItem(appointment, item.Id);

                // Add item's attachments to message size
                if (appointment.Attachments != null && appointment.Attachments.Count > 0)
                {
                    // Only attachments with inline content are counted. Example: attachments of
                    // 100 and 250 bytes plus one with null content add 350 bytes.
                    int size = appointment.Attachments.Where(x => x.Content != null).Sum(x => x.Content.Length);

                    element.MessageSize += size;
                }

                // Export sharing folders
                this.ExportSharingFolders(appointment, folderId, item, element, itemTimeZone);
            }

            // batch[0] becomes the total of all elements, itself included, because Sum runs before
            // the assignment. Example: two elements of 1350 bytes each give batch[0] a size of
            // 2700.
            batch[0].MessageSize = batch.Sum(x => x.MessageSize);

            // Only batch[0] is reported, so the whole expanded batch counts as one imported
            // message with the summed size.
            ItemResultsHelper.ProcessResults(
                this.Configuration,
                dbAccess,
                userStats,
                new[] { new BatchResult(appointment.Id, ItemResult.RESULT_SUCCESS, "Appointment Imported") },
                MessageType.Appointment,
                new IImportMessage[] { batch[0] },
                this.userImportName,
                true,
                false,
                true);
        }
        catch (Exception ex)
        {
            // Any failure in the steps above is recorded as one failed result for the appointment
            // id.
            Log.Error("ImportAppointment - failed to import appointment {0}: {1}", appointment.Id, ex.Message);
            ItemResultsHelper.ProcessResults(
                this.Configuration,
                dbAccess,
                userStats,
                new BatchResult[]
                    { new BatchResult(appointment.Id, ItemResult.RESULT_FAILURE, ex.Message) },
                MessageType.Appointment,
                this.userImportName);
        }
        finally
        {
            // Delete any attachments created during the import process
            if (newDependencies.Count > 0)
            {
                // Each dependency is deleted by its own id; a failed delete is logged and does not
                // stop the remaining deletes or replace an exception already thrown.
                foreach (IPersistable dependency in newDependencies)
                {
                    try
                    {
                        dependency.Delete(dependency.Id);
                    }
                    catch (Exception eDependencyCleanUp)
                    {
                        Log.Warn("ImportAppointment - Unable to remove appointment dependency {0}: {1}", dependency.Id, eDependencyCleanUp.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each attachment, creates an internal object of the matching type carrying the attachment
    /// id and adds it to the list. Appointments and tasks are also loaded and searched recursively,
    /// so nested attachments are collected depth-first with parents before children; other message
    /// types are ignored.
    /// </summary>
    private void GetAppointmentAttachments(IHasAttachments appointment, ICollection<IPersistable> newDependencies)
    {
        // An item without attachments adds nothing, which also ends the recursion.
        if (appointment.HasAttachments)
        {
            foreach (ItemAttachment itemAttachment in appointment.Attachments)
            {
                switch (itemAttachment.MessageType)
                {
                    case MessageType.Email:
                        IInternalMailMessage email = MailMessageFactory.Create(this.Configuration, this.userImportName);
                        email.Id = itemAttachment.Id;
                        newDependencies.Add(email);
                        break;
                    case MessageType.Appointment:
                        InternalAppointment appointmentDependency = new InternalAppointment(this.Configuration, this.userImportName) { Id = itemAttachment.Id };
                        InternalAppointment subAppointment = appointmentDependency;
                        // Added before Load, so the cleanup still covers it if Load throws.
                        newDependencies.Add(subAppointment);
                        subAppointment.Load(itemAttachment.Id);
                        // Recursion descends through any depth of nested appointments or tasks;
                        // emails, contacts and notes are not loaded, so their own attachments are
                        // not collected here.
                        this.GetAppointmentAttachments(subAppointment, newDependencies);
                        break;
                    case MessageType.Contact:
                        ICollection<IPersistable> contactDependencies = newDependencies;
                        InternalContact contact = new InternalContact(this.Configuration, this.userImportName);
                        contact.Id = itemAttachment.Id;
                        contactDependencies.Add(contact);
                        break;
                    case MessageType.Task:
                        InternalTask taskDependency = new InternalTask(this.Configuration, this.userImportName) { Id = itemAttachment.Id };
                        InternalTask task = taskDependency;
                        newDependencies.Add(task);
                        task.Load(itemAttachment.Id);
                        this.GetAppointmentAttachments(task, newDependencies);
                        break;
                    case MessageType.Note:
                        ICollection<IPersistable> noteDependencies = newDependencies;
                        InternalNote note = new InternalNote(this.Configuration, this.userImportName);
                        note.Id = itemAttachment.Id;
                        noteDependencies.Add(note);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Uploads one attachment onto the parent item. Inline content becomes a file attachment;
    /// otherwise a stored item is loaded by id, converted to its Exchange type and attached as an
    /// item attachment. With neither content nor id nothing is uploaded, and itemType is used only
    /// in the log line.
    /// </summary>
    private void AddAttachment(ItemAttachment itemAttachment, string parentItemId, string itemType)
    {
        Log.Debug("AddAttachment - Adding file [{0}] to item {1}", itemAttachment.FileName, itemType);

        if (itemAttachment.Content != null)
        {
            var attachment = new FileAttachment(itemAttachment.Content, itemAttachment.FileName) { IsInline = itemAttachment.IsInline };
            this.service.CreateAttachment(attachment, parentItemId, 0);
        }
        else if (itemAttachment.Id != null)
        {
            switch (itemAttachment.MessageType)
            {
                case MessageType.Email:
                    var mailMessage = MailMessageFactory.Create(this.Configuration, this.userImportName);
                    mailMessage.Id = itemAttachment.Id;
                    mailMessage.Load(itemAttachment.Id);
                    // Makes sure the message's RFC 822 bytes are available before it is mapped to
                    // an Exchange message.
                    MailMessageUtils.EnsureRfc822Bytes(this.Configuration, mailMessage, BackingFileOperation.Read);
                    var message = ExchangeItemMapper.CreateExchangeMessage(this.Configuration, this.importUser, mailMessage);
                    var mailAttachment = new ExchangeItemAttachment { Item = message, Name = itemAttachment.FileName };
                    this.service.CreateAttachment(mailAttachment, parentItemId, 0);
                    break;
                case MessageType.Appointment:
                    var appt = new InternalAppointment(this.Configuration, this.userImportName) { Id = itemAttachment.Id };
                    appt.Load(itemAttachment.Id);
                    // Embedded appointments are converted with the default time zone, not with the
                    // series time zone resolved for the parent.
                    var apptBatch = ExchangeAppointmentConverter.FromInternalAppointment(this.Configuration, appt, this.GetDefaultTimeZone(), 0);
                    var apptAttachment = new ExchangeItemAttachment { Item = apptBatch.GetAppointment(), Name = itemAttachment.FileName };
                    AttachmentId createdItem = this.service.CreateAttachment(apptAttachment, parentItemId, 0);
                    // Attachments of the embedded appointment are uploaded onto the newly created
                    // attachment's id, so nesting is reproduced on the server.
                    this.ImportAttachmentsToItem(appt, createdItem.Id);
                    break;
                case MessageType.Contact:
                    var contact = new InternalContact(this.Configuration, this.userImportName) { Id = itemAttachment.Id };
                    contact.Load(itemAttachment.Id);
                    var contactBatch = ContactImportMessage.ConvertToExchangeContact(this.Configuration, contact);
                    var contactAttachment = new ExchangeItemAttachment { Item = contactBatch.GetContact(), Name = itemAttachment.FileName };
                    this.service.CreateAttachment(contactAttachment, parentItemId, 0);
                    break;
                case MessageType.Task:
                    var task = new InternalTask(this.Configuration, this.userImportName) { Id = itemAttachment.Id };
                    task.Load(itemAttachment.Id);
                    var taskBatch = TaskConverter.ConvertInternalTaskToTask(this.Configuration, task);
                    var taskAttachment = new ExchangeItemAttachment { Item = taskBatch.GetTask(), Name = itemAttachment.FileName };
                    AttachmentId createdAttachment = this.service.CreateAttachment(taskAttachment, parentItemId, 0);
                    // As with appointments, the embedded task's own attachments are uploaded onto
                    // the created attachment.
                    this.ImportAttachmentsToItem(task, createdAttachment.Id);
                    break;
                case MessageType.Note:
                    var note = new InternalNote(this.Configuration, this.userImportName) { Id = itemAttachment.Id };
                    note.Load(itemAttachment.Id);
                    var noteBatch = NoteConverter.ConvertInternalNoteToNote(note);
                    var noteAttachment = new ExchangeItemAttachment { Item = noteBatch.GetNote(), Name = itemAttachment.FileName };
                    this.service.CreateAttachment(noteAttachment, parentItemId, 0);
                    break;
                default:
                    // Any message type not handled above throws, which fails the parent
                    // appointment's import.
                    throw new ArgumentOutOfRangeException($"{itemAttachment.MessageType} outside boundary");
            }
        }
    }

    /// <summary>
    /// Extracts exception dates and extra instances from the recurrence rule, then walks the series
    /// occurrences by index. An occurrence whose date matches the head of the exception list is
    /// either moved into an extra-instance slot or deleted. Extra instances still left afterwards
    /// are created as separate single appointments.
    /// </summary>
    private void ApplyRecurrenceExceptions(InternalAppointment appointment, FolderId folderId, ItemId itemId, ExchangeAppointmentConverter element)
    {
        List<DateTime> recurrenceExceptions = new List<DateTime>();
        List<DateTime> recurrenceExtraInstances = new List<DateTime>();
        List<DateTime> recurrenceDates = new List<DateTime>();

        // A false return means no exception data was found and the series is left as created.
        if (ICalHelper.GetExceptionDates(appointment.RecurranceRule, ref recurrenceExtraInstances,
            ref recurrenceDates, ref recurrenceExceptions))
        {
            Log.Debug("ExportSharingFolder - Deleting {0} exception dates, adding {1} extra instances", recurrenceExceptions.Count, recurrenceExtraInstances.Count);

            OccurrenceItemId occurrenceItemId = new OccurrenceItemId(itemId.Id, itemId.ChangeKey);
            List<Appointment> insertedAppointments = new List<Appointment>();
            bool isInserted = false;

            // Occurrence indexes start at 1 and the walk stops after 998, on ErrorItemNotFound, or
            // once all exception dates are consumed.
            for (int index = 1; index < 999; index++)
            {
                occurrenceItemId.Index = index;

                try
                {
                    if (recurrenceExceptions.Count > 0)
                    {
                        Appointment insertedAppointment = null;
                        // After an insert the previous pass's appointment is reused from the list
                        // instead of being fetched again from the server.
                        Appointment occurrencyAppointmentPrev = isInserted
                            ? insertedAppointments[index - 1]
                            : this.service.GetAppointment(occurrenceItemId, 0);
                        Appointment occurrenceAppointmentNext = null;

                        if (insertedAppointments.Count > 0)
                        {
                            occurrenceAppointmentNext = insertedAppointments[index - 2];
                        }

                        // Only the head of the exception list is compared, by calendar date, so
                        // exception dates are consumed in list order and an unmatched head stops
                        // later dates from matching.
                        DateTime recurrenceExceptionDate = recurrenceExceptions[0];
                        recurrenceExceptionDate = recurrenceExceptionDate.Date;
                        if (recurrenceExceptionDate.Equals(occurrencyAppointmentPrev.StartTime.Date))
                        {
                            Log.Debug("ExportSharingFolder - Deleting [{0}] to insert new occurrence", recurrenceExceptions[0]);

                            if (recurrenceExtraInstances.Count > 0)
                            {
                                occurrenceItemId.Index = index + 1;
                                // Fetches the following occurrence; this helper returns null when
                                // the server has no such occurrence, and
                                // UpdateAppointmentToFitInsertRange then treats that bound as
                                // open.
                                insertedAppointment = this.GetAppointment(occurrenceItemId);

                                // Update new appoitment
                                occurrencyAppointmentPrev = this.UpdateAppointmentToFitInsertRange(
                                    recurrenceExtraInstances,
                                    occurrenceAppointmentNext,
                                    insertedAppointment,
                                    occurrencyAppointmentPrev);
                            }
                            else
                            {
                                Log.Debug("ExportSharingFolder - Deleting [{0}]", recurrenceExceptions[0]);
                                this.service.DeleteItem(occurrencyAppointmentPrev.ItemId, 0);
                            }
                            // The exception date is removed only after it matched an occurrence.
                            recurrenceExceptions.RemoveAt(0);
                        }

                        insertedAppointments.Add(occurrencyAppointmentPrev);

                        if (insertedAppointment != null)
                        {
                            // Provide flag to mark that we have extra appointments
                            isInserted = true;
                            insertedAppointments.Add(insertedAppointment);
                        }
                        else
                        {
                            isInserted = false;
                        }

                        if (recurrenceExceptions.Count == 0)
                        {
                            Log.Debug("ExportSharingFolder - Finished deleting occurrences");
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                catch (ServiceRequestException eSvc)
                {
                    // Item not found - end of occurence list
                    if ("ErrorItemNotFound".Equals(eSvc.ResponseCode))
                    {
                        // Running past the last occurrence ends the walk; service errors with any
                        // other response code fall through, and the walk continues at the next
                        // index.
                        break;
                    }
                }
            }

            if (recurrenceExtraInstances.Count > 0)
            {
                // series cannot have exceptions
                element.GetAppointment().Recurrence = null;

                // Each pass moves the same appointment object and creates it again as a new item,
                // once per remaining extra instance.
                foreach (DateTime recurrenceExtraInstance in recurrenceExtraInstances)
                {
                    // End is computed before Start changes, so the duration comes from the
                    // previous values. Example: an element from 09:00 to 10:30 and an extra
                    // instance at 14:00 gives an item from 14:00 to 15:30.
                    element.GetAppointment().EndTime =
                        recurrenceExtraInstance + (element.GetAppointment().EndTime - element.GetAppointment().StartTime);
                    element.GetAppointment().StartTime = recurrenceExtraInstance;
                    Log.Debug("ExportSharingFolder - Recurrence Date {0}", recurrenceExtraInstance);
                    this.service.CreateItem(element.GetAppointment(), folderId, 0);
                }
            }
        }
    }

    /// <summary>
    /// Applies exception pairs to an already created series: each occurrence found by index is
    /// matched by date to a pair, then deleted or moved to the pair's new start and end. Pairs are
    /// processed in OriginalStart order and removed once handled; leftovers are only logged.
    /// </summary>
    private void UpdateSeriesExceptions(
        List<ICalHelper.ExceptionPair> recurrenceExceptionPairs,
        ItemId seriesItemId,
        InternalAppointment appointment,
        string seriesTimeZoneId)
    {
        OccurrenceItemId occurrenceItemId = new OccurrenceItemId(seriesItemId.Id, seriesItemId.ChangeKey);
        List<ICalHelper.ExceptionPair> exceptionsToProcess = recurrenceExceptionPairs
            .OrderBy(ep => ep.OriginalStart)
            .ToList();

        Log.Debug("UpdateSeriesExceptions - Updating {0} exception pairs", exceptionsToProcess.Count);

        // A zone is resolved only for all-day series, where occurrence dates and normalised
        // instants must be read in the series zone; timed series keep null.
        TimeZoneInfo resolvedZone = appointment.AllDay
            ? ICalHelper.TryResolveTimeZone(seriesTimeZoneId)
            : null;

        if (appointment.AllDay && resolvedZone == null)
        {
            Log.Warn(
                "UpdateSeriesExceptions - Could not resolve series TZID '{0}' for all-day series '{1}'. Will fall back to server timezone interpretation.",
                seriesTimeZoneId,
                appointment.Title);
        }

        // Evaluated once over the full pair list and then used for every occurrence's match date.
        bool areAllDayExceptionsNormalised = ICalHelper.AreExceptionPairsNormalised(recurrenceExceptionPairs);

        // Stops after index 998, when all pairs are handled, or on ErrorItemNotFound below.
        for (int index = 1; index < 999 && exceptionsToProcess.Count > 0; index++)
        {
            occurrenceItemId.Index = index;

            try
            {
                Appointment occurrenceAppointment = this.service.GetAppointment(occurrenceItemId, 0);
                DateTime occurrenceDate = ICalHelper.GetExceptionPairMatchDate(
                    occurrenceAppointment.StartTime,
                    resolvedZone,
                    areAllDayExceptionsNormalised);

                // Matches by calendar date only, so when two pairs share a date the earliest
                // OriginalStart is applied first.
                ICalHelper.ExceptionPair matchingException = exceptionsToProcess
                    .FirstOrDefault(ep => ep.OriginalStart.Date == occurrenceDate);

                if (matchingException != null)
                {
                    // A deleted pair wins over a new start; a pair with neither is only removed
                    // from the list, leaving the occurrence untouched.
                    if (matchingException.IsDeleted)
                    {
                        Log.Debug("UpdateSeriesExceptions - Deleting occurrence {0} (status {1})", matchingException.OriginalStart, matchingException.Status);
                        this.service.DeleteItem(occurrenceAppointment.ItemId, 0);
                    }
                    else if (matchingException.NewStart.HasValue)
                    {
                        Log.Debug("UpdateSeriesExceptions - Updating occurrence {0} -> {1}", matchingException.OriginalStart, matchingException.NewStart);
                        bool isNormalisedPair = ICalHelper.IsNormalisedExceptionPair(matchingException);
                        DateTime newStart = isNormalisedPair
                            ? ICalHelper.DenormaliseAllDayExceptionInstant(matchingException.NewStart.Value, resolvedZone)
                            : matchingException.NewStart.Value;
                        // Duration is taken from the occurrence as the server currently holds it.
                        TimeSpan duration = occurrenceAppointment.EndTime - occurrenceAppointment.StartTime;

                        Property propertyStart = new Property(AppointmentPropertyPath.StartTime, newStart);

                        // Without a new end the old duration is kept. Example: an occurrence from
                        // 09:00 to 10:00 with a new start of 13:00 and no new end runs 13:00 to
                        // 14:00.
                        DateTime newEnd = matchingException.NewEnd.HasValue
                            ? (isNormalisedPair
                                ? ICalHelper.DenormaliseAllDayExceptionInstant(matchingException.NewEnd.Value, resolvedZone)
                                : matchingException.NewEnd.Value)
                            : newStart + duration;
                        Property propertyEnd = new Property(AppointmentPropertyPath.EndTime, newEnd);

                        var updatedProperties = new List<Property> { propertyStart, propertyEnd };
                        this.service.UpdateItem(new ItemChange(occurrenceAppointment.ItemId, updatedProperties), 0);
                    }

                    // Removing the pair keeps a later occurrence on the same date from matching it
                    // again.
                    exceptionsToProcess.Remove(matchingException);
                    Log.Debug("UpdateSeriesExceptions - Processed exception {0}, remaining {1}", matchingException.OriginalStart, exceptionsToProcess.Count);
                }
            }
            catch (ServiceRequestException svcException)
            {
                if ("ErrorItemNotFound".Equals(svcException.ResponseCode))
                {
                    Log.Debug("UpdateSeriesExceptions - No occurrence [{0}] found, stopping.", index);
                    break;
                }
                else
                {
                    // Other service errors are logged and the loop moves to the next index without
                    // removing any pair.
                    Log.Warn(svcException, "UpdateSeriesExceptions - Exception processing occurrence [{0}]", index);
                }
            }
        }

        if (exceptionsToProcess.Count > 0)
        {
            Log.Warn("UpdateSeriesExceptions - {0} exception pairs remain unprocessed!", exceptionsToProcess.Count);
        }
    }

    /// <summary>
    /// Moves occurrenceAppointment to the first extra instance whose span starts after
    /// occurrenceAppointmentNext ends and ends before occurrenceAppointmentPrev starts; a null
    /// bound is open. On success that instance is removed from the list; if none fits, the
    /// appointment is deleted on the server and its old object returned.
    /// </summary>
    private Appointment UpdateAppointmentToFitInsertRange(
        List<DateTime> recurrenceExtraInstances,
        Appointment occurrenceAppointmentNext,
        Appointment occurrenceAppointmentPrev,
        Appointment occurrenceAppointment)
    {
        bool isSet = false;

        for (int jj = 0; jj < recurrenceExtraInstances.Count; jj++)
        {
            DateTime recurrenceExtraInstanceStart = recurrenceExtraInstances[jj];
            // Each candidate keeps the appointment's current duration. Example: with Next ending
            // 10:00 and Prev starting 15:00, a one-hour candidate at 12:00 fits, while one at
            // 14:30 ends 15:30 and is rejected.
            DateTime recurrenceExtraInstanceEnd =
                recurrenceExtraInstanceStart + (occurrenceAppointment.EndTime - occurrenceAppointment.StartTime);

            if ((occurrenceAppointmentNext == null || recurrenceExtraInstanceStart > occurrenceAppointmentNext.EndTime)
                && (occurrenceAppointmentPrev == null || recurrenceExtraInstanceEnd < occurrenceAppointmentPrev.StartTime))
            {
                Log.Debug("UpdateAppointmentToFitInsertRange - Updating appointment {0}", recurrenceExtraInstances[jj]);
                occurrenceAppointment = this.UpdateAppointmentDateTime(recurrenceExtraInstances[jj], occurrenceAppointment);
                // Removing inside the loop is followed by break, so the loop index is not used
                // after the list shrinks.
                recurrenceExtraInstances.RemoveAt(jj);
                isSet = true;
                break;
            }
        }

        if (!isSet)
        {
            Log.Warn("UpdateAppointmentToFitInsertRange - Outside range, probably will not insert? {0} {1}", occurrenceAppointment.StartTime, occurrenceAppointment.Subject);
            this.service.DeleteItem(occurrenceAppointment.ItemId, 0);
        }

        return occurrenceAppointment;
    }

    /// <summary>
    /// Moves the appointment to targetDateTime while keeping its duration, then re-reads it through
    /// the id returned by UpdateItem so the caller holds the server's state after the change.
    /// </summary>
    private Appointment UpdateAppointmentDateTime(DateTime targetDateTime, Appointment occurrenceAppointment)
    {
        TimeSpan duration = occurrenceAppointment.EndTime - occurrenceAppointment.StartTime;
        Property propertyStart = new Property(AppointmentPropertyPath.StartTime, targetDateTime);
        Property propertyEnd = new Property(AppointmentPropertyPath.EndTime, targetDateTime + duration);
        List<Property> updatedProperties = new List<Property> { propertyStart, propertyEnd };
        ItemId insertedItemId = this.service.UpdateItem(new ItemChange(occurrenceAppointment.ItemId, updatedProperties), 0);

        return this.service.GetAppointment(insertedItemId, 0);
    }

    /// <summary>
    /// Returns null when the occurrence does not exist; every other service error is rethrown.
    /// </summary>
    private Appointment GetAppointment(OccurrenceItemId occurrenceItemId)
    {
        try
        {
            return this.service.GetAppointment(occurrenceItemId, 0);
        }
        catch (ServiceRequestException e)
        {
            if ("ErrorItemNotFound".Equals(e.ResponseCode))
            {
                return null;
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Exchange versions newer than 2007 get a server time zone definition for both start and end;
    /// a null definition leaves whatever the converter set. Exchange2007WS instead gets the
    /// configured standard time zone and ignores inputTimeZoneId. Any other platform gets no
    /// change.
    /// </summary>
    private void SetTimeZone(string inputTimeZoneId, ExchangeAppointmentConverter calendarItem)
    {
        if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(this.Configuration.MigrationPlatformImport))
        {
            Log.Debug("ExportSharingFolder - Generating time zone info for {0}", inputTimeZoneId);
            var definition = this.service.GetTimeZoneDefinition(inputTimeZoneId, 0);

            if (definition != null)
            {
                calendarItem.GetAppointment().StartTimeZone = definition;
                calendarItem.GetAppointment().EndTimeZone = definition;
            }
        }
        else if (this.Configuration.MigrationPlatformImport == MigrationPlatformImport.Exchange2007WS)
        {
            calendarItem.GetAppointment().MeetingTimeZone = new TimeZone(this.Configuration.Exchange2007WsTimeZone.ConvertEnum<StandardTimeZone>());
        }
    }

    private string ResolveSeriesTimeZone(InternalCalendar calendar, InternalAppointment appointment)
    {
        // The calendar may be null; the null-conditional passes a null zone id for it.
        return TimeZoneUtil.ResolveSeriesTimeZoneId(appointment.WindowsTzId, appointment.TzId, calendar?.TzId, this.GetDefaultTimeZone());
    }

    /// <summary>
    /// Uses the zone loaded from the mailbox only when the option is on and a value was found.
    /// Example: option on but no matching entry gives Exchange2010WsTimeZone.
    /// </summary>
    private string GetDefaultTimeZone()
    {
        if (this.Configuration.ExchangeWsUseCalendarTimezone && !string.IsNullOrEmpty(this.timeZoneId))
        {
            return this.timeZoneId;
        }
        return this.Configuration.Exchange2010WsTimeZone;
    }

    private TableEntry[] GetAppointmentEntries(InternalCalendar calendar, IDbAccess dbAccess)
    {
        // System folders use calendar name only - there can be only one - use the export calendar sourceId if available
        if (!string.IsNullOrEmpty(calendar.CalendarSourceId))
        {
            Log.Trace("GetAppointmentEntries - Exported by source Id {0}", calendar.CalendarSourceId);
            // Entries are filtered on the exportsource column with the calendar's source id.
            return dbAccess.GetEntries("true", this.userImportName, "exportsource", calendar.CalendarSourceId);
        }
        else
        {
            Log.Trace("GetAppointmentEntries - Exported by name {0}", calendar.Name);
            // Without a source id the filter is the calendar column matched against the calendar
            // name.
            return dbAccess.GetEntries("true", this.userImportName, "calendar", calendar.Name);
        }
    }
}
