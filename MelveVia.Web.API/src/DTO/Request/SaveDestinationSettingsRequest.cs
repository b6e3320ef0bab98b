/*
 * Carries a configuration's destination advanced settings as an untyped object, plus a
 * ResetSecrets collection of names that is empty by default. The configuration id feeds both the
 * authorization map and the user-info provider map, and the class implements ISettingsRequest.
 */
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class SaveDestinationSettingsRequest : ISettingsRequest
{
    private object destinationAdvancedSettings = new();
    private IReadOnlyCollection<string> resetSecrets = Array.Empty<string>();

    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public object DestinationAdvancedSettings
    {
        get => destinationAdvancedSettings;
        set => destinationAdvancedSettings = value;
    }

    public IReadOnlyCollection<string> ResetSecrets
    {
        get => resetSecrets;
        set => resetSecrets = value;
    }
}
