/*
 * Builds Google Vault connection parameters from the settings DTO on top of the shared base
 * mapping.
 */
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

public class GoogleVaultConnectionSettingsToParamsMapper : GoogleConnectionsSettingsToParamsMapperBase<GoogleVaultConnectionSettingsDto, GoogleVaultSettingsParams>
{
    public override GoogleVaultSettingsParams Map(GoogleVaultConnectionSettingsDto source)
    {
        var googleSettings = base.Map(source);
        // The DTO's AdminUsername is stored in the params' AdminEmail property, so the two names
        // carry one value.
        googleSettings.AdminEmail = source.AdminUsername;
        googleSettings.GoogleMailLimitedScopes = source.GoogleMailLimitedScopes;

        return googleSettings;
    }
}
