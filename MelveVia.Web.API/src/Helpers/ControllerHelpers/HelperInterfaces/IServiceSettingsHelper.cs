/*
 * Declares reading and writing of service settings at three levels: the primary service, the
 * defaults for secondary services, and one secondary service chosen by machine name.
 */
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IServiceSettingsHelper
{
    PrimaryServiceSettingsDto GetPrimaryServiceSettings();
    SecondaryServiceSettingsDto GetDefaultSecondaryServiceSettings();
    SecondaryServiceSettingsDto GetSecondaryServiceSettings(string machineName);

    void UpdatePrimaryServiceSettings(PrimaryServiceSettingsRequest request);
    void UpdateDefaultSecondaryServiceSettings(DefaultSecondaryServiceSettingsRequest request);
    void UpdateSecondaryServiceSettings(IndividualSecondaryServiceSettingsRequest request);

    /// <summary>
    /// Takes no arguments, unlike the per-machine getter and update.
    /// </summary>
    void ResetIndividualSecondaryServiceSettings();
}
