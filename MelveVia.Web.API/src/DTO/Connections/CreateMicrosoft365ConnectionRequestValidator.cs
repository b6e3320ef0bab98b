/*
 * Microsoft 365 create requests reuse the shared create-connection validator; no rules are added
 * beyond those of the base class.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateMicrosoft365ConnectionRequestValidator : CreatePlatformConnectionRequestValidator<
    Microsoft365ConnectionSettingsDto>
{
    public CreateMicrosoft365ConnectionRequestValidator(
        IValidator<Microsoft365ConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
