// Stand-in for the item model of Independentsoft.Exchange (an Exchange Web Services client), which
// no registry serves: items (messages, appointments, contacts, tasks, notes, distribution lists),
// their bodies, attachments and attendees. Only the members this product's code uses; the Service
// keeps them in its local store.
namespace Independentsoft.Exchange
{
    /// <summary>
    /// Item and its subclasses are property bags that the stub's Service keeps as JSON files,
    /// unlike the library, which fills them from Exchange Web Services responses. Each subclass
    /// constructor presets ItemClass, for example IPM.Note for Message. The two body properties are
    /// computed from Body and marked JsonIgnore, so they never reach the store. StoredAttachments
    /// works the other way round: it is an internal list written into the same JSON, so attachment
    /// content stays beside its item.
    /// </summary>
    public class Item
    {
        public ItemId ItemId { get; set; }

        public FolderId ParentFolderId { get; set; }

        public string ItemClass { get; set; }

        public string Subject { get; set; }

        public string DisplayName { get; set; }

        public Body Body { get; set; }

        /// <summary>The HTML body, when the body is HTML.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BodyHtmlText => Body != null && Body.Type == BodyType.Html ? Body.Text : null;

        /// <summary>The body as plain text (HTML bodies lose their markup).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string BodyPlainText => Body == null ? null : Body.Type == BodyType.Text ? Body.Text : HtmlToText(Body.Text);

        public IList<string> Categories { get; set; } = new List<string>();

        public DateTime CreatedTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public string EntryId { get; set; }

        public long Size { get; set; }

        public bool HasAttachments => Attachments.Count > 0;

        /// <summary>The attachments the item says it has; their content comes from Service.GetAttachments.</summary>
        public IList<AttachmentInfo> Attachments { get; set; } = new List<AttachmentInfo>();

        public ExtendedPropertyList ExtendedProperties { get; set; } = new ExtendedPropertyList();

        public MimeContent MimeContent { get; set; }

        public Importance Importance { get; set; } = Importance.Normal;

        public Sensitivity Sensitivity { get; set; }

        /// <summary>The attachments the Service stores with the item (not sent back by FindItem or GetItem).</summary>
        [Newtonsoft.Json.JsonProperty]
        internal List<Attachment> StoredAttachments { get; set; } = new List<Attachment>();

        internal static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            var text = System.Text.RegularExpressions.Regex.Replace(html, "<(script|style)[^>]*>[\\s\\S]*?</\\1>", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<br\\s*/?>|</p>|</div>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", string.Empty);
            return System.Net.WebUtility.HtmlDecode(text).Trim();
        }

        public override string ToString() => Subject ?? DisplayName ?? ItemClass ?? base.ToString();
    }

    public class Message : Item
    {
        public Message()
        {
            ItemClass = "IPM.Note";
        }

        public Message(MimeContent mimeContent) : this()
        {
            MimeContent = mimeContent;
        }

        public Mailbox From { get; set; }

        public IList<Mailbox> ToRecipients { get; set; } = new List<Mailbox>();

        public IList<Mailbox> CcRecipients { get; set; } = new List<Mailbox>();

        public IList<Mailbox> BccRecipients { get; set; } = new List<Mailbox>();

        public string InternetMessageId { get; set; }

        public string InReplyTo { get; set; }

        public DateTime SentTime { get; set; }

        public DateTime ReceivedTime { get; set; }

        public bool IsRead { get; set; }

        public bool IsDraft { get; set; }

        public IList<MessageFlag> MessageFlags { get; set; } = new List<MessageFlag>();

        public FlagStatus FlagStatus { get; set; }

        public DateTime FlagCompleteTime { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }
    }

    public class Appointment : Item
    {
        public Appointment()
        {
            ItemClass = "IPM.Appointment";
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsAllDayEvent { get; set; }

        public string Location { get; set; }

        public Mailbox Organizer { get; set; }

        public IList<Attendee> RequiredAttendees { get; set; } = new List<Attendee>();

        public IList<Attendee> OptionalAttendees { get; set; } = new List<Attendee>();

        public IList<Attendee> Resources { get; set; } = new List<Attendee>();

        public BusyStatus BusyStatus { get; set; }

        public ResponseType MyResponse { get; set; }

        public bool ReminderIsSet { get; set; }

        public int ReminderMinutesBeforeStart { get; set; }

        public Recurrence Recurrence { get; set; }

        public IList<Occurrence> ModifiedOccurrences { get; set; } = new List<Occurrence>();

        public IList<Occurrence> DeletedOccurrences { get; set; } = new List<Occurrence>();

        public InstanceType InstanceType { get; set; }

        public bool IsMeeting => RequiredAttendees.Count > 0 || OptionalAttendees.Count > 0 || Resources.Count > 0;

        public bool IsRecurring => Recurrence != null;

        /// <summary>Meeting state bits: 1 = a meeting, 2 = received (not organised here).</summary>
        public int State { get; set; }

        public string Uid { get; set; }

        /// <summary>The time zone's name, as the item carries it.</summary>
        public string TimeZone { get; set; }

        public TimeZone MeetingTimeZone { get; set; }

        public TimeZoneDefinition StartTimeZone { get; set; }

        public TimeZoneDefinition EndTimeZone { get; set; }
    }

