// Stands in for the Google Data Apps and Extensions clients (packages Google.GData.Apps and
// Google.GData.Extensions), which no registry serves: only the members that the callers use, written from those
// calls. A MailItemEntry writes itself as the Atom entry of the Email Migration API (see AtomEntry.SaveToXml).
using System.Xml;
using Google.GData.Client;
using Google.GData.Extensions.Apps;

namespace Google.GData.Extensions
{
    public class Who
    {
        public string Email { get; set; }

        public string Rel { get; set; }

        public AttendeeStatus Attendee_Status { get; set; }

        public class AttendeeStatus
        {
            public string Value { get; set; }
        }
    }
}

namespace Google.GData.Extensions.Apps
{
    public static class AppsMigrationNameTable
    {
        internal const string AppsNamespace = "http://schemas.google.com/apps/2006";

        public static string AppsMigrationBaseFeedUri { get; set; }
    }

    public class LabelElement(string labelName)
    {
        public string LabelName { get; } = labelName;
    }

    public class MailItemPropertyElement(MailItemPropertyElement.MailItemProperty value)
    {
        public enum MailItemProperty
        {
            IS_DRAFT,
            IS_INBOX,
            IS_SENT,
            IS_STARRED,
            IS_TRASHED,
            IS_UNREAD,
            IS_VAULT,
        }

        public static readonly MailItemPropertyElement DRAFT = new(MailItemProperty.IS_DRAFT);
        public static readonly MailItemPropertyElement INBOX = new(MailItemProperty.IS_INBOX);
        public static readonly MailItemPropertyElement SENT = new(MailItemProperty.IS_SENT);
        public static readonly MailItemPropertyElement STARRED = new(MailItemProperty.IS_STARRED);
        public static readonly MailItemPropertyElement TRASH = new(MailItemProperty.IS_TRASHED);
        public static readonly MailItemPropertyElement UNREAD = new(MailItemProperty.IS_UNREAD);
        public static readonly MailItemPropertyElement VAULT = new(MailItemProperty.IS_VAULT);

        public MailItemProperty Value { get; } = value;
    }

    public class Rfc822MsgElement(string message, Rfc822MsgElement.EncodingMethod encoding)
    {
        public enum EncodingMethod
        {
            NONE,
            BASE64,
        }

        /// <summary>The message's bytes, Base64-encoded where the encoding says so.</summary>
        public Rfc822MsgElement(byte[] message, EncodingMethod encoding)
            : this(encoding == EncodingMethod.BASE64 ? Convert.ToBase64String(message) : System.Text.Encoding.UTF8.GetString(message), encoding)
        {
        }

        public string Message { get; } = message;

        public EncodingMethod Encoding { get; } = encoding;
    }
}

namespace Google.GData.Apps.Migration
{
    public class MailItemEntry : AtomEntry
    {
        public List<MailItemPropertyElement> MailItemProperties { get; } = new();

        public List<LabelElement> Labels { get; } = new();

        public Rfc822MsgElement Rfc822Msg { get; set; }

        /// <summary>
        /// The elements written here are the category, message, properties and labels; the entry's
        /// Title is never written, neither here nor by AtomEntry.SaveToXml in this stub, whereas
        /// the GData library's Atom entry also writes a title it has been given.
        /// </summary>
        protected override void WriteElements(XmlWriter writer)
        {
            const string apps = AppsMigrationNameTable.AppsNamespace;
            writer.WriteStartElement("category", AtomNamespace);
            writer.WriteAttributeString("scheme", "http://schemas.google.com/g/2005#kind");
            writer.WriteAttributeString("term", "http://schemas.google.com/apps/2006#mailItem");
            writer.WriteEndElement();
            if (Rfc822Msg != null)
            {
                writer.WriteStartElement("apps", "rfc822Msg", apps);
                writer.WriteAttributeString("encoding", Rfc822Msg.Encoding.ToString().ToLowerInvariant());
                writer.WriteString(Rfc822Msg.Message);
                writer.WriteEndElement();
            }
            foreach (var property in MailItemProperties)
            {
                writer.WriteStartElement("apps", "mailItemProperty", apps);
                writer.WriteAttributeString("value", property.Value.ToString());
                writer.WriteEndElement();
            }
            foreach (var label in Labels)
            {
                writer.WriteStartElement("apps", "label", apps);
                writer.WriteAttributeString("labelName", label.LabelName);
                writer.WriteEndElement();
            }
        }
    }
}
