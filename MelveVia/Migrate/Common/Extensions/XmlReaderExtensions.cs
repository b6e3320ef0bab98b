#region Using Directives

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;

#endregion

namespace MelveVia.Migrate.Common.Extensions;

public static class XmlReaderExtensions
{
    /// <summary>
    ///     Reads an XmlReader and converts the nodes to class T objects.
    /// </summary>
    /// <param name="xmlReader">XmlReader of items to stream through</param>
    /// <param name="nameOfElement">Name of class objects</param>
    /// <param name="defaultNamespace">Name of the namespace.  Do not us the Namespace method of Casting as it will cause no records to be returned.</param>
    /// <returns>Yield return of class type results</returns>
    public static IEnumerable<T> ReadXml<T>(this XmlReader xmlReader, string nameOfElement, string? defaultNamespace = null)
    {
        XmlSerializer? ser = string.IsNullOrEmpty(defaultNamespace)
            ? new XmlSerializer(typeof(T))
            : new XmlSerializer(typeof(T), defaultNamespace);
        // Moves onto the root element and steps inside it, so the root itself is never matched,
        // even if its name equals nameOfElement.
        xmlReader.MoveToContent();
        xmlReader.Read();

        while (xmlReader is {EOF: false, ReadState: ReadState.Interactive})
        {

            // Name is compared exactly and includes any prefix, so "ns:Item" does not match
            // "Item".
            if (xmlReader.NodeType != XmlNodeType.Element ||
                !xmlReader.Name.Equals(nameOfElement))
            {
                xmlReader.Read();
                continue;
            }

            // ReadFrom consumes the whole element and leaves the reader on the next node, so no
            // extra Read is needed before looping.
            if (XNode.ReadFrom(xmlReader) is not XElement el)
            {
                continue;
            }

            // The sequence is lazy; the reader must stay open until enumeration ends, and a cast
            // failure surfaces during enumeration.
            yield return (T) ser.Deserialize(el.CreateReader())!;
        }
    }
}
