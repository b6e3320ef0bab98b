/*
 * Reads items from a PST file and writes them into the migration's internal store, with calendar
 * appointments as the concrete case. ItemExporter.ExportPst opens the PST and walks each top-level
 * folder tree recursively. For every folder whose container class matches, it first calls
 * ExportFolder, then hands each visible, non-system item of the requested message class to the
 * abstract ExportItem. AppointmentExporter implements both: ExportFolder saves a calendar record,
 * and ExportItem skips items already in migration history or already seen in this run, converts
 * the rest to InternalAppointment, and records a per-item result and statistics. An empty calendar
 * name marks the special top-level folder, and both classes map it to the main calendar.
 */
using System;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Pst;
using Independentsoft.Pst;
using NLog;
using Exception = System.Exception;
using Folder = Independentsoft.Pst.Folder;
using ResponseStatus = Independentsoft.Pst.ResponseStatus;

#region AppointmentExporter

/// <summary>
/// One instance exports the appointments of a single user and keeps state across items: the
/// processed-key set, the last converted appointment and the inherited SavedCount.
/// </summary>
internal sealed class AppointmentExporter : ItemExporter<Appointment>
{
    /// <summary>
    /// Keys this instance has already handled. Add returns false for a repeat, and ExportItem then
    /// returns without writing a result or touching statistics.
    /// </summary>
    private readonly HybridSet<string> _processedKeys = new HybridSet<string>(false);

    /// <summary>
    /// The user's ImportName becomes the user id for the base class and for _userId, which every
    /// key, store lookup and result record below uses.
    /// </summary>
    public AppointmentExporter(Configuration configuration, UserConfiguration user, IUserStatistics userStatistics) : base(configuration, user.ImportName)
    {
        _user = user;
        _userId = user.ImportName;
    }

    private static readonly Logger Log = LogManager.GetLogger(StringTable.GetString(2053071837));

    /// <summary>
    /// Formats the item id and user id with a format string from the string table. ExportItem and
    /// ConvertAppointment both pass the base64 entry id, so the history check, the existence check
    /// and the saved item all use the same key.
    /// </summary>
    public string BuildItemKey(string itemId, string userId)
    {
        return string.Format(StringTable.GetString(2053071815), itemId, userId);
    }

    /// <summary>
    /// Called once per matching folder, before its items are exported; only the calendar record is
    /// written and the folder contents are not read here.
    /// </summary>
    public override void ExportFolder(Folder folder, string calendarName)
    {
        SaveCalendar(calendarName);
    }

