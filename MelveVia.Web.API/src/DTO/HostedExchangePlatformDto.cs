/*
 * Describes one hosted Exchange platform for XML serialization. Its name, service URLs and version
 * map to XML attributes. Id has no attribute, so it is written as a child element.
 */
using MelveVia.Migrate.Common;
using System.Xml.Serialization;

namespace MelveVia.Web.API.DTO;

public class HostedExchangePlatformDto
{
    public int Id { get; set; }

    [XmlAttribute("platformname")] public required string Name { get; set; }

    [XmlAttribute("ewsurl")] public string? EWSUrl { get; set; }

    [XmlAttribute("autodiscoveryurl")] public string? AutoDiscoveryUrl { get; set; }

    [XmlAttribute("version")] public ExchangeVersion ExchangeVersion { get; set; }
}
