/*
 * Holds one tag from Vault XML metadata as three string attributes: name, data type and value. The
 * value is not converted according to its declared type, and an attribute missing from the XML
 * leaves its property null.
 */
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.Google.Vault;
[XmlType(AnonymousType = true)]
public class Tag
{
    private string tagName;

    private string tagDataType;

    private string tagValue;

    public Tag()
    {
    }

    [XmlAttribute]
    public string TagName
    {
        get
        {
            return this.tagName;
        }
        set
        {
            this.tagName = value;
        }
    }

    [XmlAttribute]
    public string TagDataType
    {
        get
        {
            return this.tagDataType;
        }
        set
        {
            this.tagDataType = value;
        }
    }

    [XmlAttribute]
    public string TagValue
    {
        get
        {
            return this.tagValue;
        }
        set
        {
            this.tagValue = value;
        }
    }
}