    public override void ExportItem(Appointment appointment, IUserStatistics userStatistics, Folder folder, string calendarName)
    {
        ItemResultExport result;
        // The key comes from the PST entry id; ConvertAppointment stores the item under the same
        // key, so the existence check below finds an item saved by an earlier run.
        var itemKey = BuildItemKey(Convert.ToBase64String(appointment.EntryId), _userId);
        Log.Debug<string>(StringTable.GetString(2053071841), itemKey);

        if (itemKey == null)
        {
            Log.Warn(StringTable.GetString(2053071362));

            return;
        }

        // Items already in migration history are reported through ItemResult as already migrated
        // and return before the result object is built or the key is added to _processedKeys.
        if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userId, itemKey))
        {
            Log.Debug<string>(StringTable.GetString(2053071483), itemKey);
            ItemResult.SaveAlreadyMigratedResult(_configuration, userStatistics, itemKey, _userId, MessageType.Appointment, true, true, StringTable.GetString(2053071545));

            return;
        }

        result = new ItemResultExport(_configuration, _userId)
        {
            Id = itemKey,
            UserId = _userId,
            DetailedType = MessageType.Appointment.ToString()
        };

        // A second item with a key already seen in this run returns here, so only the first copy
        // is converted and recorded.
        if (!_processedKeys.Add(itemKey))
        {
            return;
        }

        // Starts true so the "already exists" branch, which never calls Save, still writes a
        // success result and counts it.
        var saved = true;

        try
        {
            if (!AppointmentExists(itemKey, _userId))
            {
                _appointmentMessage = ConvertAppointment(appointment, _userId);

                // Appointments outside the configured date range return without a result record
                // and without changing either statistics counter.
                if (!AppointmentFilter.CheckAppointmentDateIsInRange(_configuration, _appointmentMessage))
                {
                    return;
                }

                // An empty name means the item came from the special top-level folder, so it goes
                // to the main calendar, matching the record SaveCalendar writes for that case.
                _appointmentMessage.CalendarName = calendarName == string.Empty ? InternalCalendar.MAIN_CALENDAR : calendarName;
                result.Details = string.Format(StringTable.GetString(2053071534), _appointmentMessage.Title);
                saved = _appointmentMessage.Save();
                SavedCount++;
            }
            else
            {
                result.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                result.Reason = StringTable.GetString(2053071569);
            }

            // When Save returns false, no result is written and neither the success nor the
            // failure counter changes.
            if (saved)
            {
                result.Save(true);

                userStatistics.AppointmentExportSuccess++;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the existence check, conversion or save becomes a failure result
            // carrying the exception message. The key stays in _processedKeys, so the item is not
            // tried again in this run.
            userStatistics.AppointmentExportFailure++;
            result.Code = ItemResult.RESULT_FAILURE;
            result.Reason = ex.Message;
            result.Save(true);

            Log.Warn<string>(StringTable.GetString(2053071600), itemKey);
        }
    }

    /// <summary>
    /// With an empty name, the id joins the user's import name, a string-table separator and the
    /// import domain, and the name is the main calendar. Otherwise the folder name is both id and
    /// name: a subfolder "Holidays" gives Id and Name "Holidays", so two folders with the same
    /// display name share one calendar id.
    /// </summary>
    private void SaveCalendar(string calendarName)
    {
        var calendar = new InternalCalendar(_configuration, _userId)
        {
            UserId = _userId
        };

        if (calendarName == string.Empty)
        {
            calendar.Id = _user.ImportName + StringTable.GetString(2053078314) + _configuration.ImportDomain;
            calendar.Name = InternalCalendar.MAIN_CALENDAR;
        }
        else
        {
            calendar.Id = calendarName;
            calendar.Name = calendarName;
        }

        calendar.Save();
    }

    /// <summary>
    /// Builds an appointment holding only the key and asks the store whether an item with that id
    /// exists for the user.
    /// </summary>
    private bool AppointmentExists(string itemKey, string userId)
    {
        var existing = new InternalAppointment(_configuration, userId)
        {
            Id = itemKey
        };

        return existing.Exists();
    }

    /// <summary>
    /// Maps PST appointment fields onto a new InternalAppointment. Dates and time zone are set
    /// before the recurrence block, because BuildICalRecurrence reads them from appointmentItem.
    /// </summary>
    private InternalAppointment ConvertAppointment(Appointment appointment, string userId)
    {
        var appointmentItem = new InternalAppointment(_configuration, userId)
        {
            Id = BuildItemKey(Convert.ToBase64String(appointment.EntryId), userId),
            Title = !string.IsNullOrEmpty(appointment.Subject) ? appointment.Subject : appointment.ToString()
        };


        // A 16-byte Guid is formatted as a System.Guid string, and any other length is
        // base64-encoded. Either form is then passed through GetCommonId.
        if (appointment.Guid != null)
        {
            if (appointment.Guid.Length == 16)
            {
                appointmentItem.CommonId = InternalAppointment.GetCommonId(_configuration, new Guid(appointment.Guid).ToString());
            }
            else
            {
                appointmentItem.CommonId = InternalAppointment.GetCommonId(_configuration, Convert.ToBase64String(appointment.Guid));
            }
        }

        // The sender name falls back to the address. With no address, both fields become empty
        // strings.
        if (!string.IsNullOrEmpty(appointment.SenderEmailAddress))
        {
            appointmentItem.FromAddress = appointment.SenderEmailAddress;
            appointmentItem.FromName = string.IsNullOrEmpty(appointment.SenderName) ? appointmentItem.FromAddress : appointment.SenderName;
        }
        else
        {
            appointmentItem.FromName = string.Empty;
            appointmentItem.FromAddress = string.Empty;
        }

        if (!string.IsNullOrEmpty(appointment.Location))
        {
            appointmentItem.Location = appointment.Location;
        }

        // The two checks after this one fill whatever is still empty. After them, HtmlContent is
        // never null: it holds BodyHtmlText or an empty string.
        if (appointment.Body != null)
        {
            appointmentItem.HtmlContent = appointment.BodyHtmlText;
            appointmentItem.TextContent = appointment.Body;
        }

        if (string.IsNullOrEmpty(appointmentItem.TextContent) && !string.IsNullOrEmpty(appointment.Body))
        {
            appointmentItem.TextContent = appointment.Body;
        }

        if (string.IsNullOrEmpty(appointmentItem.HtmlContent))
        {
            appointmentItem.HtmlContent = !string.IsNullOrEmpty(appointment.BodyHtmlText) ? appointment.BodyHtmlText : string.Empty;
        }

        appointmentItem.AllDay = appointment.IsAllDayEvent;
        appointmentItem.StartDate = appointment.StartTime;
        appointmentItem.EndDate = appointment.EndTime;
        // Only Personal sensitivity marks the item private; every other sensitivity leaves it
        // public.
        appointmentItem.Private = appointment.Sensitivity == Independentsoft.Pst.Sensitivity.Personal;

        // None, Accepted, Organized and Tentative count as accepted; any other response status
        // sets Accepted to false.
        if (appointment.ResponseStatus == ResponseStatus.None || appointment.ResponseStatus == ResponseStatus.Accepted || appointment.ResponseStatus == ResponseStatus.Organized || appointment.ResponseStatus == ResponseStatus.Tentative)
        {
            appointmentItem.Accepted = true;
        }
        else
        {
            appointmentItem.Accepted = false;
        }

        // Each category name becomes a ColoredCategory with only its Name set.
        if (appointment.Categories != null)
        {
            appointmentItem.Categories = appointment.Categories.Select(category => new ColoredCategory { Name = category }).ToList();
        }

        // Reminder fields are set only when the PST item overrides the default. Otherwise they
        // keep InternalAppointment's own values. The minutes are cast to int.
        if (appointment.ReminderOverrideDefault)
        {
            appointmentItem.Reminder = true;
            appointmentItem.ReminderTime = (int)appointment.ReminderMinutesBeforeStart;
        }

        // Cc and Bcc recipients both go to the Cc list. Recipients of any type other than Cc, Bcc,
        // To or Resource are dropped.
        foreach (var recipient in appointment.Recipients)
        {
            if (recipient.RecipientType == Independentsoft.Pst.RecipientType.Cc || recipient.RecipientType == Independentsoft.Pst.RecipientType.Bcc)
            {
                appointmentItem.AddCc(GetRecipientAddress(recipient));
            }

            if (recipient.RecipientType == Independentsoft.Pst.RecipientType.To)
            {
                appointmentItem.AddTo(GetRecipientAddress(recipient));
            }

            if (recipient.RecipientType == Independentsoft.Pst.RecipientType.Resource)
            {
                appointmentItem.AddResource(GetRecipientAddress(recipient));
            }
        }

        // A busy status not listed here leaves FreeBusyType and ShowBusy at their defaults.
        // Tentative is mapped as not showing busy.
        switch (appointment.BusyStatus)
        {
            case BusyStatus.Busy:
            {
                appointmentItem.FreeBusyType = FreeBusyType.Busy;
                appointmentItem.ShowBusy = true;

                break;
            }
            case BusyStatus.Free:
            {
                appointmentItem.FreeBusyType = FreeBusyType.Free;
                appointmentItem.ShowBusy = false;

                break;
            }
            case BusyStatus.Working:
            {
                appointmentItem.FreeBusyType = FreeBusyType.WorkingElsewhere;
                appointmentItem.ShowBusy = true;

                break;
            }
            case BusyStatus.OutOfOffice:
            {
                appointmentItem.FreeBusyType = FreeBusyType.OutOfOffice;
                appointmentItem.ShowBusy = true;

                break;
            }
            case BusyStatus.Tentative:
            {
                appointmentItem.FreeBusyType = FreeBusyType.Tentative;
                appointmentItem.ShowBusy = false;

                break;
            }
        }

        // Uses the zone string directly if it is a WindowsMap key, or else converts it with
        // WindowsIdFromDisplay. If that yields null, it falls back to the configured export time
        // zone, and if that is not a key either, it searches OlsonMap for an entry whose
        // WindowsDisplayName equals it. TzId is set only when the final id is a WindowsMap key.
        if (appointment.TimeZone != null && !string.IsNullOrEmpty(appointment.TimeZone))
        {
            var windowsTzId = TimeZoneUtil.WindowsMap.ContainsKey(appointment.TimeZone) ? appointment.TimeZone : TimeZoneUtil.WindowsIdFromDisplay(appointment.TimeZone);

            if (windowsTzId == null)
            {
                windowsTzId = _configuration.Exchange2007WsExportTimeZone;

                if (!TimeZoneUtil.WindowsMap.ContainsKey(windowsTzId))
                {
                    var detail = TimeZoneUtil.OlsonMap.Values.FirstOrDefault(zone => zone.WindowsDisplayName.Equals(windowsTzId));

                    if (detail != null)
                    {
                        windowsTzId = detail.WindowsName;
                    }
                }
            }

            appointmentItem.WindowsTzId = windowsTzId;

            if (TimeZoneUtil.WindowsMap.ContainsKey(appointmentItem.WindowsTzId))
            {
                appointmentItem.TzId = TimeZoneUtil.WindowsMap[appointmentItem.WindowsTzId];
            }
        }

        if (appointment.IsRecurring)
        {
            // Without a non-empty recurrence blob, or when no rule is built, a recurring item is
            // saved with no recurrence rule.
            var recurrenceBlob = ExtendedPropertyHelper.GetReccurenceBlob(appointment);

            if (recurrenceBlob != null && recurrenceBlob.Length != 0)
            {
                var icalHelper = new ExchangeWebDavICalHelper();
                var pattern = new RecurrenceParser().ParseRecurrence(recurrenceBlob);
                var rule = icalHelper.BuildICalRecurrence(appointmentItem, pattern, false, false);

                if (rule != null)
                {
                    var builder = new StringBuilder();
                    builder.Append(rule);
                    var modifiedInstances = ExtendedPropertyHelper.GetModifiedInstances(appointment);

                    // With modified instances, two lines follow the rule. The first lists the
                    // modified times and the second lists the original times, each joined by the
                    // same separator and kept in the same instance order. For two instances this
                    // gives prefix1 m1 sep m2, a Windows line end, then prefix2 o1 sep o2.
                    if (modifiedInstances.Count > 0)
                    {
                        builder.Append(StringTable.GetString(2053078306));
                        var separator = string.Empty;

                        foreach (var modifiedDate in modifiedInstances.Select(instance => instance.ModifiedDateTime))
                        {
                            builder.Append(separator);
                            builder.Append(ICalHelper.GetZTime(modifiedDate));
                            separator = StringTable.GetString(2053078353);
                        }

                        builder.AppendWindowsEndOfLine();
                        builder.Append(StringTable.GetString(2053078345));
                        separator = string.Empty;

                        foreach (var originalDate in modifiedInstances.Select(instance => instance.OriginalDateTime))
                        {
                            builder.Append(separator);
                            builder.Append(ICalHelper.GetZTime(originalDate));
                            separator = StringTable.GetString(2053078353);
                        }
                    }

                    appointmentItem.RecurranceRule = builder.ToString();

                    Log.Debug<string>(StringTable.GetString(2053078343), appointmentItem.RecurranceRule);
                }
            }
        }

        // Embedded-message attachments and those with no data are skipped. Each stored attachment
        // uses LongFileName and is marked not inline. A failure on one attachment is logged and
        // the loop goes on to the next.
        foreach (var attachment in appointment.Attachments)
        {
            if (!attachment.Method.Equals(AttachmentMethod.EmbeddedMessage) && attachment.Data != null && attachment.Data.Length != 0)
            {
                try
                {
                    Log.Debug<string>(StringTable.GetString(2053078400), attachment.FileName);
                    appointmentItem.Attachments.Add(new ItemAttachment { Content = attachment.Data, FileName = attachment.LongFileName, IsInline = false });
                }
                catch (Exception ex)
                {
                    Log.Warn<string, string>(StringTable.GetString(2053078486), attachment.FileName, ex.Message);
                }
            }
        }

        return appointmentItem;
    }

    /// <summary>
    /// Lowercases the address so the same recipient spelled with different case matches; a null
    /// address becomes an empty string.
    /// </summary>
    private static string GetRecipientAddress(Recipient recipient)
    {
        return (recipient.EmailAddress ?? string.Empty).ToLowerInvariant();
    }
}

