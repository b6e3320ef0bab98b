/*
 * Provides the shared copy from any IMicrosoft365SettingsDto to a matching
 * IMicrosoft365SettingsParams model. Both type parameters require new(), which lets this base
 * construct the params object itself. Map is virtual, so a subclass can call base.Map and then add
 * its own fields to the returned instance.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public abstract class Microsoft365ConnectionSettingsToParamsMapperBase<TMicrosoft365SettingsDto, TMicrosoft365SettingsParams> : IMappingService<TMicrosoft365SettingsDto, TMicrosoft365SettingsParams>
    where TMicrosoft365SettingsDto : IMicrosoft365SettingsDto, new()
    where TMicrosoft365SettingsParams : IMicrosoft365SettingsParams, new()
{
    public virtual TMicrosoft365SettingsParams Map(TMicrosoft365SettingsDto source)
    {
        // Property names match one to one between DTO and params, so this is a straight copy.
        // Credentials such as PfxCertificatePassword and DelegatedPermissionsClientSecret are
        // passed along unchanged.
        var result = new TMicrosoft365SettingsParams
        {
            AdminUsername = source.AdminUsername,
            DomainName = source.DomainName,
            TestUsername = source.TestUsername,
            Plan = source.Plan,
            CloudDeployment = source.CloudDeployment,
            AutodiscoveryServiceUrl = source.AutodiscoveryServiceUrl,
            DirectExchangeEwsUrl = source.DirectExchangeEwsUrl,
            ApplicationPermissionsClientId = source.ApplicationPermissionsClientId,
            PfxCertificatePath = source.PfxCertificatePath,
            PfxCertificatePassword = source.PfxCertificatePassword,
            DelegatedPermissionsClientId = source.DelegatedPermissionsClientId,
            DelegatedPermissionsClientSecret = source.DelegatedPermissionsClientSecret,
        };

        return result;
    }
}
