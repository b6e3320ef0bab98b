using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Google.Apis.Calendar.v3.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.Coop;
using Event = Google.Apis.Calendar.v3.Data.Event;

namespace MelveVia.Migrate.Migration.Google
{
    // The event half of the calendar importer: duplicate checks against the events read from the
    // destination, the clean-up an event gets before it is sent, the single-event send used when
    // a batch item fails, shared-user ACLs and the key of an attachment document.
    internal sealed partial class GoogleCalendarImporter
    {
        /// <summary>
        /// An appointment already in the destination, found by its migration id or by its iCal UID
        /// in the same calendar, gives a 201 result and is not sent again. Otherwise null.
        /// </summary>
        private BatchResult GetBatchResultIfAlreadyExists(string calendarId, GoogleAppointment appointment)
        {
            var entryId = appointment.GetEntryId();
            if (!string.IsNullOrEmpty(entryId) && _existingAppointments.ContainsKey(entryId))
            {
                return new BatchResult(entryId, (int)HttpStatusCode.Created, "Already Exists");
            }

            var iCalUid = appointment.GetGoogleEvent()?.ICalUID;
            if (!string.IsNullOrEmpty(iCalUid) && _existingIcalAppointments.ContainsKey(BuildIcalKey(calendarId, iCalUid)))
            {
                return new BatchResult(entryId, (int)HttpStatusCode.Created, "Already Exists");
            }

            return null;
        }

        /// <summary>
        /// Clears what the import call rejects: the source event id (the destination makes its
        /// own), attendees without an address or listed twice, an organizer without an address,
        /// reminder overrides beside the default reminders, and attachments without a file URL.
        /// An event without an iCal UID gets one from its migration id.
        /// </summary>
        private void SanitizeEventForMigration(string calendarId, GoogleAppointment appointment)
        {
            var evt = appointment.GetGoogleEvent();
            if (evt == null)
            {
                return;
            }

            evt.Id = null;
            if (string.IsNullOrEmpty(evt.ICalUID))
            {
                evt.ICalUID = appointment.GetEntryId();
            }

            if (evt.Attendees != null)
            {
                evt.Attendees = evt.Attendees
                    .Where(attendee => !string.IsNullOrWhiteSpace(attendee?.Email))
                    .GroupBy(attendee => attendee.Email.Trim(), StringComparer.OrdinalIgnoreCase)
                    .Select(group => group.First())
                    .ToList();
            }

            if (evt.Organizer != null && string.IsNullOrWhiteSpace(evt.Organizer.Email))
            {
                evt.Organizer = null;
            }

            if (evt.Reminders?.UseDefault == true)
            {
                evt.Reminders.Overrides = null;
            }

            if (evt.Attachments != null)
            {
                evt.Attachments = evt.Attachments.Where(attachment => !string.IsNullOrEmpty(attachment?.FileUrl)).ToList();
            }

            _logger.Trace("Sanitized event {EntryId} for calendar {CalendarId}", appointment.GetEntryId(), calendarId);
        }

        /// <summary>
        /// Sends one appointment on its own, after a batch answer that may be temporary or on the
        /// translated path. When the send fails, an event with the same iCal UID that is already in
        /// the calendar counts as imported (201); otherwise the result is a 500 with the error.
        /// </summary>
        private BatchResult GetAppointmentResultItem(string calendarId, GoogleAppointment appointment, BatchResult result,
            bool isAlternateImport, bool lookUpExisting)
        {
            result ??= new BatchResult { Id = appointment.GetEntryId() };
            try
            {
                SendEvent(calendarId, appointment);
                _logger.Debug("Appointment: {ResultId} imported successfully", result.Id);
                result.Code = (int)HttpStatusCode.OK;
                result.Reason = "Created";
            }
            catch (Exception ex)
            {
                var iCalUid = appointment.GetGoogleEvent()?.ICalUID;
                if ((isAlternateImport || lookUpExisting) && !string.IsNullOrEmpty(iCalUid))
                {
                    try
                    {
                        var service = _googleCalendarServiceFactory.Calendar(_googleAdmin, false);
                        if (FindEventByICalUid(service, calendarId, iCalUid) != null)
                        {
                            result.Code = (int)HttpStatusCode.Created;
                            result.Reason = "Already Exists";
                            return result;
                        }
                    }
                    catch (Exception lookupException)
                    {
                        _logger.Debug(lookupException, "Unable to look up event {ICalUid} after a failed import", iCalUid);
                    }
                }

                _logger.Warn(ex, "Appointment: {ResultId} failed: {ExMessage}", result.Id, ex.Message);
                result.Code = (int)HttpStatusCode.InternalServerError;
                result.Reason = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Shares the calendar with one user from the source sharing list. For a Coop migration the
        /// user is resolved to the destination address (an unmapped user is skipped); otherwise the
        /// domain replacement of the configuration applies. Notifications are not sent.
        /// </summary>
        private void CreateCalendarAclForSharedUser(SharedUser sharedUser, CalendarListEntry googleEntry, bool asResource)
        {
            var email = sharedUser?.EmailAddress;
            if (string.IsNullOrEmpty(email) || googleEntry == null)
            {
                return;
            }

            if (_configuration.IsCoop)
            {
                var resolution = ResolveDestinationUser(email);
                if (resolution.Status != CoopResolutionStatus.Mapped || string.IsNullOrEmpty(resolution.Email))
                {
                    _logger.Warn("No destination user for calendar ACL holder {SourceEmail} ({Status}); skipped", email, resolution.Status);
                    return;
                }

                email = resolution.Email;
            }
            else
            {
                DomainReplacer.ReplaceDomainAddreses(ref email, DomainReplacementType.Email, _configuration);
            }

            var rule = new AclRule
            {
                Role = Role(sharedUser),
                Scope = new AclRule.ScopeData { Type = "user", Value = email }
            };
            var insert = _googleCalendarServiceFactory.Calendar(_googleAdmin, asResource).Acl.Insert(rule, googleEntry.Id);
            insert.SendNotifications = false;
            insert.ExecuteWithRetry(_configuration);
            _logger.Debug("Shared calendar {CalendarId} with {Email} as {Role}", googleEntry.Id, email, rule.Role);
        }

        /// <summary>
        /// The id of the Drive document made for an appointment attachment: a hash of the event
        /// title, organizer, start, file name and size, so the same attachment of the same event
        /// maps to the same document on every run.
        /// </summary>
        private static string BuildAppointmentAttachmentTitle(string title, string fromAddress, string startDate,
            string fileName, long length)
        {
            var key = string.Join("|", title ?? string.Empty, fromAddress ?? string.Empty, startDate ?? string.Empty,
                fileName ?? string.Empty, length.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return "AppointmentAttachment_" + Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
        }
    }
}
