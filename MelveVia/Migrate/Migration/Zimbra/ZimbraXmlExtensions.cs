using System.Linq;
using System.Xml.Linq;

namespace MelveVia.Migrate.Migration.Zimbra
{
    public static class ZimbraXmlExtensions
    {
        /// <summary>
        /// A copy of the element and its descendants with every name reduced to its local name and
        /// the namespace declarations dropped, so children and attributes can be found by local
        /// name alone.
        /// </summary>
        public static XElement RemoveNs(this XElement element)
        {
            return new XElement(element.Name.LocalName,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                element.Nodes().Select(n => n is XElement child ? child.RemoveNs() : n));
        }
    }
}
