using System.Xml.Linq;

namespace MelveVia.Migrate.Common
{
    public static class XElementExtensions
    {
        /// <summary>
        /// The value of the named attribute, or null when the element does not have it.
        /// </summary>
        public static string GetStringAttribute(this XElement element, string name)
        {
            return element?.Attribute(name)?.Value;
        }
    }
}