    /// <summary>One modified or deleted occurrence of a recurring appointment.</summary>
    public class Occurrence
    {
        public ItemId ItemId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime OriginalStartTime { get; set; }
    }

    public class Contact : Item
    {
        public Contact()
        {
            ItemClass = "IPM.Contact";
        }

        public string FileAs { get; set; }
        public FileAsMapping FileAsMapping { get; set; }
        public CompleteName CompleteName { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Generation { get; set; }
        public string Nickname { get; set; }
        public string JobTitle { get; set; }
        public string Department { get; set; }
        public string CompanyName { get; set; }
        public string Manager { get; set; }
        public string AssistantName { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string SpouseName { get; set; }
        public DateTime Birthday { get; set; }
        public DateTime WeddingAnniversary { get; set; }
        public string BusinessAddress { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string HomeAddress { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressCountry { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string OtherAddress { get; set; }
        public string OtherAddressStreet { get; set; }
        public string OtherAddressCity { get; set; }
        public string OtherAddressState { get; set; }
        public string OtherAddressCountry { get; set; }
        public string OtherAddressPostalCode { get; set; }
        public string BusinessPhone { get; set; }
        public string BusinessPhone2 { get; set; }
        public string BusinessFax { get; set; }
        public string HomePhone { get; set; }
        public string HomePhone2 { get; set; }
        public string HomeFax { get; set; }
        public string MobilePhone { get; set; }
        public string Pager { get; set; }
        public string OtherPhone { get; set; }
        public string CallbackPhone { get; set; }
        public string AssistantPhone { get; set; }
        public string CarPhone { get; set; }
        public string CompanyPhone { get; set; }
        public string BusinessHomePage { get; set; }
        public string Email1Address { get; set; }
        public string Email1DisplayAs { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email1Type { get; set; }
        public string Email2Address { get; set; }
        public string Email2DisplayAs { get; set; }
        public string Email3Address { get; set; }
        public string Email3DisplayAs { get; set; }
        public string InstantMessengerAddress1 { get; set; }
        public string InstantMessengerAddress2 { get; set; }
        public string InstantMessengerAddress3 { get; set; }
        public bool HasPicture { get; set; }
    }

    public class CompleteName
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string Nickname { get; set; }
        public string FullName { get; set; }
    }

    public class Task : Item
    {
        public Task()
        {
            ItemClass = "IPM.Task";
        }

        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime CompleteDate { get; set; }
        public DateTime CommonStartDate { get; set; }
        public DateTime CommonEndDate { get; set; }
        public bool IsComplete { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsRecurring { get; set; }
        public bool IsTeamTask { get; set; }
        public double PercentComplete { get; set; }
        public int ActualWork { get; set; }
        public int TotalWork { get; set; }
        public string BillingInformation { get; set; }
        public string Comment { get; set; }
        public string Mileage { get; set; }
        public string Owner { get; set; }
        public IList<string> Companies { get; set; } = new List<string>();
        public IList<string> Contacts { get; set; } = new List<string>();
        public Priority Priority { get; set; }
        public TaskStatus Status { get; set; }
        public bool ReminderIsSet { get; set; }
        public DateTime ReminderTime { get; set; }
        public DateTime ReminderDueBy { get; set; }
        public TaskRecurrence Recurrence { get; set; }
    }

    /// <summary>A sticky note.</summary>
    public class Note : Item
    {
        public Note()
        {
            ItemClass = "IPM.StickyNote";
        }

        public NoteColor Color { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
    }

    public class DistributionList : Item
    {
        public DistributionList()
        {
            ItemClass = "IPM.DistList";
        }
    }

    /// <summary>A person as the people search finds one.</summary>
    public class Persona
    {
        public string DisplayName { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public Mailbox EmailAddress { get; set; }
    }

    public class Body
    {
        public Body()
        {
        }

        public Body(string text, BodyType type)
        {
            Text = text;
            Type = type;
        }

        public string Text { get; set; }

        public BodyType Type { get; set; }
    }

    /// <summary>An item's full MIME form.</summary>
    public class MimeContent
    {
        public MimeContent()
        {
        }

        public MimeContent(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; set; }

        public string CharacterSet { get; set; } = "UTF-8";
    }

    public class Attachment
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string ContentType { get; set; }

        public string ContentId { get; set; }

        public bool IsInline { get; set; }

        public long Size { get; set; }
    }

    public class FileAttachment : Attachment
    {
        public FileAttachment()
        {
        }

        public FileAttachment(byte[] content, string name)
        {
            Content = content;
            Name = name;
            Size = content?.Length ?? 0;
        }

        public byte[] Content { get; set; }
    }

    /// <summary>An item carried as an attachment of another item.</summary>
    public class ItemAttachment : Attachment
    {
        public Item Item { get; set; }
    }

    public class Attendee
    {
        public Attendee()
        {
        }

        public Attendee(string emailAddress, ResponseType responseType)
        {
            Mailbox = new Mailbox(emailAddress);
            ResponseType = responseType;
        }

        public Mailbox Mailbox { get; set; }

        public ResponseType ResponseType { get; set; }
    }

    /// <summary>A time zone named by one of the standard zones.</summary>
    public class TimeZone
    {
        public TimeZone()
        {
        }

        public TimeZone(Enum standardTimeZone)
        {
            Name = standardTimeZone?.ToString();
        }

        public string Name { get; set; }
    }

    public class TimeZoneDefinition
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
