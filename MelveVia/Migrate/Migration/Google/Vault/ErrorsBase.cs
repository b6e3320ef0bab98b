using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// Common part of the error lists of a Vault errors.xml file. Elements the serializer does not
/// know are kept by GoogleVaultExportFileProcessor under their name, with their inner XML.
/// </summary>
public class ErrorsBase
{
    [XmlIgnore]
    public Dictionary<string, string> ElementsDictionary { get; set; }
}

/// <summary>
/// The root of a Vault errors.xml file: its summary and its error lists.
/// </summary>
[XmlRoot(ElementName = "Errors")]
public class Errors : ErrorsBase
{
    [XmlElement(ElementName = "Summary")]
    public Summary Summary { get; set; }

    [XmlElement(ElementName = "PartialAccountErrors")]
    public PartialAccountErrors PartialAccountErrors { get; set; }

    [XmlElement(ElementName = "MessageErrors")]
    public MessageErrors MessageErrors { get; set; }
}

[XmlRoot(ElementName = "ChatErrorsSummary")]
public class ChatErrorsSummary
{
    [XmlElement(ElementName = "ChatErrorsCount")]
    public int ChatErrorsCount { get; set; }
}
