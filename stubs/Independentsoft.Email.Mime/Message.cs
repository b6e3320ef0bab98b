// Stand-in for Independentsoft.Email.Mime (a MIME message library), which no registry serves. It
// hands the MIME work on to the served MimeKit: a Message wraps a MimeKit message, and the
// mailboxes, date and id the callers change go back into it when it is saved.
using MimeKit;

namespace Independentsoft.Email.Mime
{
    public class Message
    {
        private readonly MimeMessage _mime;

        public Message() : this(new MimeMessage())
        {
        }

        internal Message(MimeMessage mime)
        {
            _mime = mime;
            From = mime.From.Mailboxes.Select(ToMailbox).FirstOrDefault();
            To = mime.To.Mailboxes.Select(ToMailbox).ToList();
            Cc = mime.Cc.Mailboxes.Select(ToMailbox).ToList();
            Bcc = mime.Bcc.Mailboxes.Select(ToMailbox).ToList();
            MessageID = string.IsNullOrEmpty(mime.MessageId) ? null : "<" + mime.MessageId + ">";
            Date = mime.Date == DateTimeOffset.MinValue ? DateTime.MinValue : mime.Date.UtcDateTime;
        }

        public Mailbox From { get; set; }

        public IList<Mailbox> To { get; }

        public IList<Mailbox> Cc { get; }

        public IList<Mailbox> Bcc { get; }

        public string Subject
        {
            get => _mime.Subject;
            set => _mime.Subject = value;
        }

        /// <summary>The Message-ID header, with its angle brackets; null when the message has none.</summary>
        public string MessageID { get; set; }

        /// <summary>The Date header in UTC; DateTime.MinValue when the message has none.</summary>
        public DateTime Date { get; set; }

        public void Save(Stream stream)
        {
            _mime.From.Clear();
            AddTo(_mime.From, From == null ? Enumerable.Empty<Mailbox>() : new[] { From });
            _mime.To.Clear();
            AddTo(_mime.To, To);
            _mime.Cc.Clear();
            AddTo(_mime.Cc, Cc);
            _mime.Bcc.Clear();
            AddTo(_mime.Bcc, Bcc);
            if (string.IsNullOrEmpty(MessageID))
            {
                _mime.Headers.Remove(HeaderId.MessageId);
            }
            else
            {
                _mime.MessageId = MessageID.Trim().TrimStart('<').TrimEnd('>');
            }
            if (Date == DateTime.MinValue)
            {
                _mime.Headers.Remove(HeaderId.Date);
            }
            else
            {
                _mime.Date = new DateTimeOffset(Date.ToUniversalTime(), TimeSpan.Zero);
            }
            _mime.WriteTo(stream);
        }

        private static void AddTo(InternetAddressList list, IEnumerable<Mailbox> mailboxes)
        {
            foreach (var mailbox in mailboxes.Where(m => m != null && !string.IsNullOrEmpty(m.EmailAddress)))
            {
                // The address is kept as it is, also one that is no internet address (an Exchange legacy DN, say).
                list.Add(new MailboxAddress(mailbox.Name ?? string.Empty, mailbox.EmailAddress));
            }
        }

        private static Mailbox ToMailbox(MailboxAddress address) => new Mailbox(address.Address, address.Name);
    }

    public class Mailbox
    {
        public Mailbox()
        {
        }

        public Mailbox(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public Mailbox(string emailAddress, string name)
        {
            EmailAddress = emailAddress;
            Name = name;
        }

        public string EmailAddress { get; set; }

        public string Name { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? EmailAddress : Name + " <" + EmailAddress + ">";
    }
}
