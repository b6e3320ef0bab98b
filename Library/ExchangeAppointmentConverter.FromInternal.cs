using System;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;
using Appointment = Independentsoft.Exchange.Appointment;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;
using Sensitivity = Independentsoft.Exchange.Sensitivity;

/// <summary>
/// The import direction: one stored appointment to one Exchange appointment, the reverse of
/// ToInternalAppointment. The recurrence is not set here; ExpandToAppointments adds it per
/// pattern.
/// </summary>
internal sealed partial class ExchangeAppointmentConverter
{
    /// <param name="timeZoneId">the series' Windows zone id, used to place all-day midnights</param>
    /// <param name="index">the element's number within the expansion (0 for a single item)</param>
    public static ExchangeAppointmentConverter FromInternalAppointment(Configuration config, InternalAppointment appointment, string timeZoneId, int index)
    {
        var converter = new ExchangeAppointmentConverter(appointment.Id, index);
        var item = new Appointment
        {
            Subject = appointment.Title,
            Location = appointment.Location,
            IsAllDayEvent = appointment.AllDay,
            // All-day midnights are the series zone's local midnights; timed values are stored in
            // UTC already.
            StartTime = appointment.AllDay ? ToUtcWhenMidnight(appointment.StartDate, timeZoneId) : appointment.StartDate,
            EndTime = appointment.AllDay ? ToUtcWhenMidnight(appointment.EndDate, timeZoneId) : appointment.EndDate,
            Sensitivity = appointment.Private ? Sensitivity.Private : Sensitivity.Normal,
            ReminderIsSet = appointment.Reminder,
            ReminderMinutesBeforeStart = appointment.Reminder ? appointment.ReminderTime : 0,
            State = (appointment.ExchangeIsMeeting ? 1 : 0) | (appointment.IsOwner ? 0 : 2),
        };

        if (!string.IsNullOrEmpty(appointment.HtmlContent))
        {
            item.Body = new Body(appointment.HtmlContent, BodyType.Html);
        }
        else if (!string.IsNullOrEmpty(appointment.TextContent))
        {
            item.Body = new Body(appointment.TextContent, BodyType.Text);
        }

        // A conference join link not already in the body is added to it, so it stays reachable.
        if (HasConferenceLink(appointment))
        {
            var uri = appointment.ConferenceData.EntryPoints.First().Uri;
            if (item.Body == null)
            {
                item.Body = new Body(uri, BodyType.Text);
            }
            else if (item.Body.Text == null || !item.Body.Text.Contains(uri))
            {
                item.Body.Text += item.Body.Type == BodyType.Html ? $"<p><a href=\"{uri}\">{uri}</a></p>" : Environment.NewLine + uri;
            }
        }

        if (!string.IsNullOrEmpty(appointment.FromAddress))
        {
            var organizer = appointment.FromAddress;
            DomainReplacer.ReplaceDomainAddreses(ref organizer, DomainReplacementType.Email, config, null);
            item.Organizer = new Mailbox(organizer, string.IsNullOrEmpty(appointment.FromName) ? organizer : appointment.FromName);
        }

        foreach (var address in appointment.ToList)
        {
            AddAttendee(config, address, item.RequiredAttendees);
        }

        foreach (var address in appointment.CcList)
        {
            AddAttendee(config, address, item.OptionalAttendees);
        }

        foreach (var address in appointment.ResourceList)
        {
            AddAttendee(config, address, item.Resources);
        }

        if (appointment.Categories != null)
        {
            foreach (var category in appointment.Categories.Where(c => !string.IsNullOrEmpty(c.Name)))
            {
                item.Categories.Add(category.Name);
            }
        }

        // The free/busy kinds Exchange knows map by name; the others follow ShowBusy.
        item.BusyStatus = appointment.FreeBusyType switch
        {
            FreeBusyType.Free => BusyStatus.Free,
            FreeBusyType.Tentative => BusyStatus.Tentative,
            FreeBusyType.Busy => BusyStatus.Busy,
            FreeBusyType.OutOfOffice => BusyStatus.OutOfOffice,
            FreeBusyType.WorkingElsewhere => BusyStatus.WorkingElsewhere,
            _ => appointment.ShowBusy ? BusyStatus.Busy : BusyStatus.Free,
        };

        // The meeting's clean global id: the exported one when the item came from Exchange,
        // otherwise one built from the common id, so later passes find the item again.
        var cleanGlobalObjectId = appointment.ExchangeCleanGlobalObjectId;
        if (string.IsNullOrEmpty(cleanGlobalObjectId) && !string.IsNullOrEmpty(appointment.CommonId))
        {
            cleanGlobalObjectId = BuildGlobalObjectId(appointment.CommonId, appointment.StartDate.Date);
        }

        if (!string.IsNullOrEmpty(cleanGlobalObjectId))
        {
            item.ExtendedProperties.Add(new ExtendedProperty(PropertyDefinitions.SensitivityIdA, cleanGlobalObjectId));
        }

        if (appointment.ExchangeIsMeeting)
        {
            item.ExtendedProperties.Add(new ExtendedProperty(PropertyDefinitions.ReminderSignalTimeId, appointment.ExchangeIsInvitesSent.ToString()));
        }

        converter.SetAppointment(item);
        converter.MessageSize = (appointment.HtmlContent?.Length ?? 0) + (appointment.TextContent?.Length ?? 0) + (appointment.Title?.Length ?? 0);
        return converter;
    }
}
