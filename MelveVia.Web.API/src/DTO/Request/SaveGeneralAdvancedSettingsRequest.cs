/*
 * Carries the general advanced settings DTO and a ResetSecrets collection for one configuration.
 * Both default to empty instances, so neither is null unless a caller sets it so. The
 * configuration id is tagged for the authorization and user-info provider maps.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings;

namespace MelveVia.Web.API.DTO.Request;

public class SaveGeneralAdvancedSettingsRequest : ISettingsRequest
{
    private GeneralAdvancedSettingsDto generalAdvancedSettings = new();
    private IReadOnlyCollection<string> resetSecrets = Array.Empty<string>();

    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public GeneralAdvancedSettingsDto GeneralAdvancedSettings
    {
        get => generalAdvancedSettings;
        set => generalAdvancedSettings = value;
    }

    public IReadOnlyCollection<string> ResetSecrets
    {
        get => resetSecrets;
        set => resetSecrets = value;
    }
}
