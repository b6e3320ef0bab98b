// Stand-in for Independentsoft.Msg (an Outlook .msg library), which no registry serves. It reads
// .msg files through the served MsgReader and hands the MIME conversion on to the served MimeKit.
// Only what the product's code uses: the fields below are plain settable values, since the code
// rewrites string properties of a message by reflection before converting it.
using MimeKit;
using MsgReader.Outlook;

namespace Independentsoft.Msg
{
    public class Message
    {
        public Message()
        {
        }

        /// <summary>Reads a .msg file's message.</summary>
        public Message(Stream stream)
        {
            using var msg = new Storage.Message(stream, FileAccess.Read, false);
            Subject = msg.Subject;
            BodyHtmlText = msg.BodyHtml;
            BodyText = msg.BodyText;
            BodyRtf = string.IsNullOrEmpty(msg.BodyRtf) ? null : System.Text.Encoding.UTF8.GetBytes(msg.BodyRtf);
            CreationTime = msg.CreationTime?.UtcDateTime ?? DateTime.MinValue;
            SentTime = msg.SentOn?.UtcDateTime ?? DateTime.MinValue;
            InternetMessageId = msg.Headers?.MessageId is { Length: > 0 } id ? "<" + id.Trim('<', '>') + ">" : MapiString(msg, "1035");
            MessageClass = MapiString(msg, "001A");
            SenderName = msg.Sender?.DisplayName;
            SenderEmailAddress = msg.Sender?.Email;
            foreach (var recipient in msg.Recipients ?? new List<Storage.Recipient>())
            {
                Recipients.Add(new Recipient { DisplayName = recipient.DisplayName, EmailAddress = recipient.Email, Type = recipient.Type?.ToString() });
            }
            foreach (var attachment in (msg.Attachments ?? new List<object>()).OfType<Storage.Attachment>())
            {
                Attachments.Add(new Attachment { ContentId = attachment.ContentId, FileName = attachment.FileName, Data = attachment.Data, MimeType = attachment.MimeType, IsInline = attachment.IsInline });
            }
            // Read and non-read receipt requests (0x100, 0x200 of the message flags) are its notification events.
            if (((MapiInt(msg, "0E07") ?? 0) & 0x300) != 0)
            {
                MessageFlags.Add(MessageFlag.NotificationEvents);
            }
        }

        public string Subject { get; set; }

        public string InternetMessageId { get; set; }

        public string MessageClass { get; set; }

        public string BodyHtmlText { get; set; }

        public byte[] BodyRtf { get; set; }

        public DateTime CreationTime { get; set; }

        public IList<Attachment> Attachments { get; set; } = new List<Attachment>();

        public IList<MessageFlag> MessageFlags { get; set; } = new List<MessageFlag>();

        internal string BodyText { get; set; }

        internal DateTime SentTime { get; set; }

        internal string SenderName { get; set; }

        internal string SenderEmailAddress { get; set; }

        internal IList<Recipient> Recipients { get; } = new List<Recipient>();

        /// <summary>The message as MIME: sender, recipients, subject, date, id, bodies and attachments.</summary>
        public Independentsoft.Email.Mime.Message ConvertToMimeMessage()
        {
            var mime = new MimeMessage { Subject = Subject ?? string.Empty };
            if (!string.IsNullOrEmpty(SenderEmailAddress))
            {
                mime.From.Add(Address(SenderName, SenderEmailAddress));
            }
            foreach (var recipient in Recipients.Where(r => !string.IsNullOrEmpty(r.EmailAddress)))
            {
                var list = recipient.Type == "Cc" ? mime.Cc : recipient.Type == "Bcc" ? mime.Bcc : mime.To;
                list.Add(Address(recipient.DisplayName, recipient.EmailAddress));
            }
            // A new MimeKit message carries a date and an id of its own; the message keeps only its own.
            if (SentTime != DateTime.MinValue)
            {
                mime.Date = new DateTimeOffset(SentTime, TimeSpan.Zero);
            }
            else
            {
                mime.Headers.Remove(HeaderId.Date);
            }
            if (!string.IsNullOrEmpty(InternetMessageId))
            {
                mime.MessageId = InternetMessageId.Trim('<', '>');
            }
            else
            {
                mime.Headers.Remove(HeaderId.MessageId);
            }
            var builder = new BodyBuilder { HtmlBody = BodyHtmlText, TextBody = BodyText };
            foreach (var attachment in Attachments.Where(a => a.Data != null))
            {
                var collection = attachment.IsInline && !string.IsNullOrEmpty(attachment.ContentId) ? builder.LinkedResources : builder.Attachments;
                var entity = collection.Add(attachment.FileName ?? "attachment", attachment.Data);
                if (!string.IsNullOrEmpty(attachment.ContentId))
                {
                    entity.ContentId = attachment.ContentId.Trim('<', '>');
                }
            }
            mime.Body = builder.ToMessageBody();
            return new Independentsoft.Email.Mime.Message(mime);
        }

        private static MailboxAddress Address(string name, string address) => new MailboxAddress(name ?? string.Empty, address);

        // MsgReader keeps its raw MAPI property readers private; the class, id and flags are read through them.
        private static string MapiString(Storage storage, string id) => Mapi(storage, "GetMapiPropertyString", id) as string;

        private static int? MapiInt(Storage storage, string id) => Mapi(storage, "GetMapiPropertyInt32", id) as int?;

        private static object Mapi(Storage storage, string method, string id)
        {
            var reader = typeof(Storage).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return reader?.Invoke(storage, new object[] { id });
        }
    }

    public class Attachment
    {
        /// <summary>The Content-ID the message's HTML refers to the attachment by.</summary>
        public string ContentId { get; set; }

        internal string FileName { get; set; }

        internal byte[] Data { get; set; }

        internal string MimeType { get; set; }

        internal bool IsInline { get; set; }
    }

    internal sealed class Recipient
    {
        public string DisplayName { get; set; }

        public string EmailAddress { get; set; }

        public string Type { get; set; }
    }

    public enum MessageFlag
    {
        NotificationEvents,
    }
}
