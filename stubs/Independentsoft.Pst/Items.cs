// Stand-in for the item model of Independentsoft.Pst (an Outlook .pst reader), which no registry
// serves. A plain stand-in (see PstFile): it reads no items from a file, and holds the members the
// product's code reads from the items of a folder.
using System.Text;

namespace Independentsoft.Pst
{
    public class Item
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public byte[] EntryId { get; set; }
        public string MessageClass { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyHtmlText { get; set; }
        public string InternetMessageId { get; set; }
        public string TransportMessageHeaders { get; set; }
        public DateTime ClientSubmitTime { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSystem { get; set; }
        public IList<string> Categories { get; set; } = new List<string>();
        public IList<Recipient> Recipients { get; set; } = new List<Recipient>();
        public IList<Attachment> Attachments { get; set; } = new List<Attachment>();
        public IList<ExtendedProperty> ExtendedProperties { get; set; } = new List<ExtendedProperty>();

        /// <summary>The item as an Outlook message.</summary>
        public Independentsoft.Msg.Message GetMessageFile()
        {
            // In this stub the returned message gets only these six fields, so recipients,
            // categories, transport headers and extended properties are left out, whereas the
            // library's GetMessageFile converts the whole item into an Outlook message.
            var message = new Independentsoft.Msg.Message
            {
                Subject = Subject,
                InternetMessageId = InternetMessageId,
                MessageClass = MessageClass,
                BodyHtmlText = BodyHtmlText,
                CreationTime = ClientSubmitTime,
                BodyText = Body,
            };
            // Here, attachments of the embedded-message kind are dropped, and every other
            // attachment keeps only its ContentId, without its Data or file names; the library's
            // conversion carries the attachments' content.
            foreach (var attachment in Attachments.Where(a => a.Method != AttachmentMethod.EmbeddedMessage))
            {
                message.Attachments.Add(new Independentsoft.Msg.Attachment { ContentId = attachment.ContentId });
            }
            return message;
        }

        public override string ToString() => Subject ?? MessageClass ?? base.ToString();
    }

    public class Message : Item
    {
        public bool HasAttachment => Attachments.Count > 0;
        public long Size { get; set; }
    }

    public class Appointment : Message
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsAllDayEvent { get; set; }
        public bool IsRecurring { get; set; }
        public string Location { get; set; }
        public string TimeZone { get; set; }
        public byte[] Guid { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public BusyStatus BusyStatus { get; set; }
        public ResponseStatus ResponseStatus { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public bool ReminderOverrideDefault { get; set; }
        public long ReminderMinutesBeforeStart { get; set; }
    }

    public class Contact : Message
    {
        public string DisplayName { get; set; }
        public string Title { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Generation { get; set; }
        public string Nickname { get; set; }
        public string Profession { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string ManagerName { get; set; }
        public string AssistentName { get; set; }
        public string OfficeLocation { get; set; }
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
        public string BusinessHomePage { get; set; }
        public string HomePhone { get; set; }
        public string HomeFax { get; set; }
        public string CellularPhone { get; set; }
        public string Pager { get; set; }
        public string OtherPhone { get; set; }
        public string CallbackPhone { get; set; }
        public string AssistentPhone { get; set; }
        public string CarPhone { get; set; }
        public string CompanyMainPhone { get; set; }
        public string Email1Address { get; set; }
        public string Email1DisplayAs { get; set; }
        public string Email1DisplayName { get; set; }
        public string Email2Address { get; set; }
        public string Email2DisplayAs { get; set; }
        public string Email2DisplayName { get; set; }
        public string Email3Address { get; set; }
        public string Email3DisplayAs { get; set; }
        public string Email3DisplayName { get; set; }
        public string InstantMessengerAddress { get; set; }
    }

    public class Task : Message
    {
        public DateTime DueDate { get; set; }
    }

    /// <summary>A sticky note; position and size in pixels.</summary>
    public class Note : Message
    {
        public NoteColor Color { get; set; }
        public long Width { get; set; }
        public long Height { get; set; }
        public long Top { get; set; }
        public long Left { get; set; }
        public DateTime LastModificationTime { get; set; }
    }

    public class Recipient
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public RecipientType RecipientType { get; set; }
    }

    public class Attachment
    {
        public AttachmentMethod Method { get; set; }
        public byte[] Data { get; set; }
        public string FileName { get; set; }
        public string LongFileName { get; set; }
        public string ContentId { get; set; }

        /// <summary>The item an embedded-message attachment carries.</summary>
        public Item EmbeddedItem { get; set; }
    }

    /// <summary>A MAPI property of an item: its tag and its raw value.</summary>
    public class ExtendedProperty
    {
        public ExtendedPropertyTag Tag { get; set; }

        public byte[] Value { get; set; }

        public short GetShortValue() => BitConverter.ToInt16(Value, 0);

        public int GetIntegerValue() => BitConverter.ToInt32(Value, 0);

        public long GetLongValue() => BitConverter.ToInt64(Value, 0);

        public float GetFloatValue() => BitConverter.ToSingle(Value, 0);

        public double GetDoubleValue() => BitConverter.ToDouble(Value, 0);

        public bool GetBooleanValue() => Value != null && Value.Length > 0 && Value[0] != 0;

        public DateTime GetDateTimeValue() => DateTime.FromFileTimeUtc(GetLongValue());

        /// <summary>Text values as UTF-16 text; any other value in Base64.</summary>
        public string GetStringValue()
        {
            if (Value == null)
            {
                return null;
            }
            return Tag?.Type == PropertyType.WideCharacter || Tag?.Type == PropertyType.WideCharacterArray
                ? Encoding.Unicode.GetString(Value).TrimEnd('\0')
                : Convert.ToBase64String(Value);
        }
    }

    public class ExtendedPropertyTag
    {
        public PropertyType Type { get; set; }

        /// <summary>The property set's GUID, as 16 bytes.</summary>
        public byte[] Guid { get; set; }
    }

    public class ExtendedPropertyId : ExtendedPropertyTag
    {
        public int Id { get; set; }

        public override string ToString() => "0x" + Id.ToString("X4");
    }

    public class ExtendedPropertyName : ExtendedPropertyTag
    {
        public string Name { get; set; }

        public override string ToString() => Name;
    }

    public enum PropertyType { Short, Integer, Float, Double, Currency, FileTime, Boolean, Long, WideCharacter, WideCharacterArray, Guid, Binary, BinaryArray }
    public enum ResponseStatus { None, Organized, Tentative, Accepted }
    public enum BusyStatus { Free, Tentative, Busy, OutOfOffice, Working }
    public enum Sensitivity { None, Personal, Private, Confidential }
    public enum AttachmentMethod { None, ByValue, EmbeddedMessage }
    public enum RecipientType { To, Cc, Bcc, Resource }
    public enum NoteColor { Blue, Green, Pink, Yellow, White }
}
