using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps ConnectionDetailsExchangeModel to ExchangeConnectionSettingsDto.
///     Used for deserializing Exchange connection configuration JSON to API DTO format.
/// </summary>
public class ExchangeConnectionDetailsToDtoMapper 
    : IMappingService<ConnectionDetailsExchangeModel, ExchangeConnectionSettingsDto>
{
    /// <summary>
    ///     Maps ConnectionDetailsExchangeModel to ExchangeConnectionSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source ConnectionDetailsExchangeModel</param>
    /// <returns>Mapped ExchangeConnectionSettingsDto</returns>
    public ExchangeConnectionSettingsDto Map(ConnectionDetailsExchangeModel source)
    {
        // The model and DTO use different names: AutoDiscoveryUrl becomes AutoDiscoveryServiceUrl,
        // DirectEwsUrl becomes DirectExchangeEwsUrl, AdminName becomes AdminUsername, TestUserName
        // becomes TestUsername, and UseLoggedInCredentials becomes UseWorkstationCredentials. The
        // admin password is copied into the response as it is.
        return new ExchangeConnectionSettingsDto
        {
            SelectedExchangeVersion = source.SelectedExchangeVersion,
            AutoDiscoveryServiceUrl = source.AutoDiscoveryUrl,
            DirectExchangeEwsUrl = source.DirectEwsUrl,
            AdminUsername = source.AdminName,
            AdminPassword = source.AdminPassword,
            DomainName = source.DomainName,
            TestUsername = source.TestUserName,
            AuthenticationMethod = source.AuthenticationMethod,
            CredentialMethod = source.CredentialMethod,
            UseWorkstationCredentials = source.UseLoggedInCredentials
        };
    }
}
