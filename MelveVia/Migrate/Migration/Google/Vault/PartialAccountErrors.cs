/*
 * Names the XML root element PartialAccountErrors for an ErrorsBase-derived error type.
 */
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.Google.Vault;

[XmlRoot(ElementName = "PartialAccountErrors")]
public class PartialAccountErrors : ErrorsBase
{
    public PartialAccountErrors()
    {
    }
}
