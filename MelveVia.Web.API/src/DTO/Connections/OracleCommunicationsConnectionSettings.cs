/*
 * Validates an update request that carries Oracle Communications connection settings. It adds no
 * rules of its own: the constructor only hands the injected settings validator to the generic
 * update-request base.
 */
using FluentValidation;
using MelveVia.Web.API.DTO.Request;

namespace MelveVia.Web.API.DTO.Connections;

public class
    UpdateOracleCommunicationsConnectionRequestValidator : UpdatePlatformConnectionRequestValidator<
    OracleCommunicationsSettingsDto>
{
    public UpdateOracleCommunicationsConnectionRequestValidator(
        IValidator<OracleCommunicationsSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