#endregion

#region ItemExporter

/// <summary>
/// Walks a PST folder tree and passes matching items of type T0 to the subclass; subclasses supply
/// ExportFolder and ExportItem.
/// </summary>
internal abstract class ItemExporter<T0> : ItemExporterBase where T0 : Item
{
    public abstract void ExportItem(T0 item, IUserStatistics userStatistics, Folder folder, string calendarName);

    public abstract void ExportFolder(Folder folder, string calendarName);

    /// <summary>
    /// Counter for subclasses to increment; nothing in this class reads or resets it.
    /// </summary>
    protected int SavedCount;

    protected ItemExporter(Configuration configuration, string userId) : base(configuration, userId)
    {
    }

    protected ItemExporter(Configuration configuration, IUserStatistics userStatistics) : base(configuration, userStatistics)
    {
    }

    private static readonly Logger Log = LogManager.GetLogger(StringTable.GetString(2053078911));

    /// <summary>
    /// folderKey selects a name from SpecialFolderNames. The top-level folder with that display
    /// name is exported with an empty calendar name, and other top-level folders use their own
    /// names. The PstFile is disposed in the finally block even when the export throws.
    /// </summary>
    public void ExportPst(string pstPath, string folderKey, string containerClass, string messageClass)
    {
        Independentsoft.Pst.PstFile pstFile = new(pstPath);

        try
        {
            foreach (var folder in pstFile.MailboxRoot.GetFolders(false))
            {
                var isSpecialFolder = PstUserExporter.SpecialFolderNames[folderKey].Equals(folder.DisplayName);
                ExportFolderTree(folder, isSpecialFolder ? string.Empty : folder.DisplayName, containerClass, messageClass);
            }
        }
        finally
        {
            ((IDisposable) pstFile).Dispose();
        }
    }

