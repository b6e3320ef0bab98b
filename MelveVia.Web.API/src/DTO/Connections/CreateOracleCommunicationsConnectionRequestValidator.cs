/*
 * Specialises the shared create-connection request validator for Oracle Communications by
 * supplying the settings validator that the base receives through this constructor.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateOracleCommunicationsConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
        OracleCommunicationsSettingsDto>
{
    public CreateOracleCommunicationsConnectionRequestValidator(
        IValidator<OracleCommunicationsSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
