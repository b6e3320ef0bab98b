/*
 * Reads the hosted provider list from an XML file on every call and gives each platform in it a
 * sequential id before returning the providers.
 */
using System.Xml.Serialization;

using MelveVia.Web.API.DTO;

namespace MelveVia.Web.API.Helpers.Services
{
    public static class HostedExchangeProvidersHelper
    {
        public static List<HostedExchangeProviderDto> GetHostedExchangeProviders()
        {
            var serializer = new XmlSerializer(typeof(HostedProvidersList), new XmlRootAttribute("HostedProviders"));

            // The relative path resolves against the process's current working directory, so the
            // file must exist there at call time.
            using var fs = new StreamReader("meta/hostedProviders.xml");

            var hostedProviders = (HostedProvidersList) serializer.Deserialize(fs);

            // The counter runs across all providers rather than restarting per provider: two
            // providers with 2 and 3 platforms get ids 0–1 and 2–4. An id therefore changes if
            // entries in the file are reordered.
            var id = 0;
            foreach (var item in hostedProviders.Items)
            {
                foreach (var platform in item.Platforms)
                {
                    platform.Id = id++;
                }
            }
            return hostedProviders.Items;
        }
    }

    [XmlRoot("HostedProviders")]
    public class HostedProvidersList
    {
        /// <summary>
        /// Items starts as an empty list, and the XmlElement mapping fills it with one entry per
        /// HostedProvider element.
        /// </summary>
        private List<HostedExchangeProviderDto> _items = new List<HostedExchangeProviderDto>();

        [XmlElement("HostedProvider")]
        public List<HostedExchangeProviderDto> Items
        {
            get => _items;
            set => _items = value;
        }
    }
}
