/*
 * Defines the XML shapes for message errors: a MessageErrors root element derived from ErrorsBase,
 * and a MessageErrorsSummary root that holds only a count.
 */
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.Google.Vault;

[XmlRoot(ElementName = "MessageErrors")]
public class MessageErrors : ErrorsBase
{
    public MessageErrors()
    {
    }
}

[XmlRoot(ElementName = "MessageErrorsSummary")]
public class MessageErrorsSummary
{
    [XmlElement(ElementName = "MessageErrorsCount")]
    public int MessageErrorsCount { get; set; }
}
