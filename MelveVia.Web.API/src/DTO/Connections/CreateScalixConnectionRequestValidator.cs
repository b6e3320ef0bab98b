/*
 * Binds the generic create-connection request validator to Scalix settings and hands the injected
 * settings validator to the base unchanged.
 */
using MelveVia.Web.API.DTO.Request;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Connections;

public class
    CreateScalixConnectionRequestValidator : CreatePlatformConnectionRequestValidator<ScalixConnectionSettingsDto>
{
    public CreateScalixConnectionRequestValidator(IValidator<ScalixConnectionSettingsDto> settingsValidator) : base(
        settingsValidator)
    {
    }
}
