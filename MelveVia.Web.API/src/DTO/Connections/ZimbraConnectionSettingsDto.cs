/*
 * Carries Zimbra connection settings; every member except DomainName is required, so an object
 * initializer must set each of them, while DomainName may stay null.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Attributes;

namespace MelveVia.Web.API.DTO.Connections;

public class ZimbraConnectionSettingsDto : IConnectionSettingsDto
{
    public string? DomainName { get; set; }

    public required string AdminUsername { get; set; }

    [WriteOnlySecret]
    public required string AdminPassword { get; set; }

    public required string TestUsername { get; set; }

    public required string ServerAddress { get; set; }

    /// <summary>
    /// REST and SOAP endpoints each take their own protocol, paired with RestPort and SoapPort
    /// below.
    /// </summary>
    public required ConnectionProtocol RestConnectionProtocol { get; set; }

    public required ConnectionProtocol SoapConnectionProtocol { get; set; }

    public required int RestPort { get; set; }

    public required int SoapPort { get; set; }
}