    /// <summary>
    /// The container class is compared ignoring case. Folders that do not match are still searched
    /// for subfolders. Subfolders always get their own display name, so only top-level folders are
    /// ever given the empty calendar name.
    /// </summary>
    private void ExportFolderTree(Folder folder, string calendarName, string containerClass, string messageClass)
    {
        Log.Debug<string, string>(StringTable.GetString(2053078887), folder.DisplayName, folder.ContainerClass);

        if (containerClass.Equals(folder.ContainerClass, StringComparison.OrdinalIgnoreCase))
        {
            ExportFolder(folder, calendarName);
            var items = folder.GetItems();
            foreach (var item in items)
            {
                // Items of other types in a matching folder are skipped without a log entry.
                if (item is T0 typedItem)
                {
                    if (typedItem.IsHidden)
                    {
                        Log.Debug<byte[]>(StringTable.GetString(2053079002), typedItem.EntryId);
                    }
                    else if (typedItem.IsSystem)
                    {
                        Log.Debug<byte[]>(StringTable.GetString(2053079019), typedItem.EntryId);
                    }
                    else if (typedItem.MessageClass == null)
                    {
                        Log.Debug<byte[], string>(StringTable.GetString(2053078584), typedItem.EntryId, typedItem.MessageClass);
                    }
                    else
                    {
                        // A class matches if it equals messageClass exactly, or starts with
                        // messageClass plus a string-table suffix, compared ignoring case.
                        var isOfMessageClass = typedItem.MessageClass.Equals(messageClass) || typedItem.MessageClass.StartsWith(messageClass + StringTable.GetString(2053073251), StringComparison.InvariantCultureIgnoreCase);

                        if (isOfMessageClass)
                        {
                            // The exclusion list is checked against the item's exact class string,
                            // so only classes that already match can be excluded.
                            isOfMessageClass = !_configuration.PstExcludedItemTypes.Contains(typedItem.MessageClass);
                        }

                        if (!isOfMessageClass)
                        {
                            Log.Debug<byte[], string>(StringTable.GetString(2053078641), typedItem.EntryId, typedItem.MessageClass);
                        }
                        else
                        {
                            // The statistics object held by the base class is passed on; the
                            // exporter does not create its own.
                            ExportItem(typedItem, _userStatistics, folder, calendarName);
                        }
                    }
                }
            }
        }

        foreach (var subFolder in folder.GetFolders())
        {
            ExportFolderTree(subFolder, subFolder.DisplayName, containerClass, messageClass);
        }
    }
}

#endregion
