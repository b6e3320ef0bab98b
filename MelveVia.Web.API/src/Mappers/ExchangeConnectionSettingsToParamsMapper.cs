using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps ExchangeConnectionSettingsDto to ExchangeSettingsParams.
///     Used for passing Exchange connection configuration to jobs.
/// </summary>
public class ExchangeConnectionSettingsToParamsMapper
    : IMappingService<ExchangeConnectionSettingsDto, ExchangeSettingsParams>
{
    /// <summary>
    ///     Maps ExchangeConnectionSettingsDto to ExchangeSettingsParams.
    ///     Used for passing Exchange connection configuration to jobs.
    /// </summary>
    /// <param name="source">Source ExchangeConnectionSettingsDto</param>
    /// <returns>Mapped ExchangeSettingsParams</returns>
    public ExchangeSettingsParams Map(ExchangeConnectionSettingsDto source)
    {
        // The DTO and job parameters share property names, so this is a straight copy. Both URL
        // fields, the credentials and the workstation flag pass through with no check on which
        // combination is allowed.
        return new ExchangeSettingsParams
        {
            SelectedExchangeVersion = source.SelectedExchangeVersion,
            AutoDiscoveryServiceUrl = source.AutoDiscoveryServiceUrl,
            DirectExchangeEwsUrl = source.DirectExchangeEwsUrl,
            AdminUsername = source.AdminUsername,
            AdminPassword = source.AdminPassword,
            DomainName = source.DomainName,
            TestUsername = source.TestUsername,
            AuthenticationMethod = source.AuthenticationMethod,
            CredentialMethod = source.CredentialMethod,
            UseWorkstationCredentials = source.UseWorkstationCredentials
        };
    }
}
