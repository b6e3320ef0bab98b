/*
 * Carries the settings for a restore job, grouped per content kind: mails, documents, calendars
 * and appointments, contacts, and chat attachments. Each kind has a restore id, an endpoint and a
 * count of items to process. Every property except the folder skip list carries the BackupRestore
 * marker. ToString flattens most of it into one line of key=value pairs.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.ConfigSection
{
    public class BackupRestoreSettings
    {
        [BackupRestore]
        public String RestoreIdentifier { get; set; }

        [BackupRestore]
        public String SourceUserName { get; set; }

        [BackupRestore]
        public String MailsEndpoint { get; set; }

        [BackupRestore]
        public String DocumentsEndpoint { get; set; }

        [BackupRestore]
        public String AppointmentsEndpoint { get; set; }

        [BackupRestore]
        public String CalendarsEndpoint { get; set; }

        /// <summary>
        /// The ToProcess counts are nullable, so "no count known" is null rather than 0;
        /// interpolating a null count in ToString prints an empty value.
        /// </summary>
        [BackupRestore]
        public long? DocumentsToProcess { get; set; }

        [BackupRestore]
        public String MailsRestoreId { get; set; }

        [BackupRestore]
        public long? MailsToProcess { get; set; }

        [BackupRestore]
        public String DocumentsRestoreId { get; set; }

        /// <summary>
        /// Calendars and appointments share one restore id, while each of them has its own endpoint
        /// and count.
        /// </summary>
        [BackupRestore]
        public String CalendarsAndAppointmentsRestoreId { get; set; }

        /// <summary>
        /// Non-nullable, so an unset start time holds DateTime.MinValue rather than null.
        /// </summary>
        [BackupRestore]
        public DateTime RestoreJobStartTime { get; set; }

        [BackupRestore]
        public String CalendarsPrefix { get; set; }

        [BackupRestore]
        public long? AppointmentsToProcess { get; set; }

        [BackupRestore]
        public long? CalendarsToProcess { get; set; }

        [BackupRestore]
        public String ContactsRestoreId { get; set; }

        [BackupRestore]
        public String ContactsEndpoint { get; set; }

        [BackupRestore]
        public String ContactLabel { get; set; }

        [BackupRestore]
        public long? ContactsToProcess { get; set; }

        [BackupRestore]
        public String ChatAttachmentsRestoreId { get; set; }

        [BackupRestore]
        public String ChatAttachmentsEndpoint { get; set; }

        [BackupRestore]
        public long? ChatAttachmentsToProcess { get; set; }

        /// <summary>
        /// The only property without the BackupRestore marker, and the only one left out of
        /// ToString.
        /// </summary>
        public List<String> FoldersToSkipCountingInStatistics { get; set; }

        /// <summary>
        /// Null strings and null counts print as nothing after '='. The calendars-and-appointments
        /// id prints under the key CalendarsAndAppointments, not the property's full name. The
        /// separators vary from ", " to "; " to ";" along the line, so a parser must accept all
        /// three.
        /// </summary>
        public override string ToString()
        {
            return $"RestoreIdentifier={RestoreIdentifier}, " +
                   $"User={SourceUserName}, " +
                   $"DocumentsToProcess={DocumentsToProcess}; " +
                   $"MailsToProcess={MailsToProcess}; " +
                   $"AppointmentsToProcess={AppointmentsToProcess}; " +
                   $"CalendarsToProcess={CalendarsToProcess}; " +
                   $"DocumentsRestoreId={DocumentsRestoreId}; " +
                   $"MailsRestoreId={MailsRestoreId}; " +
                   $"CalendarsAndAppointments={CalendarsAndAppointmentsRestoreId}; " +
                   $"DocumentsEndpoint={DocumentsEndpoint}; " +
                   $"MailsEndpoint={MailsEndpoint}; " +
                   $"AppointmentsEndpoint={AppointmentsEndpoint}; " +
                   $"CalendarsEndpoint={CalendarsEndpoint}; " +
                   $"RestoreJobStartTime={RestoreJobStartTime}; " +
                   $"CalendarsPrefix={CalendarsPrefix};" +
                   $"ContactsRestoreId={ContactsRestoreId};" +
                   $"ContactsEndpoint={ContactsEndpoint};" +
                   $"ContactLabel={ContactLabel};" +
                   $"ContactsToProcess={ContactsToProcess};" +
                   $"ChatAttachmentsRestoreId={ChatAttachmentsRestoreId};" +
                   $"ChatAttachmentsEndpoint={ChatAttachmentsEndpoint};" +
                   $"ChatAttachmentsToProcess={ChatAttachmentsToProcess}";

        }

    }
}
