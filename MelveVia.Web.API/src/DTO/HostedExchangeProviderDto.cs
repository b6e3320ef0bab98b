/*
 * Groups hosted Exchange platforms under a named provider. In XML, each platform is a
 * HostedPlatform item inside a HostedPlatforms element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelveVia.Web.API.DTO;

public class HostedExchangeProviderDto
{
    [XmlAttribute("name")] public required string Name { get; set; }

    [XmlArray("HostedPlatforms")]
    [XmlArrayItem("HostedPlatform")]
    public List<HostedExchangePlatformDto> Platforms { get; set; } = [];
}
