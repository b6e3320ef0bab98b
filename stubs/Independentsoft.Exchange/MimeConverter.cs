// Part of the stand-in for Independentsoft.Exchange (an Exchange Web Services client), which no
// registry serves. An item's MIME form, read and written through the served MimeKit: a message
// stored from its MIME content gets its fields from it, and any item without one is given one.
using MimeKit;

namespace Independentsoft.Exchange
{
    internal static class MimeConverter
    {
        /// <summary>Fills a message's missing fields from its MIME content, and its flags into fields.</summary>
        internal static void Complete(Item item)
        {
            if (!(item is Message message))
            {
                return;
            }
            message.IsRead |= message.MessageFlags.Contains(MessageFlag.Read);
            message.IsDraft |= message.MessageFlags.Contains(MessageFlag.Unsent);
            if (message.MimeContent?.Bytes == null || message.MimeContent.Bytes.Length == 0)
            {
                return;
            }
            using var stream = new MemoryStream(message.MimeContent.Bytes);
            var mime = MimeMessage.Load(stream);
            message.Subject ??= mime.Subject;
            message.From ??= mime.From.Mailboxes.Select(ToMailbox).FirstOrDefault();
            if (message.ToRecipients.Count == 0)
            {
                message.ToRecipients = mime.To.Mailboxes.Select(ToMailbox).ToList();
            }
            if (message.CcRecipients.Count == 0)
            {
                message.CcRecipients = mime.Cc.Mailboxes.Select(ToMailbox).ToList();
            }
            if (message.BccRecipients.Count == 0)
            {
                message.BccRecipients = mime.Bcc.Mailboxes.Select(ToMailbox).ToList();
            }
            message.InternetMessageId ??= string.IsNullOrEmpty(mime.MessageId) ? null : "<" + mime.MessageId + ">";
            message.InReplyTo ??= string.IsNullOrEmpty(mime.InReplyTo) ? null : "<" + mime.InReplyTo + ">";
            if (message.SentTime == default && mime.Date != DateTimeOffset.MinValue)
            {
                message.SentTime = mime.Date.UtcDateTime;
            }
            if (message.ReceivedTime == default)
            {
                message.ReceivedTime = message.SentTime == default ? DateTime.UtcNow : message.SentTime;
            }
            if (message.Body == null)
            {
                message.Body = mime.HtmlBody != null ? new Body(mime.HtmlBody, BodyType.Html) : new Body(mime.TextBody ?? string.Empty, BodyType.Text);
            }
            if (message.Attachments.Count == 0)
            {
                var index = 0;
                foreach (var part in mime.Attachments.OfType<MimePart>())
                {
                    using var content = new MemoryStream();
                    part.Content?.DecodeTo(content);
                    var attachment = new FileAttachment(content.ToArray(), part.FileName ?? "attachment" + ++index)
                    {
                        ContentType = part.ContentType.MimeType,
                        ContentId = part.ContentId,
                    };
                    message.StoredAttachments.Add(attachment);
                }
            }
        }

        /// <summary>The item's MIME content: the stored one, or one made from its fields.</summary>
        internal static byte[] ToMime(Item item)
        {
            if (item.MimeContent?.Bytes != null && item.MimeContent.Bytes.Length > 0)
            {
                return item.MimeContent.Bytes;
            }
            var mime = new MimeMessage { Subject = item.Subject ?? string.Empty };
            var builder = new BodyBuilder();
            if (item.Body?.Type == BodyType.Html)
            {
                builder.HtmlBody = item.Body.Text;
            }
            else
            {
                builder.TextBody = item.Body?.Text ?? string.Empty;
            }
            switch (item)
            {
                case Message message:
                    AddMailbox(mime.From, message.From);
                    message.ToRecipients.ToList().ForEach(m => AddMailbox(mime.To, m));
                    message.CcRecipients.ToList().ForEach(m => AddMailbox(mime.Cc, m));
                    message.BccRecipients.ToList().ForEach(m => AddMailbox(mime.Bcc, m));
                    if (!string.IsNullOrEmpty(message.InternetMessageId))
                    {
                        mime.MessageId = message.InternetMessageId.Trim('<', '>');
                    }
                    SetDate(mime, message.SentTime != default ? message.SentTime : item.CreatedTime);
                    break;
                case Appointment appointment:
                    AddMailbox(mime.From, appointment.Organizer);
                    appointment.RequiredAttendees.Concat(appointment.OptionalAttendees).ToList().ForEach(a => AddMailbox(mime.To, a.Mailbox));
                    SetDate(mime, item.CreatedTime);
                    var calendar = new TextPart("calendar") { Text = ToICalendar(appointment) };
                    calendar.ContentType.Parameters.Add("method", "PUBLISH");
                    builder.Attachments.Add(calendar);
                    break;
                default:
                    SetDate(mime, item.CreatedTime);
                    break;
            }
            foreach (var attachment in item.StoredAttachments.OfType<FileAttachment>())
            {
                builder.Attachments.Add(attachment.Name ?? "attachment", attachment.Content ?? Array.Empty<byte>());
            }
            mime.Body = builder.ToMessageBody();
            using var stream = new MemoryStream();
            mime.WriteTo(stream);
            return stream.ToArray();
        }

        /// <summary>An enum as its number; message flags as their MAPI bits (read 1, unsent 8, resend 128).</summary>
        internal static long FlagsOf(object value)
        {
            if (value is IEnumerable<MessageFlag> flags)
            {
                return flags.Aggregate(0L, (bits, flag) => bits | (flag == MessageFlag.Read ? 1L : flag == MessageFlag.Unsent ? 8L : 128L));
            }
            return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string ToICalendar(Appointment appointment)
        {
            string Time(DateTime t) => t.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture);
            var lines = new List<string>
            {
                "BEGIN:VCALENDAR", "VERSION:2.0", "PRODID:-//Local mailbox store//EN", "BEGIN:VEVENT",
                "UID:" + (appointment.Uid ?? appointment.ItemId?.Id ?? Guid.NewGuid().ToString()),
                "SUMMARY:" + (appointment.Subject ?? string.Empty),
                "DTSTART:" + Time(appointment.StartTime),
                "DTEND:" + Time(appointment.EndTime),
            };
            if (!string.IsNullOrEmpty(appointment.Location))
            {
                lines.Add("LOCATION:" + appointment.Location);
            }
            if (!string.IsNullOrEmpty(appointment.Organizer?.EmailAddress))
            {
                lines.Add("ORGANIZER:mailto:" + appointment.Organizer.EmailAddress);
            }
            lines.AddRange(appointment.RequiredAttendees.Concat(appointment.OptionalAttendees).Where(a => a.Mailbox?.EmailAddress != null).Select(a => "ATTENDEE:mailto:" + a.Mailbox.EmailAddress));
            lines.AddRange(new[] { "END:VEVENT", "END:VCALENDAR" });
            return string.Join("\r\n", lines) + "\r\n";
        }

        private static void SetDate(MimeMessage mime, DateTime date)
        {
            if (date != default)
            {
                mime.Date = new DateTimeOffset(date.ToUniversalTime(), TimeSpan.Zero);
            }
        }

        private static void AddMailbox(InternetAddressList list, Mailbox mailbox)
        {
            if (!string.IsNullOrEmpty(mailbox?.EmailAddress))
            {
                list.Add(new MailboxAddress(mailbox.Name ?? string.Empty, mailbox.EmailAddress));
            }
        }

        private static Mailbox ToMailbox(MailboxAddress address) => new Mailbox(address.Address, address.Name);
    }
}
