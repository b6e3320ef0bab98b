using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using ItemAttachment = MelveVia.Migrate.Migration.Core.ItemAttachment;

/// <summary>
/// The calendar pass's entry and the steps its appointment import calls: every stored calendar of
/// the user is imported into its Exchange calendar folder, its sharing entries are set on that
/// folder, appointments get their attachments and their series exceptions.
/// </summary>
internal sealed partial class CalendarImporter
{
    /// <summary>The calendar roaming dictionary's key holding the mailbox calendar's Windows zone id.</summary>
    private static class FolderRoamingDictionaryElementName
    {
        public const string TimeZoneId = nameof(TimeZoneId);
    }

    /// <summary>
    /// Imports every calendar stored for the user. With no stored calendar record, the main
    /// calendar alone is imported, so appointments saved without a calendar record still land.
    /// </summary>
    public void ProcessCalendar(IUserStatistics userStats)
    {
        this.LoadUserTimeZone();

        var calendars = new List<InternalCalendar>();
        foreach (TableEntry row in DbAccessFactory.Create(this.Configuration, typeof(InternalCalendar), this.userImportName).GetEntries("UserId", this.userImportName))
        {
            var calendar = new InternalCalendar(this.Configuration, this.userImportName);
            if (calendar.Load(row.Id))
            {
                calendars.Add(calendar);
            }
        }

        if (calendars.Count == 0)
        {
            calendars.Add(new InternalCalendar(this.Configuration, this.userImportName) { Name = InternalCalendar.MAIN_CALENDAR });
        }

        foreach (InternalCalendar calendar in calendars)
        {
            string name = string.IsNullOrEmpty(calendar.Name) ? InternalCalendar.MAIN_CALENDAR : calendar.Name;
            Log.Debug("ProcessCalendar - calendar {0}", name);
            FolderId folderId = this.mappingService.GetMainCalendarFolder(name);
            this.ImportCalendar(userStats, calendar, folderId);
            this.ImportCalendarSharing(userStats, calendar, folderId);
        }
    }

    /// <summary>
    /// Sets each stored sharing entry ("address:mask:level") on the calendar folder. Entries that
    /// do not parse are skipped.
    /// </summary>
    private void ImportCalendarSharing(IUserStatistics userStats, InternalCalendar calendar, FolderId folderId)
    {
        if (calendar.SharedUsers == null || calendar.SharedUsers.Count == 0)
        {
            return;
        }

        CalendarFolder calendarFolder = this.LoadUserCalendarFolder(folderId);
        calendarFolder.PermissionSet ??= new CalendarPermissionSet();
        foreach (string entry in calendar.SharedUsers)
        {
            SharedUser sharedUser = SharedUser.FromString(entry);
            if (sharedUser == null)
            {
                Log.Debug("ImportCalendarSharing - skipping entry {0}", entry);
                continue;
            }

            // Default and anonymous entries carry no address; a set holding only those is the
            // folder's untouched default.
            bool emptyPermissionSet = calendarFolder.PermissionSet.Permissions.Count == 0;
            bool hasDefaultPermissions = calendarFolder.PermissionSet.Permissions.All(p => string.IsNullOrEmpty(p.UserId?.PrimarySmtpAddress));
            this.ImportCalendarSharingPermission(userStats, sharedUser, calendarFolder, hasDefaultPermissions, emptyPermissionSet);
        }
    }

    private void LogCalendarFolderPermissions(CalendarFolder calendarFolder, string userId, bool emptyPermissionSet)
    {
        if (!Log.IsDebugEnabled)
        {
            return;
        }

        Log.Debug("Folder {0} permissions after adding {1} (empty set before: {2})", calendarFolder.DisplayName, userId, emptyPermissionSet);
        foreach (CalendarPermission permission in calendarFolder.PermissionSet.Permissions)
        {
            Log.Debug("  {0}: {1}, read {2}, edit {3}, delete {4}", permission.UserId?.PrimarySmtpAddress ?? "Default", permission.Level, permission.ReadItems, permission.EditItems, permission.DeleteItems);
        }
    }

    /// <summary>
    /// Recreates the stored item's attachments on the Exchange item; one attachment failing is
    /// logged and the others go on.
    /// </summary>
    private void ImportAttachmentsToItem(IHasAttachments item, string parentItemId)
    {
        if (!item.HasAttachments)
        {
            return;
        }

        foreach (ItemAttachment attachment in item.Attachments)
        {
            try
            {
                this.AddAttachment(attachment, parentItemId, item.GetType().Name);
            }
            catch (Exception e)
            {
                Log.Warn("ImportAttachmentsToItem - attachment {0} of item {1} failed: {2}", attachment.FileName, parentItemId, e.Message);
            }
        }
    }

    /// <summary>
    /// After a series is created: stored exception pairs update or delete the matching
    /// occurrences; without pairs, the rule's EXDATE and RDATE lines are applied.
    /// </summary>
    private void ExportSharingFolders(InternalAppointment appointment, FolderId folderId, ItemId item, ExchangeAppointmentConverter element, string itemTimeZone)
    {
        if (string.IsNullOrEmpty(appointment.RecurranceRule) || element.GetAppointment().Recurrence == null)
        {
            return;
        }

        List<ICalHelper.ExceptionPair> pairs = ICalHelper.GetExceptionPairs(
            appointment.RecurranceRule.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        if (pairs.Count > 0)
        {
            this.UpdateSeriesExceptions(pairs, item, appointment, itemTimeZone);
        }
        else
        {
            this.ApplyRecurrenceExceptions(appointment, folderId, item, element);
        }
    }
}
