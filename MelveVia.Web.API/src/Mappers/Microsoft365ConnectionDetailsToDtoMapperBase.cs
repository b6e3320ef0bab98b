/*
 * Provides the shared mapping from an Office connection details model to any DTO that implements
 * IMicrosoft365SettingsDto. Each concrete mapper only chooses the DTO type. The new() constraint
 * lets this base create that DTO itself, and because Map is virtual a subclass can call base.Map
 * and then set its extra fields on the returned object.
 */
using MelveVia.Migrate.Common.Mappers;
using ObbeNo.Domain.ConfigurationModels.Connections;
using MelveVia.Web.API.DTO.Connections;

namespace MelveVia.Web.API.Mappers;

public abstract class Microsoft365ConnectionDetailsToDtoMapperBase<TConnectionDetailsMicrosoft365, TMicrosoft365SettingsDto> : IMappingService<TConnectionDetailsMicrosoft365, TMicrosoft365SettingsDto>
    where TConnectionDetailsMicrosoft365 : ConnectionDetailsOfficeModel
    where TMicrosoft365SettingsDto : IMicrosoft365SettingsDto, new()
{
    public virtual TMicrosoft365SettingsDto Map(TConnectionDetailsMicrosoft365 source)
    {
        // The source and DTO use different names: AdminName feeds AdminUsername, AzureEnvironment
        // feeds CloudDeployment, and the MicrosoftGraph client, certificate and secret values feed
        // the application and delegated permission fields.
        var result = new TMicrosoft365SettingsDto()
        {
            AdminUsername = source.AdminName,
            DomainName = source.DomainName,
            TestUsername = source.TestUserName,
            Plan = source.Office365PlanOption,
            CloudDeployment = source.AzureEnvironment,
            AutodiscoveryServiceUrl = source.AutoDiscoveryUrl,
            DirectExchangeEwsUrl = source.DirectEwsUrl,
            ApplicationPermissionsClientId = source.MicrosoftGraphClientId,
            PfxCertificatePath = source.MicrosoftGraphPfxCertificatePath,
            PfxCertificatePassword = source.MicrosoftGraphPfxCertificatePassword,
            DelegatedPermissionsClientId = source.MicrosoftGraphClientIdDelegated,
            DelegatedPermissionsClientSecret = source.MicrosoftGraphClientSecret,
        };

        return result;
    }
}
