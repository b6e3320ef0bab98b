/*
 * Validates an update request that carries Scalix connection settings, using the injected
 * ScalixConnectionSettingsDto validator through the generic update-request base.
 */
using FluentValidation;
using MelveVia.Web.API.DTO.Request;

namespace MelveVia.Web.API.DTO.Connections;

public class UpdateScalixConnectionRequestValidator : UpdatePlatformConnectionRequestValidator<ScalixConnectionSettingsDto>
{
    public UpdateScalixConnectionRequestValidator(IValidator<ScalixConnectionSettingsDto> settingsValidator) : base(settingsValidator)
    {
    }
}
