/*
 * Carries the general settings DTO for one configuration, starting as a new instance. It
 * implements ISettingsRequest and maps its configuration id for authorization and user-info
 * lookup.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.ConfigurationSettings;

namespace MelveVia.Web.API.DTO.Request;

public class SaveGeneralSettingsRequest : ISettingsRequest
{
    private GeneralSettingsDto generalSettings = new();

    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public GeneralSettingsDto GeneralSettings
    {
        get => generalSettings;
        set => generalSettings = value;
    }
}
