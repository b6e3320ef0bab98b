/*
 * Maps the stored Zimbra connection details to the API settings DTO. It renames fields along the
 * way: Domain becomes DomainName, AdminName becomes AdminUsername, and ZimbraConnectionProtocol
 * and ZimbraSoapConnectionProtocol become RestConnectionProtocol and SoapConnectionProtocol.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

public class ZimbraConnectionDetailsToDtoMapper : IMappingService<ConnectionDetailsZimbaModel, ZimbraConnectionSettingsDto>
{
    public ZimbraConnectionSettingsDto Map(ConnectionDetailsZimbaModel source)
    {
        // The admin password is placed in the DTO along with the other settings. Values are
        // assigned unchanged, with no defaults for nulls.
        return new ZimbraConnectionSettingsDto
        {
            DomainName = source.Domain,
            AdminUsername = source.AdminName,
            AdminPassword = source.AdminPassword,
            TestUsername = source.TestUserName,
            ServerAddress = source.ServerAddress,
            RestConnectionProtocol = source.ZimbraConnectionProtocol,
            SoapConnectionProtocol = source.ZimbraSoapConnectionProtocol,
            RestPort = source.RestPort,
            SoapPort = source.SoapPort
        };
    }
}
