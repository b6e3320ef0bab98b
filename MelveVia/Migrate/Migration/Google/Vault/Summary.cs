/*
 * Maps the Summary XML element of an error report onto error counts for accounts and partially
 * failed accounts, plus nested message and chat error summaries, for XmlSerializer to fill.
 */
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.Google.Vault;
[XmlRoot(ElementName = "Summary")]
public class Summary
{
    private int accountErrorsCountField;

    private int partialAccountErrorsCountField;

    /// <summary>
    /// This and chatErrorsSummaryField stay null when their element is absent, because
    /// XmlSerializer leaves missing elements at their defaults. The integer counts likewise stay 0.
    /// </summary>
    private MessageErrorsSummary messageErrorsSummaryField;

    private ChatErrorsSummary chatErrorsSummaryField;

    public Summary()
    {
    }

    [XmlElement(ElementName = "AccountErrorsCount")]
    public int AccountErrorsCount
    {
        get
        {
            return this.accountErrorsCountField;
        }
        set
        {
            this.accountErrorsCountField = value;
        }
    }

    [XmlElement(ElementName = "PartialAccountErrorsCount")]
    public int PartialAccountErrorsCount
    {
        get
        {
            return this.partialAccountErrorsCountField;
        }
        set
        {
            this.partialAccountErrorsCountField = value;
        }
    }

    [XmlElement(ElementName = "MessageErrorsSummary")]
    public MessageErrorsSummary MessageErrorsSummary
    {
        get
        {
            return this.messageErrorsSummaryField;
        }
        set
        {
            this.messageErrorsSummaryField = value;
        }
    }

    [XmlElement(ElementName = "ChatErrorsSummary")]
    public ChatErrorsSummary ChatErrorsSummary
    {
        get
        {
            return this.chatErrorsSummaryField;
        }
        set
        {
            this.chatErrorsSummaryField = value;
        }
    }
}
