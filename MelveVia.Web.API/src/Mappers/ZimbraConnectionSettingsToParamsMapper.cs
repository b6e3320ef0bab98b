/*
 * Turns the Zimbra settings DTO, the same shape ZimbraConnectionDetailsToDtoMapper produces, into
 * ZimbraSettingsParams. Every property keeps its name and value, so no renaming or validation
 * happens here.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class ZimbraConnectionSettingsToParamsMapper : IMappingService<ZimbraConnectionSettingsDto, ZimbraSettingsParams>
{
    public ZimbraSettingsParams Map(ZimbraConnectionSettingsDto source)
    {
        // All nine settings are assigned, with REST and SOAP keeping their own protocol and port.
        // This means the two endpoints can be set independently.
        return new ZimbraSettingsParams
        {
            DomainName = source.DomainName,
            AdminUsername = source.AdminUsername,
            AdminPassword = source.AdminPassword,
            TestUsername = source.TestUsername,
            ServerAddress = source.ServerAddress,
            RestConnectionProtocol = source.RestConnectionProtocol,
            SoapConnectionProtocol = source.SoapConnectionProtocol,
            RestPort = source.RestPort,
            SoapPort = source.SoapPort,
        };
    }
}
